/*
 * Modal property-grid editor that opens a DGPSensorFob form for the selected record. It builds a
 * two-entry dictionary from the bag's TTableData: the key field maps to the first key value, and
 * the selected field maps to the property's id. The dialog result is ignored, and the incoming
 * value is returned on every path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
	class UIDGPFobSensor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null) { return UITypeEditorEditStyle.Modal; }
			return UITypeEditorEditStyle.None;
		}

		[RefreshProperties(RefreshProperties.All)]
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || provider == null || context.Instance == null) { return base.EditValue(provider, value); }

			PropBag pb = (PropBag)context.Instance;
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            Dictionary<string, int> keyValuePair = new Dictionary<string, int>();
            TTableData tTableData = (TTableData)pb.AdditionlData;
            // Dictionary.Add throws ArgumentException if the key field name equals the selected
            // field name.
            keyValuePair.Add(tTableData.keyFieldName, (int)(tTableData.keyValuesList[0]));
			keyValuePair.Add(tTableData.selectedFieldName, Convert.ToInt32(p.GetPropId));

			DGPSensorFob form = new DGPSensorFob(keyValuePair, "WDGP_FOB", pb.SystemExplorerDlg.mDbCommand,
																		pb.SystemExplorerDlg.mCurrentTypeMaker,
																		pb.mOnServiceFun);
            form.StartPosition = FormStartPosition.CenterParent;
            // GetName is called on the form before it is shown.
            form.GetName();
            DialogResult res = form.ShowDialog();
			return value;
		}
	}
}
