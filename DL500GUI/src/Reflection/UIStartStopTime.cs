/*
 * Edits the start and stop month and day of a calendar exception in a modal StartStopTimeDlg.
 * EditValue reads the four numbers for the exception whose id is the record's first key value and
 * fills the dialog with them. On OK it writes the dialog's four values back with a single UPDATE,
 * and the returned value changes so the grid refreshes. Cancel leaves the row and the value
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;


namespace DL500GUI.Reflection
{
    class UIStartStopTime : UITypeEditor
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
            // Without a context, provider or edited instance, the base editor is used and no
            // dialog opens.
            if (context == null || provider == null || context.Instance == null) { return base.EditValue(provider, value); }
            PropBag pb = (PropBag)context.Instance;
            TTableData tTableData = (TTableData)pb.AdditionlData;
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            // These four locals are set only through GetStartStopData's out parameters, which
            // assign each one before returning.
            int startMonth, startday, stopMonth, stopDay;
            // The exception id is the first key value. Its row must exist, or GetStartStopData
            // throws when it reads results[0].
            GetStartStopData(pb.SystemExplorerDlg.mDbCommand, (int)tTableData.keyValuesList[0],
                                                        out startMonth, out startday, out stopMonth, out stopDay);
            StartStopTimeDlg dlg = new StartStopTimeDlg(pb.SystemExplorerDlg.mCurrentTypeMaker,
                                                        startMonth, startday, stopMonth, stopDay);
            dlg.StartPosition = FormStartPosition.CenterParent;
            // Any result other than OK skips the save, so dates changed in the dialog are dropped.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SaveSelectedItems(pb.SystemExplorerDlg.mDbCommand, (int)tTableData.keyValuesList[0],
                                    dlg.StartMonth, dlg.StartDay, dlg.StopMonth, dlg.StopDay);
                // Setting the value to 5 marks a change after the dates are saved.
                value = 5;
            }
            return value;
        }

        /// <summary>
        /// Updates one EXCEPTIONS row by its id; an id with no row changes nothing.
        /// </summary>
        private void SaveSelectedItems(DbCommand dbComm, int execptionId, int startMonth, int startDay, int stopMonth, int stopDay)
        {
            // All four fields are written together; the dialog's month and day values are stored
            // without any check here.
            string queryString = String.Format("UPDATE EXCEPTIONS SET START_MONTH = {0}, START_DAY = {1}, " +
                                                        "STOP_MONTH = {2}, STOP_DAY = {3} " +
                                                        "WHERE ID_EXCEPTION = {4} ",
                                                        startMonth, startDay, stopMonth, stopDay, execptionId);
            DBMgr.ModifyData(dbComm, queryString);
        }

        /// <summary>
        /// Reads only the first returned row; for example, a row of 3, 15, DBNull, DBNull gives a
        /// start of month 3, day 15 and a stop of month 0, day 0.
        /// </summary>
        private void GetStartStopData(DbCommand dbComm, int execptionId, out int startMonth, out int startDay, out int stopMonth, out int stopDay)
        {
            string queryString = String.Format("SELECT START_MONTH, START_DAY, STOP_MONTH, STOP_DAY FROM EXCEPTIONS WHERE ID_EXCEPTION = {0}",
                                                                                                        execptionId);
            // Convert.ToInt32 accepts the columns in any numeric type, so they need not come back
            // as int.
            List<object[]> results = DBMgr.GetArray(dbComm, queryString);
            // A DBNull in any column is read as 0, so unset dates reach the
            // dialog as 0.
            startMonth = results[0][0] is DBNull ? 0 : Convert.ToInt32(results[0][0]);
            startDay = results[0][1] is DBNull ? 0 : Convert.ToInt32(results[0][1]);
            stopMonth = results[0][2] is DBNull ? 0 : Convert.ToInt32(results[0][2]);
            stopDay = results[0][3] is DBNull ? 0 : Convert.ToInt32(results[0][3]);
        }
    }
}
