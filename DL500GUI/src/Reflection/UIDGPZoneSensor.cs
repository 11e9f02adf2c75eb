/*
 * Shows the DGPSensorZone dialog for the WDGP_ZONE table when the grid's edit button is pressed,
 * passing on the database command, the current type maker and the bag's service function. The row
 * is identified by a two-entry dictionary built from the selected record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
	class UIDGPZoneSensor : UITypeEditor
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
			// Outside a property grid, or with no instance, the base editor handles the value.
			if (context == null || provider == null || context.Instance == null) { return base.EditValue(provider, value); }
			PropBag pb = (PropBag)context.Instance;
            TTableData tTableData = (TTableData)pb.AdditionlData;
			PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;


            // The collection initializer calls Add for each pair, so equal key and selected field
            // names throw. A property id that is not an integer makes Convert.ToInt32 throw before
            // the dialog exists.
            DGPSensorZone sensor = new DGPSensorZone(
                new Dictionary<string, int> { { tTableData.keyFieldName, (int)(tTableData.keyValuesList[0]) },
                    { tTableData.selectedFieldName, Convert.ToInt32(p.GetPropId) } },
                "WDGP_ZONE",
                pb.SystemExplorerDlg.mDbCommand,
                pb.SystemExplorerDlg.mCurrentTypeMaker,
                pb.mOnServiceFun);
            sensor.StartPosition = FormStartPosition.CenterParent;
            sensor.ShowDialog();
            // The dialog does its own saving, so the value returned is always the one passed in.
            return value;
		}
	}
}
