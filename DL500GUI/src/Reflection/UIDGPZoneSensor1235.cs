/*
 * Opens a DGPSensorZone1235 dialog for the WDGP_ZONE table through the grid's modal edit button.
 * It is keyed on the record's first key value and the property id, and it hands back the value it
 * was given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
	class UIDGPZoneSensor1235 : UITypeEditor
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
			// A missing context, provider or instance falls back to the base editor, which shows
			// nothing.
			if (context == null || provider == null || context.Instance == null) { return base.EditValue(provider, value); }
			PropBag pb = (PropBag)context.Instance;
            TTableData tTableData = (TTableData)pb.AdditionlData;
			// The property descriptor is read only for its id, which must parse as an integer.
			PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;

            // Only the first key value of the selected record is used.
            DGPSensorZone sensor = new DGPSensorZone1235(
                new Dictionary<string, int> { { tTableData.keyFieldName, (int)(tTableData.keyValuesList[0]) }, 
                    { tTableData.selectedFieldName, Convert.ToInt32(p.GetPropId) } },
                "WDGP_ZONE",
                pb.SystemExplorerDlg.mDbCommand,
                pb.SystemExplorerDlg.mCurrentTypeMaker,
                pb.mOnServiceFun);
            sensor.StartPosition = FormStartPosition.CenterParent;
            // The dialog result is not checked, so OK and Cancel end the same way.
            sensor.ShowDialog();
            // Changes made in the dialog do not alter the grid value.
            return value;
		}
	}
}
