/*
 * Edits the functions tied to a FOBS, RASES or ACTIONS record in a modal CalendarFunctionsForm.
 * EditValue first builds the panel's device list, then reads the record's function data through
 * FunctionDataProvider, which also yields the part id and relation index needed later to save.
 * After OK, the form's data is written back with those two numbers, and the property value is
 * changed so the grid refreshes. On any other result nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;


using System.Resources;

namespace DL500GUI.Reflection
{
	class UIFunction : UITypeEditor
	{
        /// <summary>
        /// Set by GetFunctionData as an out argument and then passed on to SaveFunctionData.
        /// </summary>
        protected int relationIndex = 1;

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
            // The device list, keyed by a string, is built from the panel selected in the explorer
            // and is what the form offers for choosing.
            Dictionary<string, List<ItemData2>> deviceList = FunctionDataProvider.PrepareDeviceList(pb.SystemExplorerDlg.GetSelectedCBPanelId(),
                                                                                                    pb.SystemExplorerDlg.mDbCommand,
                                                                                                    pb.SystemExplorerDlg.mCurrentTypeMaker);
            
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
			// The 0 is only a starting value; GetFunctionData overwrites idPart through its out
			// parameter.
			int idPart = 0;
            // ReadSQL of the property selects which function data is read; idPart and
            // relationIndex are kept for the save.
            FunctionData functionData = FunctionDataProvider.GetFunctionData(p.pSpec.ReadSQL,
                                                                            pb.SystemExplorerDlg.GetSelectedCBPanelId(),
																			(TTableData)pb.AdditionlData,
                                                                            pb.SystemExplorerDlg.mDbCommand,
																			out idPart, out relationIndex);
            // The empty name lasts only until the switch, since every branch, including default,
            // assigns one.
            string imgResourceName = string.Empty;
            // The table name chooses the image set; ACTIONS and any unknown table use the calendar
            // images.
            switch (((TTableData)pb.AdditionlData).tableName)
            {
                case "FOBS":
                    imgResourceName = "FobFunctions";
                    break;
                case "RASES":
                    imgResourceName = "RasFunctions";
                    break;
                case "ACTIONS":
                default:
                    imgResourceName = "CalendarFunctions";
                    break;
            }

			CalendarFunctionsForm form = new CalendarFunctionsForm(pb.SystemExplorerDlg.mCurrentTypeMaker,
																	deviceList,
																	functionData,
                                                                    imgResourceName);
			form.StartPosition = FormStartPosition.CenterParent;

            if (form.ShowDialog() == DialogResult.OK)
            {
                // Saves under the idPart and relationIndex produced by the read, so both calls
                // refer to the same record; the panel id is fetched again from the explorer.
                FunctionDataProvider.SaveFunctionData(form.FunctionData,
                                                    pb.SystemExplorerDlg.GetSelectedCBPanelId(),
                                                    idPart, relationIndex,
                                                    pb.SystemExplorerDlg.mDbCommand);
                // Setting the value to 5 marks the property as changed so the grid refreshes.
                value = 5;
            }
			return value;
		}
	}
}
