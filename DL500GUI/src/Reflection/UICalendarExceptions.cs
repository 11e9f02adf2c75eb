/*
 * Edits which calendar exceptions are linked to a calendar record through a modal dialog.
 * EditValue reads every exception of the panel selected in the explorer, reads the ids already
 * linked to the calendar whose id is the record's first key value, and hands both lists to
 * AddCalendarItemsDlg. Only when the dialog returns OK does SaveSelectedItems rewrite the
 * REL_CALENDAR_EXCEPTION rows from the dialog's list, and a changed value is returned so the grid
 * refreshes. Any other result leaves both the database and the value as they were.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
    class UICalendarExceptions : UITypeEditor
    {
        /// <summary>
        /// Draws nothing; because GetPaintValueSupported returns false, the property grid shows no
        /// value image for this property.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // A modal dialog is offered only when there is a context; without one the grid shows
            // no edit button.
            if(context != null) {return UITypeEditorEditStyle.Modal;}
            return UITypeEditorEditStyle.None;
        }

        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, a service provider or an edited instance, the base editor
            // decides, and it returns the value unchanged.
            if(context == null || provider == null || context.Instance == null) {return base.EditValue(provider, value);}
            PropBag pb = (PropBag)context.Instance;
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            // The full list of exceptions comes from the panel currently selected in the explorer,
            // not from the calendar itself.
            List<UIDeviceData> allItems = GetAllItems(pb.SystemExplorerDlg.GetSelectedCBPanelId(), pb.SystemExplorerDlg.mDbCommand);
            // The calendar id is the first key value of the selected record.
            List<int> selectedItems = GetSelectedItems((int)(((TTableData)pb.AdditionlData).keyValuesList[0]),
                                                                         pb.SystemExplorerDlg.mDbCommand);

            // SelectCount from the editor data is passed to the dialog with the full list and the
            // current selection.
            AddCalendarItemsDlg dlg = new AddCalendarItemsDlg(allItems, selectedItems, p.pSpec.ExtEditorData.SelectCount);
            dlg.StartPosition = FormStartPosition.CenterParent;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SaveSelectedItems((int)(((TTableData)pb.AdditionlData).keyValuesList[0]), dlg.SelectedItems,
                                    pb.SystemExplorerDlg.mDbCommand);
                // Setting the value to 5 marks a change after saving.
                value = 5;
            }

            return value;
        }

        /// <summary>
        /// Turns each EXCEPTIONS row of the panel into a UIDeviceData of id, index and name. The
        /// unboxing casts need the columns to come back as int, int and string, or an
        /// InvalidCastException is thrown. No rows give an empty list.
        /// </summary>
        private List<UIDeviceData> GetAllItems(int panelId, DbCommand dbComm)
        {
            List<UIDeviceData> items = new List<UIDeviceData>();
            string queryString = String.Format("SELECT ID_EXCEPTION, ID_INDEX, EXCEPTION_NAME FROM EXCEPTIONS WHERE ID_PANEL = {0}", panelId);
            List<object[]> results = DBMgr.GetArray(dbComm, queryString);

            UIDeviceData item;

            foreach (object[] data in results)
            {
                item = new UIDeviceData((int)data[0], (int)data[1], (string)data[2]);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Returns only the exception ids linked to the calendar, in ID_INDEX order; the index
        /// values are dropped after sorting.
        /// </summary>
        private List<int> GetSelectedItems(int schedulerId, DbCommand dbComm)
        {
            List<int> items = new List<int>();

            string queryString = String.Format("SELECT ID_EXCEPTION, ID_INDEX FROM REL_CALENDAR_EXCEPTION WHERE ID_CALENDAR = {0}", schedulerId);
            List<object[]> results = DBMgr.GetArray(dbComm, queryString);
            // Sorts the rows by ID_INDEX so the selection keeps its stored order.
            results.Sort(CompareByIndex);
            foreach (object[] data in results)
            {
                items.Add((int)data[0]);
            }
            return items;
        }

        /// <summary>
        /// Compares rows by their integer ID_INDEX, giving ascending order.
        /// </summary>
        private static int CompareByIndex(object[] x, object[] y)
        {
            // For example, indices 2 and 5 give -1, so the row with index 2 comes first. Equal
            // indices give 0, and because List.Sort is not stable, such rows may come out in
            // either order.
            if ((int)x[1] == (int)y[1]) { return 0; }
            else if ((int)x[1] > (int)y[1]) { return 1; }
            return -1;
        }

        private void SaveSelectedItems(int schedulerId, List<int> selectedList, DbCommand dbComm)
        {
            // All links are deleted first, then inserted again with ID_INDEX starting at 1 in list
            // order. For example, the list [7, 3] is stored as (1,7),(2,3).
            string queryString = String.Format("DELETE FROM REL_CALENDAR_EXCEPTION WHERE ID_CALENDAR = {0}", schedulerId);
            // An empty selection leaves the calendar with no linked exceptions, since only the
            // delete runs.
            DBMgr.ModifyData(dbComm, queryString);
            int indexCount = 1;
            foreach (int value in selectedList)
            {
                queryString = String.Format("INSERT INTO REL_CALENDAR_EXCEPTION (ID_CALENDAR, ID_INDEX, ID_EXCEPTION) VALUES ({0},{1},{2})",
                                                                                                    schedulerId, indexCount, value);
                DBMgr.ModifyData(dbComm, queryString);
                ++indexCount;
            }
        }
    }
}
