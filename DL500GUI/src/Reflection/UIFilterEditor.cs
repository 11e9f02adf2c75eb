/*
 * Modal property-grid editor that opens a FilterDlg for a condition filter. It looks up the
 * filter's panel id and index by the bag's key field and first key value. It then passes the panel
 * id and the first property spec's value to the dialog. On OK it rechecks filter validity for the
 * selected panel, clears the filter's sync flag, and returns 1 so the grid registers a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
	class UIFilterEditor : UITypeEditor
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
			// Only the first returned row is used; if no row matches, dati[0] throws
			// ArgumentOutOfRangeException.
			string sqlComm = String.Format("SELECT ID_PANEL, ID_INDEX FROM CONDITION_FILTERS WHERE {0} = {1}", ((TTableData)pb.AdditionlData).keyFieldName, ((TTableData)pb.AdditionlData).keyValuesList[0]);
            List<object[]> dati = DBMgr.GetArray(pb.SystemExplorerDlg.mDbCommand, sqlComm);

            FilterDlg dlg = new FilterDlg(pb.SystemExplorerDlg.mDbCommand,
											(int)dati[0][0],
											(int)((PropertySpec)pb.PropertySpecList[0]).Value,
                                            pb.SystemExplorerDlg.mCurrentTypeMaker);
			dlg.StartPosition = FormStartPosition.CenterParent;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                pb.SystemExplorerDlg.CheckFiltersValidity(pb.SystemExplorerDlg.GetSelectedCBPanelId());
                // The row's ID_PANEL and ID_INDEX identify the filter whose "FilterDev" sync flag
                // is removed.
                SyncTableMgr.RemoveSynchFlag((int)dati[0][0], "FilterDev", (int)dati[0][1], pb.SystemExplorerDlg.mDbCommand);
                value = 1;
            }
			return value;
		}
	}
}
