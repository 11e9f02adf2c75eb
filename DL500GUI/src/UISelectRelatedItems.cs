/*
 * Shows a two-list picker for rows of a related table and writes the chosen rows back to the
 * database. On load, BuildDispData runs the editor's display query and fills recordList, filling
 * any parameters from the main table's first key row. SelectItems then moves rows whose first
 * column matches a preselected value into selectedList. The add and remove handlers move items
 * between the two lists, with SelectCount as an upper limit when it is nonzero. On OK, Save runs
 * each parameterized write statement once per parameter row that GetParamValues builds from
 * main-table fields and the selected items' columns.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// For choosing items in the right panel of a list row which has items refering to another tables.
	/// e.g. for choosing a room from list of all rooms.
	/// </summary>
    internal class UISelectRelatedItems : UISelectItems
    {
        /// <summary>
        /// Table of the row being edited; its keyValuesList is used twice: the first key alone
        /// resolves display-query parameters, and all keys form the IN condition when write
        /// parameters are read.
        /// </summary>
        private TTableData mMainTableData;
        /// <summary>
        /// Holds the display query and its field flags, the write statements, the selection limit
        /// and the preselected values that drive this dialog.
        /// </summary>
        private TUIEditorData mExtEditorData;
        /// <summary>
        /// One command object used for every read and write that this dialog issues.
        /// </summary>
        private DbCommand mDbCommand;
        private System.ComponentModel.IContainer components;

        public UISelectRelatedItems()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a new array holding the selectedList items, so changing the array does not
        /// change the list.
        /// </summary>
        public TListItemData[] GetSelectedItems
        {
            get
            {
                TListItemData[] itemsArray = new TListItemData[selectedList.Items.Count];
                selectedList.Items.CopyTo(itemsArray, 0);
                return itemsArray;
            }
        }

        /// <summary>
        /// Stores the table, editor data and command before InitDialog, so the Load handler can use
        /// them later.
        /// </summary>
        public UISelectRelatedItems(string caption, TTableData mainTableData, TUIEditorData extEditorData,
                                    DbCommand dbComm)
        {
            this.InitializeComponent();
            this.Text = caption;
            mMainTableData = mainTableData;
            mExtEditorData = extEditorData;
            mDbCommand = dbComm;
            this.InitDialog();
        }

        private void BuildDispData( string selectSQL )
        {
            // A display query without parameters skips the main-table lookup and runs as written.
            int pIndex = SqlCommandBuilder.CountParameters(selectSQL);
            ArrayList paramsList = new ArrayList();
            List<object[]> valueList = null;
            string mainSQL = "";

            if ( pIndex > 0 )
            {
                paramsList = SqlCommandBuilder.GetParam(selectSQL);
                // Builds a select of the parameter fields from the main table, limited to the row
                // whose key equals the first key value only.
                mainSQL = SqlCommandBuilder.BuildSelectSQLCommand(mMainTableData.tableName, paramsList,
                    mMainTableData.keyFieldName + " = " + mMainTableData.keyValuesList[0], "");
                valueList = DBMgr.GetArray(mDbCommand, mainSQL);
                // Only the first returned row supplies values for the display query's parameters.
                SqlCommandBuilder.SetParams(ref selectSQL, valueList[0]);
            }

            // Each result row becomes one list item; column j is paired with fieldsList[j], so the
            // query's columns must line up with fieldsList by position.
            List<object[]> outArray = DBMgr.GetArray(mDbCommand, selectSQL);
            for ( int i = 0; i < outArray.Count; i++ )
            {
                string dispData = "";
                TListItemData td = new TListItemData();
                td.values = new ArrayList();

                // Example: row [5, "Room A", "2nd floor"] with disp flags [true, true, false]
                // gives caption "  5.   Room A", while all three values are kept in td.values.
                for ( int j = 0; j < outArray[i].Length; j++ )
                {
                    // build Display data
                    if ( mExtEditorData.EditDispSQL.fieldsList[j].disp )
                    {
                        // this field will display
                        if ( dispData.Length == 0 )
                        {
                            // first item in disp data
                            dispData = dispData + "  " + outArray[i][j].ToString() + ". ";
                        }
                        else
                        {
                            dispData = dispData + "  " + outArray[i][j].ToString();
                        }
                    }

                    // add to value list
                    td.values.Add(outArray[i][j]);
                }

                // The caption is the text shown in the list; the full row stays in values for
                // matching and for write parameters.
                td.caption = dispData;
                this.recordList.Items.Add(td);
            }
        }

        /// <summary>
        /// Returns the text before the first dot, e.g. "room.id" gives "room" and "a.b.c" gives
        /// "a"; a name with no dot is returned whole.
        /// </summary>
        private static string GetTableName( string fieldName )
        {
            char[] splitter = { '.' };
            string[] dispData = fieldName.Split(splitter, 2);
            return dispData[0];
        }

        private void UISelectRelatedItems_Load(object sender, EventArgs e)
        {
            // The list must be filled before SelectItems runs, since preselection moves items out
            // of recordList.
            this.BuildDispData(mExtEditorData.EditDispSQL.selectSQL);
            this.SelectItems();
            // With a limit set, moving everything at once is disabled, because addAll_Click does
            // not check SelectCount.
            if ( mExtEditorData.SelectCount != 0 )
            {
                addAll.Enabled = false;
            }
        }

        /// <summary>
        /// Matches each preselected value to a row by comparing both as Int64 against the row's
        /// first column, so that column must hold numeric ids.
        /// </summary>
        private void SelectItems()
        {
            if ( mExtEditorData.selectedValues == null )
                return;

            for ( int i = 0; i < mExtEditorData.selectedValues.Count; i++ )
            {
                for ( int j = 0; j < recordList.Items.Count; j++ )
                {
                    TListItemData value = recordList.Items[j] as TListItemData;
                    if ( Convert.ToInt64(mExtEditorData.selectedValues[i], CultureInfo.InvariantCulture) ==
                         Convert.ToInt64(value.values[0], CultureInfo.InvariantCulture) )
                    {
                        selectedList.Items.Add(recordList.Items[j]);
                        recordList.Items.Remove(recordList.Items[j]);
                    }
                }
            }
        }

        /// <summary>
        /// A SelectCount of zero means no limit; otherwise adding stops once selectedList holds
        /// SelectCount items, and a warning shows the limit instead.
        /// </summary>
        private void AddSeletedItem()
        {
            if ( recordList.SelectedItem != null )
            {
                if ( (mExtEditorData.SelectCount == 0) || (selectedList.Items.Count < mExtEditorData.SelectCount) )
                {
                    selectedList.Items.Add(recordList.SelectedItem);
                    recordList.Items.Remove(recordList.SelectedItem);
                    // Turning on sorting keeps the selected list in caption order after each move.
                    selectedList.Sorted = true;
                }
                else
                {
                    string message = String.Format(CultureResources.GetString("MAX_RECORDS_IS"), mExtEditorData.SelectCount);
                    MessageBox.Show(this, message, CultureResources.GetString("WARNING_NAME"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                                    0);
                }
            }
        }

        /// <summary>
        /// Moves the highlighted selected item back to recordList and re-sorts it there; nothing
        /// happens when no item is highlighted.
        /// </summary>
        private void RemoveSelectedItem()
        {
            if ( selectedList.SelectedItem != null )
            {
                recordList.Items.Add(selectedList.SelectedItem);
                selectedList.Items.Remove(selectedList.SelectedItem);
                recordList.Sorted = true;
            }
        }

        private void selectedList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RemoveSelectedItem();
        }

        private void add_Click(object sender, EventArgs e)
        {
            AddSeletedItem();
        }

        private void remove_Click(object sender, EventArgs e)
        {
            RemoveSelectedItem();
        }

        /// <summary>
        /// Write statements without parameters are skipped. Each parameterized statement runs once
        /// per parameter row, or once per row for every selected item when forEachSelected is set.
        /// </summary>
        private void Save()
        {
            ArrayList paramsList = new ArrayList();
            List<object[]> valueList = null;

            // Any exception ends the loop at that statement and shows its message; statements that
            // already ran are not repeated.
            try
            {
                foreach ( TWriteSQLData writeSQLData in mExtEditorData.EditWriteSQL )
                {
                    int pIndex = SqlCommandBuilder.CountParameters(writeSQLData.editWriteSQL);
                    if ( pIndex > 0 )
                    {
                        paramsList = SqlCommandBuilder.GetParam(writeSQLData.editWriteSQL);
                        if ( writeSQLData.forEachSelected == false )
                        {
                            // update only from Main Table (not on related table]
                            GetParamValues(paramsList, ref valueList, 0);

                            string sql = "";
                            for ( int i = 0; i < valueList.Count; i++ )
                            {
                                sql = writeSQLData.editWriteSQL;
                                SqlCommandBuilder.SetParams(ref sql, valueList[i]);
                                DBMgr.ModifyData(mDbCommand, sql);
                            }
                            valueList.Clear();
                        }
                        else
                        {
                            // update for all selected
                            string sql = "";
                            for ( int i = 0; i < selectedList.Items.Count; ++i )
                            {
                                // Parameter rows are rebuilt for each selected item, so
                                // related-table values change per item while main-table values
                                // repeat.
                                GetParamValues(paramsList, ref valueList, i);
                                for ( int j = 0; j < valueList.Count; j++ )
                                {
                                    sql = writeSQLData.editWriteSQL;
                                    SqlCommandBuilder.SetParams(ref sql, valueList[j]);
                                    DBMgr.ModifyData(mDbCommand, sql);
                                }
                                valueList.Clear();
                            }
                        }
                    }
                }
            }
            catch ( Exception err )
            {
                MessageBox.Show(this, err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1, 0);
            }
        }

        /// <summary>
        /// Reads one main-table field for every row whose key is in keyValuesList and returns the
        /// first column of each result row, in the order the query returns them.
        /// </summary>
        private object[] GetMainTblParam( string fieldName )
        {
            ArrayList fieldNames = new ArrayList();
            fieldNames.Add(fieldName);
            string sql;
            List<object[]> valueList = null;

            string _sql = SqlCommandBuilder.BuildINConditions(
                mMainTableData.keyFieldName, mMainTableData.keyValuesList);

            sql = SqlCommandBuilder.BuildSelectSQLCommand(mMainTableData.tableName,
                fieldNames, _sql, null);
            valueList = DBMgr.GetArray(mDbCommand, sql);

            object[] resultArray = new object[valueList.Count];
            for ( int i = 0; i < valueList.Count; i++ )
            {
                resultArray[i] = valueList[i][0];
            }

            return resultArray;
        }

        /**
         * field values have one of types:
         *  1) if field belongs to Main Table:
         *     - in case when there is only one field selected from such table - set it to all selected rows
         *       in another case set to first selected row
         *     - in case when field select some fields from Main Table and fields from related Table - for each
         *       row from related table will be result from Main Table
         */

        private bool GetParamValues( ArrayList paramNamesList, ref List<object[]> valueList, int index )
        {
            // Each entry in valueList is one execution's parameter set, sized to the parameter
            // count and filled slot by slot. Example: parameters [main.name, room.id] with two key
            // values give [["X",null],["Y",null]] after the main field, then [["X",7],["Y",7]]
            // once the selected item's value 7 is added.
            valueList = new List<object[]>();
            TListItemData id;
            object[] mainTblParams = null;

            for ( int i = 0; i < paramNamesList.Count; i++ )
            {
                // A parameter belongs to the main table when the part before its first dot matches
                // the main table name, ignoring case.
                if ( GetTableName(paramNamesList[i].ToString().ToLower()).Equals(mMainTableData.tableName, StringComparison.CurrentCultureIgnoreCase) )
                {
                    // ok, fiels from Main Table
                    mainTblParams = GetMainTblParam(paramNamesList[i].ToString());

                    // When main-table results outnumber the existing rows, new rows are appended
                    // with only slot i set; otherwise slot i is written into the first rows, one
                    // per result.
                    if ( valueList.Count < mainTblParams.Length )
                    {
                        for ( int j = 0; j < mainTblParams.Length; j++ )
                        {
                            object[] values = new object[paramNamesList.Count];
                            values[i] = mainTblParams[j];
                            valueList.Add(values);
                        }
                    }
                    else
                    {
                        for ( int j = 0; j < mainTblParams.Length; j++ )
                        {
                            object[] values = valueList[j];
                            // Removing and reinserting at the same index leaves the row in place,
                            // with slot i now set.
                            valueList.RemoveAt(j);
                            values[i] = mainTblParams[j];
                            valueList.Insert(j, values);
                        }
                    }
                }
                else
                {
                    id = (TListItemData)selectedList.Items[index];

                    // The related-table value is found by matching the parameter name to a
                    // fieldsList name, ignoring case, and taking the item's value at that
                    // position; the first match wins.
                    for ( int j = 0; j < mExtEditorData.EditDispSQL.fieldsList.Count; j++ )
                    {
                        if (
                            mExtEditorData.EditDispSQL.fieldsList[j].name.Equals(paramNamesList[i].ToString(),
                                                                                 StringComparison.
                                                                                     CurrentCultureIgnoreCase) )
                        {
                            // With no rows yet, one row per main key value is created, so a
                            // related value alone still runs once per edited main row.
                            if ( valueList.Count == 0 )
                            {
                                for ( int k = 0; k < mMainTableData.keyValuesList.Count; k++ )
                                {
                                    object[] values = new object[paramNamesList.Count];
                                    values[i] = id.values[j];
                                    valueList.Add(values);
                                }
                            }
                            else
                            {
                                for ( int k = 0; k < valueList.Count; k++ )
                                {
                                    object[] values = valueList[k];
                                    valueList.RemoveAt(k);
                                    values[i] = id.values[j];
                                    valueList.Insert(k, values);
                                }
                            }
                            break;
                        }
                    }
                }
            }
            // The result is true on every path; callers use only the filled valueList.
            return true;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Moves every remaining item to selectedList without checking SelectCount, which is why
        /// Load disables this button when a limit exists.
        /// </summary>
        private void addAll_Click(object sender, EventArgs e)
        {
            for ( int i = 0; i < recordList.Items.Count; i++ )
            {
                selectedList.Items.Add(recordList.Items[i]);
            }
            // sort so the user has both list sorted by statement ..
            selectedList.Sorted = true;
            recordList.Items.Clear();
        }

        /// <summary>
        /// Moves every selected item back to recordList and empties selectedList, leaving
        /// recordList sorted.
        /// </summary>
        private void remAll_Click(object sender, EventArgs e)
        {
            for ( int i = 0; i < selectedList.Items.Count; i++ )
            {
                recordList.Items.Add(selectedList.Items[i]);
            }
            // ok, so there is one list sorted after manipulation
            this.recordList.Sorted = true;
            selectedList.Items.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // components is released only when managed disposal is requested and the container
            // exists.
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the inherited buttons and lists to this class's handlers: double-clicking a record
        /// adds it and double-clicking a selected item removes it, both through the same paths as
        /// the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ok
            // 
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // remAll
            // 
            this.remAll.Click += new System.EventHandler(this.remAll_Click);
            // 
            // addAll
            // 
            this.addAll.Click += new System.EventHandler(this.addAll_Click);
            // 
            // remove
            // 
            this.remove.Click += new System.EventHandler(this.remove_Click);
            // 
            // add
            // 
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // recordList
            // 
            this.recordList.Margin = new System.Windows.Forms.Padding(5);
            this.recordList.DoubleClick += new System.EventHandler(this.add_Click);
            // 
            // selectedList
            // 
            this.selectedList.Margin = new System.Windows.Forms.Padding(5);
            this.selectedList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.selectedList_MouseDoubleClick);
            // 
            // UISelectRelatedItems
            // 
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "UISelectRelatedItems";
            this.Load += new System.EventHandler(this.UISelectRelatedItems_Load);
            this.ResumeLayout(false);
        }
    }
}
