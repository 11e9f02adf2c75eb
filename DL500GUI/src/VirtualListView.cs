/*
 * Shows one row per record key of the page's configured table in a virtual-mode ListView, and
 * drives a property grid and context-menu actions from the rows the operator selects.
 * RefreshListView builds a filter from the selected panel and the tool strip controls (BuildSQL),
 * loads the matching keys into mItemsList through readCashSQL (BuildItemsList), and sets
 * VirtualListSize. listView_RetrieveVirtualItem then fetches each visible row's text on demand
 * with readSQL. Selection changes pass the selected keys to UpdatePropertyGrid, and grid edits
 * come back through DevicePropertyValueChanged, which checks user PIN and card values before it
 * writes them to every selected key. The context menu is built from configuration and access
 * rights, and DoAction runs new, delete, cut, copy, paste, report, upload and download against the
 * same database command. The ToolStrip property has to be set before a refresh runs with a current
 * panel, because BuildSQL enumerates mToolStrip.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Security.Cryptography;

using DL500GUI.Reflection;
using DL500.Utilities;

using DL500.Config;
using DL500.Panel.Connection;

namespace DL500GUI
{
    /// <summary>
    /// The list itself holds no items: every row is produced from mItemsList by index, so any code
    /// that changes mItemsList must also reset VirtualListSize and the one-row cache.
    /// </summary>
    internal class VirtualListView : ListView, IViewMgr
    {
        #region Member attributes

        /// <summary>
        /// Source of the selected panel: GetSelectedPanel returns the panel id through its out
        /// parameter, CurrentPanel gates BuildSQL and popup_ContextMenu, and its filter state is
        /// cleared after new records and uploads.
        /// </summary>
        private UserToolStripBuilder mToolStripBuilder;
        // data members

        // list of primary keys
        private ArrayList mItemsList;
        // cashed item
        private ListViewItem mCashItem;
        // index of item in the cash
        private int mCashItemIndex;

        // tool strips
        private ToolStrip[] mToolStrip;
        // property grids
        private PropGridMgr mPropGrids;

        // list of selected keys
        ArrayList mSelectedKeyList;

        /// <summary>
        /// Page configuration taken from the tree builder. Its tableName, keyField, sortField,
        /// filterField and devType name the table and columns used in every query here; readSQL and
        /// readCashSQL are format strings whose {0} receives a WHERE clause.
        /// </summary>
        TNodeData mXmlConfigData;

        // context menu strip
        ContextMenuStrip mContextMenu;

        // user group changed functionality
        DeviceCountChanged mDeviceCountChangedFun;

        // copy-paste data
        CopyPasteData mCopyPasteData;

        // connection to system explorer
        SystemExplorer mSystemExplorer;

        #endregion

        #region Constructors

        // create virtual list view 
        public VirtualListView(SystemExplorer sysExplorer, PropGridMgr propGrids, string pageId, DeviceTreeBuilder treeBuilder, UserToolStripBuilder toolStripBuilder)
        {
            // The builder is stored first, but the constructor does not use it; handlers read it
            // later.
            mToolStripBuilder = toolStripBuilder;

            this.View = System.Windows.Forms.View.Details;
            this.FullRowSelect = true;
            // In virtual mode the control asks RetrieveVirtualItem for each index below
            // VirtualListSize. The size starts at 0, so no rows appear until RefreshListView sets
            // it.
            this.VirtualMode = true;
            this.MultiSelect = true;
            this.GridLines = true;
            this.VirtualListSize = 0;
            // Keeps the selected rows highlighted while focus is in the property grid.
            this.HideSelection = false;

            // Read initialization configuration files in.
            mXmlConfigData = treeBuilder.GetTreeData(pageId);
            this.Font = new Font(new FontFamily(GenericFontFamilies.SansSerif), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));

            // add columns (fixed widths: mono's ListView cannot auto-size, -2, an empty virtual list)
            this.Columns.Add(CultureResources.GetString("s_number"), 60, HorizontalAlignment.Left);
            // The two columns are filled from the first two values of the readSQL row, in
            // RetrieveVirtualItem and BuildPageDescription alike.
            this.Columns.Add(CultureResources.GetString("s_name"), 150, HorizontalAlignment.Left);

            // selected index change
            this.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(listView_RetrieveVirtualItem);
            // Single clicks and keyboard moves arrive here; the next handler covers range
            // selections, which virtual mode reports through VirtualItemsSelectionRangeChanged.
            // Both route to UpdatePropertyGrid.
            this.SelectedIndexChanged += new EventHandler(VirtualListView_SelectedIndexChanged);
            this.VirtualItemsSelectionRangeChanged += new ListViewVirtualItemsSelectionRangeChangedEventHandler(VirtualListView_VirtualItemsSelectionRangeChanged);

            // BuildItemsList later replaces this instance with a new list from the database, so
            // other code should not keep a reference to it across refreshes.
            mItemsList = new ArrayList();
            mSelectedKeyList = new ArrayList();

            // create context menu
            mContextMenu = new System.Windows.Forms.ContextMenuStrip();
            // Opening re-evaluates which items are enabled each time the menu is shown, based on
            // the current selection and clipboard state.
            mContextMenu.Opening += new System.ComponentModel.CancelEventHandler(mContextMenu_Opening);
            // BuildContextMenu reads mXmlConfigData.contextMenuItems and devType, so it has to run
            // after GetTreeData has filled mXmlConfigData above.
            BuildContextMenu();

            // mPropGrids and mSystemExplorer are used only by the handlers and actions, which run
            // after construction.
            mPropGrids = propGrids;
            mSystemExplorer = sysExplorer;
        }

        /// <summary>
        /// Only a non-empty selection refreshes the grid; clearing the selection does not reach
        /// UpdatePropertyGrid from here.
        /// </summary>
        private void VirtualListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // update property grid
            if (this.SelectedIndices.Count > 0)
            {
                UpdatePropertyGrid(SelectedIndices.Count);
            }
        }

        private void VirtualListView_VirtualItemsSelectionRangeChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            // Deselected ranges are ignored; only a newly selected range reloads the grid, with
            // the full current selection count.
            if (e.IsSelected)
            {
                // selection of range
                UpdatePropertyGrid(SelectedIndices.Count);
            }
        }

        /// <summary>
        /// Creates the grid for this device type on first use, loads the values of all selected
        /// keys into it, applies per-panel access limits and updates the caption. A count of 0
        /// clears every grid instead.
        /// </summary>
        private void UpdatePropertyGrid(int numOfItems)
        {
            if (numOfItems == 0)
            {
                mPropGrids.RemoveAll();
                return;
            }

            // One grid exists per device type. Creating it first checks the operator's edit right;
            // without that right a message is shown in place of the grid and nothing is loaded.
            if (mPropGrids.IsPropGridDefined(mXmlConfigData.devType) == false)
            {
                mPropGrids.RemoveAll();
                if (GlobalData.mSecurityRights.GetStatus(mXmlConfigData.devType, "cmiEdit") == false)
                {
                    // operator has no rights
                    mPropGrids.DisplayMessage(DL500.Config.CultureResources.GetString("s_noRights"));
                    return;
                }

                int selectedPanelID = -1;
                this.mToolStripBuilder.GetSelectedPanel(out selectedPanelID);
                // The grid is wired to OnDevicePropertyValueChanged, so every edit the operator
                // makes returns through DevicePropertyValueChanged. If creation fails, the method
                // stops before loading any data.
                if (mPropGrids.AddPropGrid(
                    mXmlConfigData.devType,
                    new PropertyValueChangedEventHandler(OnDevicePropertyValueChanged),
                    null,
                    mSystemExplorer.mCurrentDeviceParser,
                    this.mSystemExplorer.mCurrentTypeMaker
                    )
                    == false)
                {
                    // creation of new display items failed.
                    return;
                }
            }

            PropertyBuilder propBuilder = mPropGrids.GetPropertyBuilder(mXmlConfigData.devType);
            // The property bag gets the explorer on every update, so editors opened from the grid
            // can reach it.
            propBuilder.GetPropertyBag().SystemExplorerDlg = mSystemExplorer;

            // load current device
            // build list of selected items
            mSelectedKeyList.Clear();
            // View indices are mapped to primary keys. For example, selected indices 0 and 3 with
            // mItemsList [17, 20, 25, 31] give the keys [17, 31]. All of these keys are loaded
            // into one property bag, and later edits are written back to the same list.
            if (SelectedIndices.Count > 0)
            {
                foreach (int itemIndex in SelectedIndices)
                {
                    mSelectedKeyList.Add(mItemsList[itemIndex]);
                }

                // load data
                DataStoreMgr.ReadData(
                    propBuilder.GerPropertyMainTable(),
                    mXmlConfigData.keyField,
                    mSelectedKeyList,
                    propBuilder,
                    mSystemExplorer.mDbCommand,
                    this.mSystemExplorer.mCurrentTypeMaker);                
            }

            // check access rights for multiple write
            int panelId = -1;
            this.mToolStripBuilder.GetSelectedPanel(out panelId);
            // When more than one key is selected, ApplyAccessLimits receives a multi-selection
            // flag for the current panel, so it can restrict fields that must not be written to
            // several records at once.
            bool isMultiSelection = mSelectedKeyList.Count > 1;
            propBuilder.ApplyAccessLimits(mXmlConfigData.devType, panelId, isMultiSelection);

            mPropGrids.RefreshGridData(mXmlConfigData.devType);
            // update page title.
            string pageTitle = "...";
            // The caption names the record only for a single selection, as "number. name"; a
            // multiple selection shows "...".
            if (SelectedIndices.Count == 1)
            {
                pageTitle = BuildPageDescription(SelectedIndices[0]);
            }
            mPropGrids.UpdataPageCaption(pageTitle, mXmlConfigData.devType);
            // Focus returns to the list after the grid refresh.
            this.Focus();
        }

        /// <summary>
        /// Runs readSQL for one key and joins its first two values. With tableName T, keyField K
        /// and key 42, the WHERE text is " WHERE T.K = 42 ", and a row (5, "Anna") gives "5. Anna".
        /// If no row is found, the result is an empty string.
        /// </summary>
        private string BuildPageDescription(int selectedIndex)
        {
            string res = "";
            string whereConditions = string.Format(
                " WHERE {0}.{1} = {2} ",
                mXmlConfigData.tableName,
                mXmlConfigData.keyField,
                mItemsList[selectedIndex]);
            res = string.Format(
                mXmlConfigData.readSQL,
                whereConditions);
            List<object[]> srows = DBMgr.GetArray(mSystemExplorer.mDbCommand, res);
            if (srows.Count > 0)
                return String.Format("{0}. {1}", srows[0][0], srows[0][1]);
            else
                return "";
        }

        // Display Item Handlers
        // ---------------------
        private void OnDevicePropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // The sending grid's Text is passed on as the device type that GetPropertyBuilder
            // looks up, so the grid has to carry the name its builder was registered under.
            PropertyGrid propGrid = (PropertyGrid)s;
            // The changed item's descriptor is cast with as; a descriptor of any other type
            // arrives as null.
            DevicePropertyValueChanged(
                propGrid.Text,
                e.ChangedItem.PropertyDescriptor as PropBag.PropertySpecDescriptor,
                e.OldValue);
        }

        /// <summary>
        /// Takes the new value from the bag and checks it, then writes it for every key in
        /// mSelectedKeyList. For the user device type, PIN and card edits are refused when several
        /// users are selected, because they would all receive the same value. An accepted card
        /// value is first normalised by ModifyCardNo, and that form is what the generic write
        /// stores.
        /// </summary>
        private void DevicePropertyValueChanged(string editedDevType, PropBag.PropertySpecDescriptor propDescr, object oldValue)
        {
            PropertyBuilder propBuilder = mPropGrids.GetPropertyBuilder(editedDevType);
            Object value = propDescr.GetValue(null);

            // check is PIN correct
            if ((mXmlConfigData.devType.Equals(GlobalData.userDevice, StringComparison.OrdinalIgnoreCase)) &&
                (propDescr.GetPropId.Equals("USER_PIN", StringComparison.OrdinalIgnoreCase)))
            {
                // check is more than one user selected
                if (mSelectedKeyList.Count > 1)
                {
                    MessageBox.Show(
                        this,
                        CultureResources.GetString("s_identicalPINS"),
                        CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // get duress position and length of PIN
                int panelId = -1;
                this.mToolStripBuilder.GetSelectedPanel(out panelId);
                // Both values come from the panel table of the selected panel. The duress position
                // is passed to the PIN validation, and the length is compared with the new PIN as
                // text.
                int duressPos = (int)Utils.GetPanelTableValue(this.mSystemExplorer.mDbCommand, panelId, "SYO_DURESS");
                int pinLength = (int)Utils.GetPanelTableValue(this.mSystemExplorer.mDbCommand, panelId, "SYS_PINLENGTH");

                // check length of new PIN
                if (value.ToString().Length != pinLength)
                {
                    // With a configured length of 4, "123" and "12345" are both refused and the
                    // value is not written. The localized message receives the required length as
                    // {0}.
                    string message = string.Format(
                        CultureResources.GetString("s_pinLengthProblem"),
                        pinLength);
                    MessageBox.Show(
                        this,
                        message,
                        CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                // validate pin: check is some other user can have that pin
                if (PINValidation.IsPanelUserPINValid(value.ToString(), panelId, duressPos, this.mSystemExplorer.mDbCommand) == false)
                {
                    // The PIN is refused when IsPanelUserPINValid rejects it for this panel, and
                    // nothing is written.
                    MessageBox.Show(
                        this,
                        CultureResources.GetString("s_pinInUse"),
                        CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // Special check for card.
            else if ((mXmlConfigData.devType.Equals(GlobalData.userDevice, StringComparison.InvariantCultureIgnoreCase)) &&
            (propDescr.GetPropId.Equals("USER_CARD", StringComparison.InvariantCultureIgnoreCase)))
            {
                // check is more than one user selected
                if (mSelectedKeyList.Count > 1)
                {
                    // error: user can not have identical cards
                    MessageBox.Show(
                        this,
                        CultureResources.GetString("s_identicalCARDs"),
                        CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // modify card number if necessary
                value = ModifyCardNo(value.ToString());

                // Uniqueness is checked on the normalised number, so "007.12" and "7.12" count as
                // the same card.
                if (this.IsCardNoValid(value.ToString(), this.mSystemExplorer.mDbCommand) == false)
                {
                    // error: user can not have identical cards
                    MessageBox.Show(
                        this,
                        CultureResources.GetString("s_cardIsNotValid"),
                        CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // After a refused card the bag is reloaded from the database for the selected
                    // keys, so the grid shows the stored value again.
                    DataStoreMgr.ReadData(
                        propBuilder.GerPropertyMainTable(),
                        mXmlConfigData.keyField,
                        mSelectedKeyList,
                        propBuilder,
                        mSystemExplorer.mDbCommand,
                        this.mSystemExplorer.mCurrentTypeMaker);
                    return;
                }
            }

            // Save property to database.
            // Handle multiselection 
            if (propDescr.pSpec.EditorTypeName != null)
            {
                // A property with its own editor is written through the spec's EditWriteSQL. If
                // the spec has no such SQL, nothing is written and the grid is reloaded from the
                // database instead.
                if (propDescr.pSpec.ExtEditorData.EditWriteSQL != null)
                {
                    // change of device
                    int panelId = -1;
                    // On the edit, new and delete paths, the user-device sync flag of the panel
                    // chosen in the tool strip is removed before the database changes.
                    this.mToolStripBuilder.GetSelectedPanel(out panelId);
                    // remove sync flag
                    SyncTableMgr.RemoveSynchFlag(panelId, ATSDevices.UserDev.ToString(), 1, this.mSystemExplorer.mDbCommand);
                    // write value                                
                    DataStoreMgr.WriteDataToDB(
                        propBuilder.GerPropertyMainTable(),
                        propDescr.pSpec,
                        mXmlConfigData.keyField,
                        mSelectedKeyList,
                        mSystemExplorer.mDbCommand);
                }
                else
                {
                    DataStoreMgr.ReadData(
                        propBuilder.GerPropertyMainTable(),
                        mXmlConfigData.keyField,
                        mSelectedKeyList,
                        propBuilder,
                        mSystemExplorer.mDbCommand,
                        this.mSystemExplorer.mCurrentTypeMaker);
                }
            }
            else
            {
                // change of device
                int panelId = -1;
                // The generic write stores the value under the property id for all selected keys,
                // and passes the spec's Hide flag along.
                this.mToolStripBuilder.GetSelectedPanel(out panelId);
                // remove sync flag
                SyncTableMgr.RemoveSynchFlag(panelId, ATSDevices.UserDev.ToString(), 1, this.mSystemExplorer.mDbCommand);
                // write value
                DataStoreMgr.WriteDataToDB(
                    propBuilder.GerPropertyMainTable(),
                    mXmlConfigData.keyField,
                    mSelectedKeyList,
                    propDescr.GetPropId,
                    value,
                    propDescr.pSpec.Hide,
                    mSystemExplorer.mDbCommand);
            }
        }

        /// <summary>
        /// Splits the number on '.', parses each part as an Int32 and joins the parts again, which
        /// drops leading zeros: "007.0123" becomes "7.123". A part that does not parse, including
        /// an empty one, makes Convert.ToInt32 throw out of this method. At most 100 parts are
        /// produced, and the last part keeps any further dots.
        /// </summary>
        private static string ModifyCardNo(string cardNo)
        {            
            string res = "";

            char[] delim = { '.' };
            string[] splitChars = new string[100];

            splitChars = cardNo.Split(delim, 100);
            int numOfFields = splitChars.Length;
            for (int field = 0; field < numOfFields; field++)
            {
                int prop0 = System.Convert.ToInt32(splitChars[field]);
                if (field < numOfFields - 1)
                {
                    res += prop0.ToString() + delim[0];
                }

                else
                {
                    res += prop0.ToString();
                }
            }

            return res;
        }

        /// <summary>
        /// A card is valid only if no PANELUSERS row of the selected panel already holds the same
        /// number; any match, whichever user it belongs to, returns false.
        /// </summary>
        private bool IsCardNoValid(string cardNo, DbCommand dbComm)
        {
            // get current panel id
            int panelId = -1;
            this.mToolStripBuilder.GetSelectedPanel(out panelId);
            // build query to check number of items with the same card
            string queryString = string.Format(
                "SELECT USER_CARD FROM PANELUSERS WHERE USER_CARD = '{0}' AND ID_PANEL = {1}",
                cardNo,
                panelId);

            ArrayList cardNoList = DBMgr.GetSingleValuesArray(dbComm, queryString);
            if (cardNoList.Count > 0)
            {
                // card is not unique -> not valid
                return false;
            }

            // card is unique -> valid
            return true;
        }

        /// <summary>
        /// Supplies the row for e.ItemIndex. A one-entry cache answers repeated requests for the
        /// same index; any other index costs one readSQL query for its key. Indices at or past
        /// mItemsList.Count leave e.Item unset, and any exception is shown in a message box.
        /// </summary>
        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            try
            {
                if (e.ItemIndex < mItemsList.Count)
                {
                    // check cashed values first
                    if (mCashItem != null && mCashItemIndex == e.ItemIndex)
                    {
                        e.Item = mCashItem;
                    }
                    else
                    {
                        string searchArgument = "";
                        string whereConditions = string.Format(
                            " WHERE {0}.{1} = {2} ",
                            mXmlConfigData.tableName,
                            mXmlConfigData.keyField,
                            mItemsList[e.ItemIndex]);
                        searchArgument = string.Format(
                            mXmlConfigData.readSQL,
                            whereConditions);

                        List<object[]> srows = DBMgr.GetArray(
                            mSystemExplorer.mDbCommand,
                            searchArgument);
                        if (srows.Count > 0)
                        {
                            // The first two values of the row become the number and name cells,
                            // and the row is cached by index until the next request for a
                            // different index or until BuildItemsList clears the cache.
                            e.Item = new ListViewItem(srows[0][0].ToString());
                            e.Item.SubItems.Add(srows[0][1].ToString());
                            mCashItem = e.Item;
                            mCashItemIndex = e.ItemIndex;
                        }
                        else
                        {
                            // The key is gone (a transfer rewrites the rows): a blank row until the list is refreshed.
                            e.Item = new ListViewItem(new string[] { "", "" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion


        #region SystemExplorerTypeInterface
        public void BuildListViewItems(string cashSQL, string readItemSQL)
        {
        }

        /// <summary>
        /// Reloads the key list for the current filter. A filter of "ID_PANEL = 3" gives " WHERE
        /// ID_PANEL = 3 ORDER BY " followed by the sort field, which is passed to BuildItemsList.
        /// With a null or empty filter (no panel, or an unselected combo filter) the list is
        /// emptied.
        /// </summary>
        public void RefreshListView()
        {
            try
            {
                // build and execute query
                string filter = BuildSQL();
                string whereConditions = null;
                if (filter != null && filter.Length > 0)
                {
                    whereConditions = String.Format(
                               " WHERE {0} ORDER BY {1}",
                               filter, mXmlConfigData.sortField);
                    BuildItemsList(whereConditions);
                    // An ArgumentOutOfRangeException from the size change is swallowed, so the
                    // grid update and repaint below still run.
                    try
                    {
                        // update list view
                        VirtualListSize = mItemsList.Count;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // problems with setting virtual list size
                    }
                    // The grid is refreshed for the indices that are still selected, which now
                    // refer to the reloaded key list.
                    UpdatePropertyGrid(SelectedIndices.Count);
                    this.Invalidate();
                    this.Refresh();
                }
                else
                {
                    mItemsList.Clear();
                    // update list view
                    VirtualListSize = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Private function members

        /// <summary>
        /// Linear search for a key, returning its row position or -1. For mItemsList [17, 20, 25],
        /// key 25 gives 2 and key 99 gives -1. Each element is unboxed as int.
        /// </summary>
        private int GetItemOrderById(int Id)
        {
            if (mItemsList.Count == 0)
                return -1;

            int order = 0;
            foreach (int item in mItemsList)
            {
                if (item == Id)
                    return order;
                order++;
            }

            return -1;
        }

        // select item with given index and focus it
        // if index is -1 select first item
        // has effect on Properties grid.
        private void SelectItem(int index)
        {
            // Setting Focused and Selected through Items[index] makes the control request that row
            // through RetrieveVirtualItem. An index at or past VirtualListSize throws.
            SelectedIndices.Clear();
            if (mItemsList.Count > 0)
            {
                if (index > -1)
                    // select item with given index
                    SelectedIndices.Add(index);
                else
                {
                    // select first item in list
                    SelectedIndices.Add(0);
                    index = 0;
                }

                // set focus
                Items[index].Focused = true;
                Items[index].Selected = true;
            }
            else
            {
                this.mPropGrids.RemoveAll();
            }
        }

        // get records from database according to the where conditions
        private void BuildItemsList(string whereConditions)
        {
            // clear old data
            mItemsList.Clear();

            // readCashSQL receives the WHERE clause, or an empty string when none is given. Its
            // result becomes the new key list, and the cache is dropped because its index now
            // refers to a different key.
            string cashSQL = "";
            if (whereConditions == null)
            {
                cashSQL = String.Format(
                    mXmlConfigData.readCashSQL,
                    "");
            }
            else
            {
                cashSQL = String.Format(
                    mXmlConfigData.readCashSQL,
                    whereConditions);
            }

            mItemsList = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, cashSQL);
            // reset cash values
            mCashItem = null;
        }

        /// <summary>
        /// Joins filter conditions with " AND ". The panel condition always comes first, and
        /// without a current panel the method returns null. Each filter control's Tag is a format
        /// string whose {0} receives the control's value. With panel 5, a combo Tag "A = {0}" whose
        /// selected item has Id 2, and a text box Tag "B LIKE '{0}'" holding "Jo*", the result is
        /// "ID_PANEL = 5 AND A = 2 AND B LIKE 'Jo%'".
        /// </summary>
        private string BuildSQL()
        {
            StringBuilder conditionStr = new StringBuilder();

            // append panel filter condition
            if (mToolStripBuilder.CurrentPanel != null)
            {
                conditionStr.Append(
                    string.Format(
                    "ID_PANEL = {0}", (mToolStripBuilder.CurrentPanel).Id));
                conditionStr.Append(" AND ");
            }
            else
            {
                return null;
            }

            // analyse all tool strips and build the sql query string
            foreach (ToolStrip toolStrip in mToolStrip)
            {
                foreach (ToolStripItem s in toolStrip.Items)
                {
                    // combo box comes only in the form of filter
                    if (s is ToolStripComboBox)
                    {
                        ToolStripComboBox comboBox = (ToolStripComboBox)s;
                        // Combo boxes need a string Tag here, because its Length is read without a
                        // null check. An empty Tag means the combo is not a filter. A filter combo
                        // with nothing selected makes the whole filter null, and RefreshListView
                        // then shows an empty list.
                        string queryStrPart = comboBox.Tag as string;
                        if (queryStrPart.Length > 0)
                        {
                            DeviceItemData selItem = (comboBox.SelectedItem as DeviceItemData);
                            if (selItem != null)
                            {
                                conditionStr.Append(
                                    string.Format(queryStrPart, selItem.Id));
                                conditionStr.Append(" AND ");
                            }
                            else
                            {
                                return null;
                            }
                        }
                        continue;
                    }

                    // text box is only filter
                    if (s is ToolStripTextBox)
                    {
                        ToolStripTextBox filterTextBox = (ToolStripTextBox)s;
                        string queryStrPart = filterTextBox.Tag as string;
                        if (queryStrPart != null &&
                            queryStrPart.Length > 0 &&
                            filterTextBox.Text.Length > 0)
                        {
                            // Single quotes in the text are doubled before the wildcards are
                            // translated, so the text can sit inside a quoted SQL literal in the
                            // Tag.
                            string tmpFilterParam = BuildSQLLikeString(filterTextBox.Text.Replace("'", "''"));
                            conditionStr.Append(
                                string.Format(queryStrPart,
                                tmpFilterParam));
                            conditionStr.Append(" AND ");
                        }
                        continue;
                    }

                    // filter is given with button
                    if (s is ToolStripSplitButton)
                    {
                        ToolStripSplitButton filterButton = s as ToolStripSplitButton;

                        // enumerate drop down items
                        foreach (ToolStripItem filterItem in filterButton.DropDownItems)
                        {
                            if (filterItem is ToolStripControlHost)
                            {
                                ToolStripControlHost filterCheckHost = filterItem as ToolStripControlHost;
                                ToolStripCheckList filterCheckList = filterCheckHost.Control as ToolStripCheckList;
                                if (filterCheckList != null)
                                {
                                    StringBuilder filterParam = new StringBuilder();
                                    // The ids selected in the check list are joined as "1, 4"; the
                                    // trailing ", " is cut off. A list with nothing checked adds
                                    // no condition.
                                    foreach (int id in filterCheckList.SelectedItems)
                                    {
                                        filterParam.Append(id.ToString());
                                        filterParam.Append(", ");
                                    }
                                    if (filterParam.Length > 2)
                                    {
                                        filterParam.Remove(filterParam.Length - 2, 2);
                                    }

                                    // get query string and update it
                                    string queryStrPart = filterCheckHost.Control.Tag as string;
                                    if (queryStrPart != null &&
                                        filterParam.Length > 0)
                                    {
                                        conditionStr.Append(
                                            string.Format(queryStrPart,
                                            filterParam.ToString()));
                                        conditionStr.Append(" AND ");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // remove last " AND "
            if (conditionStr.Length > 5)
            {
                // Five characters is the length of " AND ". Because the panel condition always
                // adds one, the check holds whenever this point is reached.
                conditionStr.Remove(conditionStr.Length - 5, 5);
            }

            // return full query
            return conditionStr.ToString();
        }

        /// <summary>
        /// Translates the operator's wildcards into SQL LIKE ones: '*' becomes '%' and '?' becomes
        /// '_', so "J?n*" becomes "J_n%". A '%' or '_' typed by the operator is kept, and LIKE
        /// treats it as a wildcard too.
        /// </summary>
        private string BuildSQLLikeString(string inputString)
        {
            string res = inputString;
            if (inputString.Contains("*") || inputString.Contains("?"))
            {
                StringBuilder strBuilder = new StringBuilder();
                int strLen = inputString.Length;
                for (int i = 0; i < strLen; i++)
                {
                    Char ch = inputString[i];

                    if (ch == '*')
                    {
                        strBuilder.Append('%');
                    }
                    else if (ch == '?')
                    {
                        strBuilder.Append('_');
                    }
                    else
                    {
                        strBuilder.Append(ch);
                    }
                }
                res = strBuilder.ToString();
            }
            return res;
        }

        // perform action
        public bool DoAction(EContextMenuItems actionType, object panelData, object sender)
        {
            // check is some panel selected
            int panelId = -1;
            // Each case decides its own return value. For example, delete returns false when the
            // operator cancels, while paste returns true on cancel. Action types that no case
            // handles fall through to false.
            switch (actionType)
            {
                // panelData has to be the current panel's DeviceItemData; its Id becomes the
                // filter value of the new record. AddNewRecord returns the key of the record to
                // select and lists all keys it created in addedKeys.
                case EContextMenuItems.cmiNew:
                    {
                        List<int> addedKeys;
                        // add new record to database
                        if (panelData == null)
                        {
                            return false;
                        }

                        int recId = AddNewRecord(((DeviceItemData)panelData).Id, out addedKeys);
                        if (recId == -1)
                        {
                            return false;
                        }

                        // generate new pin code
                        this.mToolStripBuilder.GetSelectedPanel(out panelId);
                        ArrayList currentId = new ArrayList();
                        // Each new key is written on its own, through a one-element key list: a
                        // PIN generated for the panel, which is checked against PINs already in
                        // use, and the language of the selected panel.
                        foreach (int key in addedKeys)
                        {
                            currentId.Clear();
                            currentId.Add(key);
                            string pinCode = GenerateValidPINCode(panelId);
                            // The flag here sits where DevicePropertyValueChanged passes the
                            // spec's Hide value. The PIN is written with true and the language
                            // with false.
                            DataStoreMgr.WriteDataToDB(
                                mXmlConfigData.tableName,
                                mXmlConfigData.keyField,
                                currentId,
                                "USER_PIN",
                                pinCode,
                                true,
                                mSystemExplorer.mDbCommand);
                            
                            // set current language of the panel to new user
                            DataStoreMgr.WriteDataToDB(
                                mXmlConfigData.tableName,
                                mXmlConfigData.keyField,
                                currentId,
                                "USER_LANGUAGE",
                                mSystemExplorer.GetSelectedCBPanelData().Language,
                                false,
                                mSystemExplorer.mDbCommand);
                        }

                        // refresh data in list
                        mToolStripBuilder.ClearFilter();
                        // The filter is cleared before the reload, so the new record can show up.
                        // GetItemOrderById then finds its row; a result of -1 makes SelectItem
                        // pick the first row.
                        this.RefreshListView();
                        // call device count changed function
                        if (mDeviceCountChangedFun != null)
                        {
                            mDeviceCountChangedFun(mSystemExplorer.GetSelectedCBPanelId());
                        }
                        // select added record in the list view
                        int sortItemOrder = GetItemOrderById(recId);
                        SelectItem(sortItemOrder);
                        // The Delete item is enabled directly, so it is available for the new
                        // record before the menu reopens.
                        this.EnableDeleteContextMenuItem();
                        return true;
                    }
                // DeleteRecords asks for confirmation and returns false on cancel, on an empty
                // selection or on a protected record; only a completed deletion refreshes the list
                // and notifies the count callback.
                case EContextMenuItems.cmiDelete:
                    {
                        if (DeleteRecords() == false)
                        {
                            return false;
                        }

                        // refresh data in list
                        RefreshListView();
                        SelectItem(0);
                        // call device count changed function
                        if (mDeviceCountChangedFun != null)
                        {
                            mDeviceCountChangedFun(mSystemExplorer.GetSelectedCBPanelId());
                        }
                        return true;
                    }
                // Re-applies the tool strip filters and selects the first row, which also reloads
                // the grid.
                case EContextMenuItems.cmiFilter:
                    {
                        // read and display data
                        RefreshListView();
                        SelectItem(0);
                        return true;
                    }
                // A report is offered only when the list has rows. CreateReport returns null when
                // the save dialog is cancelled, and then nothing is opened.
                case EContextMenuItems.cmiReport:
                    {
                        // create report file
                        if (mItemsList.Count > 0)
                        {
                            string reportFilePath = CreateReport();
                            if (reportFilePath != null)
                            {
                                // No program may open the report; it stays written all the same.
                                try
                                {
                                    // Process.Start with a file path asks the shell to open the
                                    // file with its associated program.
                                    System.Diagnostics.Process.Start(reportFilePath);
                                }
                                catch
                                {
                                }
                            }
                        }
                        return true;
                    }
                // The selected rows' data is copied into mCopyPasteData, not onto the system
                // clipboard, together with the source panel id. It stays there until the next copy
                // or cut.
                case EContextMenuItems.cmiCopy:
                    {
                        // select items for clipboard
                        mCopyPasteData = ReadSelectedItemsData();
                        return true;
                    }
                // Cut reads the data before deleting. If the deletion does not happen, the copy is
                // discarded, so a later paste cannot restore rows that were never removed.
                case EContextMenuItems.cmiCut:
                    {
                        // select items for clipboard
                        mCopyPasteData = ReadSelectedItemsData();
                        // delete records
                        if (DeleteRecords() == false)
                        {
                            // action is canceled. remove data from clipboard.
                            mCopyPasteData = null;
                            return false;
                        }

                        // refresh data in list
                        this.RefreshListView();
                        SelectItem(0);

                        // call device count changed function
                        if (mDeviceCountChangedFun != null)
                        {
                            mDeviceCountChangedFun(mSystemExplorer.GetSelectedCBPanelId());
                        }
                        return true;
                    }
                // GetSelectedPanel returns the panel column name, used in the insert field list,
                // and the panel id through its out parameter. Pasting needs both a panel and at
                // least one copied record.
                case EContextMenuItems.cmiPaste:
                    {
                        string queryStrPart = null;
                        // read data from filter
                        queryStrPart = this.mToolStripBuilder.GetSelectedPanel(out panelId);
                        if (queryStrPart != null && mCopyPasteData != null && mCopyPasteData.recordsList.Count > 0)
                        {
                            // operator has rights: paste data to database
                            string message = string.Format("{0} {1}",
                                mCopyPasteData.recordsList.Count,
                                CultureResources.GetString("s_pasteRecords"));
                            if (MessageBox.Show(this, message,
                                CultureResources.GetString("WARNING_NAME"),
                                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                            {
                                return true;
                            }

                            // validate all PINs
                            ArrayList pinArray = mCopyPasteData.GetValues("USER_PIN");
                            // The PIN length of the source panel, stored by ReadSelectedItemsData,
                            // is compared with the target's. If they differ, or if any copied PIN
                            // is rejected for the target panel, the warning offers only an OK
                            // button and the paste ends with false.
                            int duressPos = (int)Utils.GetPanelTableValue(
                                this.mSystemExplorer.mDbCommand, panelId, "SYO_DURESS");
                            int pinLength = (int)Utils.GetPanelTableValue(
                                this.mSystemExplorer.mDbCommand, panelId, "SYS_PINLENGTH");
                            // get pin length of source panel
                            int pinLength_old = (int)Utils.GetPanelTableValue(
                                mSystemExplorer.mDbCommand, mCopyPasteData.panelID, "SYS_PINLENGTH");
                            if (pinLength != pinLength_old)
                            {
                                if (MessageBox.Show(this, CultureResources.GetString("s_pinLenProblem"),
                                    CultureResources.GetString("WARNING_NAME"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                                {
                                    return false;
                                }
                            }
                            if (PINValidation.ArePINsValid(pinArray, panelId, duressPos, this.mSystemExplorer.mDbCommand) == false)
                            {
                                if (MessageBox.Show(this, CultureResources.GetString("s_pinColision"),
                                    CultureResources.GetString("WARNING_NAME"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                                {
                                    return false;
                                }
                            }

                            // chech is some records with the same sort filter values exists
                            ArrayList existSortedRecords = ItemsAlreadyExist(
                                mCopyPasteData.sortedFieldData, panelId);
                            // The records to check for overwriting are those whose sort-field
                            // values already exist on the target panel. After the operator
                            // confirms, PasteDataToDB deletes them inside the same transaction as
                            // the inserts.
                            if (existSortedRecords.Count > 0)
                            {
                                // asks operator to override the records with the same sorted values.
                                if (MessageBox.Show(this, CultureResources.GetString("s_overrideUsers"),
                                    CultureResources.GetString("WARNING_NAME"),
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                {
                                    return true;
                                }
                            }

                            // paste data to DB, deleting the items with the same index first
                            PasteDataToDB(queryStrPart, panelId, existSortedRecords);
                            // The list is reloaded even if the paste rolled back; no row is
                            // selected afterwards.
                            RefreshListView();

                            // DeviceCountChanged
                            if (mDeviceCountChangedFun != null)
                            {
                                mDeviceCountChangedFun(mSystemExplorer.GetSelectedCBPanelId());
                            }
                        }

                        return true;
                    }
                case EContextMenuItems.cmiUpload:
                    {
                        // The loop repeats the upload only when IncorrectPanelExceptionService
                        // returns true, after converting the panel when a version is returned.
                        // Every other outcome returns from inside the try. BeginUpdate and the
                        // EndUpdate in finally are paired on each pass, including the pass that
                        // continues.
                        while (true)
                        {
                            int panelIndex = -1;
                            this.BeginUpdate();
                            try
                            {
                                panelIndex = this.mSystemExplorer.GetSelectedCBPanelIndex();
                                // The finally block runs before this value reaches the caller, so
                                // user groups, filters and filter validity are updated whatever
                                // the outcome.
                                return this.UploadUsers();
                            }
                            catch (ProgressDialogException ex1)
                            {
                                IncorrectPanelException panelException = ex1.InnerException as IncorrectPanelException;
                                IncorrectPanelConfigException panelConfigException = ex1.InnerException as IncorrectPanelConfigException;
                                if (panelException != null)
                                {
                                    string updateVer = string.Empty;
                                    if (this.mSystemExplorer.IncorrectPanelExceptionService(panelException, panelIndex, out updateVer) == true)
                                    {
                                        if (updateVer != "")
                                        {
                                            this.mSystemExplorer.ConvertPanelToVersion(panelIndex, updateVer);
                                        }

                                        // operator wants to change the version of the panel.
                                        // try again the same action
                                        continue;
                                    }
                                }
                                else if (panelConfigException != null)
                                {
                                    // For a panel configuration error, the operator can choose to
                                    // synchronise from the panel master, after which the list is
                                    // reloaded; either way the action then reports true.
                                    string message = string.Format(
                                        "{0}\n{1}",
                                        panelConfigException.Message,
                                        CultureResources.GetString("SYNC_READONLY_DATA"));
                                    if (MessageBox.Show(
                                        this,
                                        message,
                                        CultureResources.GetString("WARNING_NAME"),
                                        MessageBoxButtons.OKCancel,
                                        MessageBoxIcon.Warning)
                                        == DialogResult.OK)
                                    {
                                        this.mSystemExplorer.SyncPanelMaster(false);
                                        RefreshListView();
                                        SelectItem(0);
                                    }
                                }
                                else
                                {
                                    // unknown error
                                    string errMsg = string.Format(CultureResources.GetString("SYNCHRONIZATION_PANEL_DATABASE"), panelIndex);
                                    ErrorForm.Show(errMsg, ex1.InnerException);
                                }
                                return true;
                            }
                            finally
                            {
                                this.mToolStripBuilder.UpdateUserGrp();
                                this.mToolStripBuilder.ClearFilter();
                                this.mSystemExplorer.CheckFiltersValidity(mSystemExplorer.GetSelectedCBPanelId());
                                this.EndUpdate();
                            }
                        }
                    }
                case EContextMenuItems.cmiDownload:
                    {
                        // A retry loop like the upload one. The data of the selected panel is
                        // validated first, and a failed validation ends the action with false
                        // before any transfer.
                        while (true)
                        {
                            int panelIndex = -1;
                            try
                            {
                                panelIndex = this.mSystemExplorer.GetSelectedCBPanelIndex();
                                this.mToolStripBuilder.GetSelectedPanel(out panelId);
                                if (this.mSystemExplorer.ValidateAllData(panelId, true) == false)
                                {
                                    return false;
                                }

                                return DownloadUsers();
                            }
                            catch (ProgressDialogException ex2)
                            {
                                IncorrectPanelException panelException = ex2.InnerException as IncorrectPanelException;
                                IncorrectPanelConfigException panelConfigException = ex2.InnerException as IncorrectPanelConfigException;
                                if (panelException != null)
                                {
                                    // ask operator to update the version of the panel.
                                    string updateVer = string.Empty;
                                    if (this.mSystemExplorer.IncorrectPanelExceptionService(panelException, panelIndex, out updateVer) == true)
                                    {
                                        if (updateVer != "")
                                        {
                                            this.mSystemExplorer.ConvertPanelToVersion(panelIndex, updateVer);
                                        }

                                        // operator wants to change the version of the panel.
                                        // try again the same action
                                        continue;
                                    }
                                }
                                else if (panelConfigException != null)
                                {
                                    string message = string.Format(
                                        "{0}\n{1}",
                                        panelConfigException.Message,
                                        CultureResources.GetString("SYNC_READONLY_DATA"));
                                    if (MessageBox.Show(
                                        this,
                                        message,
                                        CultureResources.GetString("WARNING_NAME"),
                                        MessageBoxButtons.OKCancel,
                                        MessageBoxIcon.Warning)
                                        == DialogResult.OK)
                                    {
                                        // The update suspension covers only the resynchronisation
                                        // and reload here, since the download path does not
                                        // suspend drawing.
                                        this.BeginUpdate();
                                        this.mSystemExplorer.SyncPanelMaster(false);
                                        RefreshListView();
                                        SelectItem(0);
                                        this.EndUpdate();
                                    }
                                }
                                else
                                {
                                    // unknown error
                                    string errMsg = string.Format(CultureResources.GetString("SYNCHRONIZATION_PANEL_DATABASE"), panelIndex);
                                    ErrorForm.Show(errMsg, ex2.InnerException);
                                }
                                return true;
                            }
                            finally
                            {
                                this.mSystemExplorer.CheckFiltersValidity(mSystemExplorer.GetSelectedCBPanelId());
                            }
                        }
                    }
            }
            return false;
        }

        /// <summary>
        /// After the upload the list is reloaded and the first row selected; DownloadUsers does not
        /// reload the list.
        /// </summary>
        private bool UploadUsers()
        {
            int devIndex = GetPanelIndex();
            if (devIndex != -1)
            {
                this.mSystemExplorer.UploadUsers(devIndex);
                this.RefreshListView();
                SelectItem(0);
                return true;
            }
            return false;
        }

        private bool DownloadUsers()
        {
            int devIndex = GetPanelIndex();
            if (devIndex != -1)
            {
                this.mSystemExplorer.DownloadUsers(devIndex);
                return true;
            }
            return false;
        }

        // get index of panel in the PANELS table
        private int GetPanelIndex()
        {
            // Maps the selected panel id to its ID_INDEX in PANELS. It returns -1 when no panel is
            // selected; if the query returns no row, indexing the result throws.
            int panelId = -1;
            string panelSql = this.mToolStripBuilder.GetSelectedPanel(out panelId);
            if (panelSql != null)
            {
                ArrayList panelIdx = DBMgr.GetSingleValuesArray(
                    mSystemExplorer.mDbCommand,
                    string.Format("SELECT ID_INDEX FROM PANELS WHERE ID_PANEL={0}", panelId));
                return (int)panelIdx[0];
            }

            return -1;
        }

        /// <summary>
        /// Deletes the rows of one panel whose sort-field value is in the list. With values [2, 5]
        /// and panel 7, the condition is the IN list on the sort field followed by " AND " and the
        /// filter field "= 7". It runs on the shared command, so inside PasteDataToDB it belongs to
        /// the open transaction.
        /// </summary>
        private void DeleteItems(ArrayList list, int panelId)
        {
            string queryString = "";
            // build where condition
            string whereConditions = SqlCommandBuilder.BuildINConditions(mXmlConfigData.sortField, list);
            // process delete
            string filterParam = string.Format("{0} AND {1} = {2}",
                whereConditions, 
                mXmlConfigData.filterField, 
                panelId);

            queryString = SqlCommandBuilder.BuildDeleteSQLCommand(mXmlConfigData.tableName, filterParam);
            // execute query
            DBMgr.ModifyData(mSystemExplorer.mDbCommand, queryString);
        }

        /// <summary>
        /// Returns those given sort-field values that already exist on the panel. If the pasted
        /// values are [1, 2, 3] and the panel already holds 2, the result is [2].
        /// </summary>
        private ArrayList ItemsAlreadyExist(ArrayList sortedFieldValues, int panelId)
        {
            string queryString = "";            
            // build where condition
            string whereConditions = SqlCommandBuilder.BuildINConditions(
                mXmlConfigData.sortField, sortedFieldValues);
            string filterParam = string.Format("{0} AND {1} = {2}",
                whereConditions, 
                mXmlConfigData.filterField, 
                panelId);

            queryString = SqlCommandBuilder.BuildSelectSQLCommand(
                mXmlConfigData.tableName, 
                mXmlConfigData.sortField, 
                filterParam, null);
            // execute query
            return DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, queryString);
        }

        // create report and store it to the given file
        private string CreateReport()
        {
            // The suggested file name is the personal folder path with the name from BuildFileName
            // appended directly.
            SaveFileDialog dialog = new SaveFileDialog();
            try
            {
                dialog.FileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                dialog.FileName += mSystemExplorer.BuildFileName(
                    CultureResources.GetString("USERS_NAME"),
                    DateTime.Now,
                    GlobalData.rptExt);
                dialog.AddExtension = true;
                dialog.DefaultExt = GlobalData.rptExt;
                dialog.Filter = "*.html|*.html";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Processes pending window messages so the area under the closed save dialog
                    // repaints before the report starts.
                    Application.DoEvents();
                    ReportBuilder rptBuilder = new ReportBuilder(
                        mSystemExplorer.CurrentOperatorName,
                        DateTime.Now.ToString(),
                        mSystemExplorer);

                    // BuildReport runs on its own thread and receives the ReportData below as its
                    // parameter.
                    Thread buildThread = new Thread(
                        new ParameterizedThreadStart(
                        rptBuilder.BuildReport));

                    TreeNode sysExplorerData = new TreeNode();
                    TreeNode currTemplateNode = new TreeNode();
                    TMenuNodeData nodeAdditionalData = new TMenuNodeData();
                    nodeAdditionalData.menuTemplate = mXmlConfigData;
                    currTemplateNode.Tag = nodeAdditionalData;
                    sysExplorerData.Nodes.Add(currTemplateNode);

                    ReportData paramData = new ReportData();

                    paramData.filePath = dialog.FileName;
                    paramData.itemData = mXmlConfigData;
                    paramData.reportTitle = CultureResources.GetString("USERS_NAME");
                    // The report gets the current key list instance together with the filter
                    // description.
                    paramData.itemList = mItemsList;
                    paramData.reportSubTitle = this.mToolStripBuilder.GetFilterSelection();

                    SplashForm formPtr = new SplashForm();
                    formPtr.SetText = CultureResources.GetString("s_initMsg");
                    paramData.form = formPtr;
                    buildThread.Start(
                        paramData);

                    // ShowDialog blocks until the splash form closes. The form is handed to the
                    // builder thread through paramData.form, so this method returns only after
                    // that form has been closed.
                    formPtr.ShowDialog();

                    return dialog.FileName;
                }
            }
            catch (Exception)
            {
                // After an exception, the chosen file name is still returned when it is set, so
                // the caller may try to open it.
                if (dialog.FileName != null)
                {
                    return dialog.FileName;
                }
            }
            return null;
        }

        // CopyPaste functionality. The records overwritten are deleted in the transaction of the
        // inserts, so a failed insert brings them back.
        private void PasteDataToDB(string paramFieldName, int paramValue, ArrayList overwritten)
        {
            // field names
            string insertString = string.Format("({0}, {1})",
                        mCopyPasteData.sqlFieldsData,
                        paramFieldName);

            // The transaction is attached to the shared command, so the deletions in DeleteItems
            // and every insert run inside it. A failed insert therefore rolls back the deletions
            // as well as the inserts made so far.
            DbTransaction transaction = mSystemExplorer.mDbCommand.Connection.BeginTransaction();
            mSystemExplorer.mDbCommand.Transaction = transaction;
            try
            {
                // delete items with the same index
                if (overwritten.Count > 0)
                    DeleteItems(overwritten, paramValue);

                // convert each record to SQL command and execute it
                foreach (string record in mCopyPasteData.recordsList)
                {
                    if (record.Length > 0)
                    {
                        // values
                        string values = string.Format("({0}, {1})", record, paramValue);

                        // Each record is a ready-made value list, and the panel value is appended
                        // as the last column. With field data "A, B", panel column P, record "'x',
                        // 3" and panel 7, the statement inserts "('x', 3, 7)" into the columns (A,
                        // B, P) of the configured table. Empty records are skipped.
                        string queryString = string.Format(
                            "INSERT INTO {0} {1} VALUES {2}",
                            mXmlConfigData.tableName,
                            insertString,
                            values);

                        // execute query
                        DBMgr.ModifyData(mSystemExplorer.mDbCommand, queryString);
                    }
                }
                // The command is detached before the commit, so later commands on it run outside
                // the finished transaction.
                mSystemExplorer.mDbCommand.Transaction = null;
                transaction.Commit();
            }
            catch (Exception e)
            {
                // The command is freed first: the list reads its records again while the message
                // is shown.
                mSystemExplorer.mDbCommand.Transaction = null;
                transaction.Rollback();
                MessageBox.Show(e.Message);
            }
        }

        // delete all records with Id's from ItemsLis
        private bool DeleteRecords()
        {
            // check is some records selected
            if (this.SelectedIndices.Count == 0)
            {
                // Returns false without a prompt when nothing is selected or when any selected
                // record's sort-field value is marked exceptional for cmiDelete.
                return false;
            }
            // analyse user rights
            ArrayList selectedIndices = new ArrayList();
            foreach (int index in this.SelectedIndices)
            {
                selectedIndices.Add(mItemsList[index]);
            }
            // The check for protected records works on sort-field values, not keys, which is why
            // the selected keys are converted first.
            ArrayList sortedIndices = ConvertUserIdToIndex(selectedIndices);
            foreach (int index in sortedIndices)
            {
                if (Utils.IsMenuItemExceptional(mXmlConfigData.devType, 
                    index, 
                    "cmiDelete") == true)
                {
                    return false;
                }
            }

            string message = string.Format(CultureInfo.InvariantCulture,
                CultureResources.GetString("s_recDelete"),
                this.SelectedIndices.Count);
            if (MessageBox.Show(this, message,
                CultureResources.GetString("WARNING_NAME"),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return false;
            }

            // The keys are written into an IN list on the key field: keys 12 and 15 give "IN (12,
            // 15)". The selection is not empty at this point, so there is always a trailing ", "
            // to remove.
            string conditionPart = "" + mXmlConfigData.keyField + " IN (";
            StringBuilder filterParam = new StringBuilder(conditionPart);
            foreach (int index in this.SelectedIndices)
            {
                int id = (int)mItemsList[index];
                filterParam.Append(id.ToString());
                filterParam.Append(", ");
            }
            filterParam.Remove(filterParam.Length - 2, 2);
            filterParam.Append(")");

            // build delete query string
            string queryString = SqlCommandBuilder.BuildDeleteSQLCommand(
                mXmlConfigData.tableName, filterParam.ToString());
            // execute deletion of record with Id key
            DBMgr.ModifyData(mSystemExplorer.mDbCommand, queryString);

            // remove flag for upload
            int panelIdx = -1;
            this.mToolStripBuilder.GetSelectedPanel(out panelIdx);
            // remove sync flag
            SyncTableMgr.RemoveSynchFlag(panelIdx, ATSDevices.UserDev.ToString(), 1, this.mSystemExplorer.mDbCommand);

            return true;
        }

        // Copy paste functionality
        private CopyPasteData ReadSelectedItemsData()
        {
            // Collects the selected keys and reads their stored values through the grid's property
            // builder into copy data, which also records the sort-field values. The panel id is
            // stamped on so that a paste can compare PIN lengths between source and target panels.
            ArrayList itemList = new ArrayList();
            foreach (int itemIndex in SelectedIndices)
            {
                int itemId = (int)mItemsList[itemIndex];
                itemList.Add(itemId);
            }

            PropertyBuilder propBuilder = this.mPropGrids.GetPropertyBuilder(mXmlConfigData.devType);
            CopyPasteData copyPasteData = null;
            copyPasteData = DataStoreMgr.ReadData(
                mXmlConfigData.tableName, 
                mXmlConfigData.keyField, 
                mXmlConfigData.sortField,
                itemList, 
                propBuilder, 
                mSystemExplorer.mDbCommand);
            int panelId = -1;
            this.mToolStripBuilder.GetSelectedPanel(out panelId);
            copyPasteData.panelID = panelId;

            return copyPasteData;
        }

        // add new record to the database
        // out addedKeys - list of all primary keys of newly added records
        private int AddNewRecord(int filterParam, out List<int> addedKeys)
        {
            // The service's result is used as a sort-field value, not as a key. The new key is
            // looked up by that value together with the panel filter, and the first key found is
            // returned. A result of -1 returns at once, without touching the sync flag. If no row
            // matches, indexing the empty result throws.
            TMenuNodeData nodeData = new TMenuNodeData();
            nodeData.menuTemplate = mXmlConfigData;
            nodeData.filterParam = filterParam;
            int res = DataStoreMgr.AddNewRecService(
                nodeData, ENewRec.nrFirst, mSystemExplorer, out addedKeys);

            // get id of new created item
            if (res == -1)
            {
                return -1;
            }

            string whereConditions = string.Format(
                " WHERE {0} = {1} AND {2} = {3} ",
                nodeData.menuTemplate.sortField,
                res,
                nodeData.menuTemplate.filterField,
                nodeData.filterParam);
            string searchArgument = string.Format(
                mXmlConfigData.readCashSQL,
                whereConditions);
            ArrayList resultArray = DBMgr.GetSingleValuesArray(
                mSystemExplorer.mDbCommand,
                searchArgument);

            // remove flag for upload
            int panelIdx = -1;
            this.mToolStripBuilder.GetSelectedPanel(out panelIdx);
            // remove sync flag
            SyncTableMgr.RemoveSynchFlag(panelIdx, ATSDevices.UserDev.ToString(), 1, this.mSystemExplorer.mDbCommand);

            return (int)resultArray[0];
        }
        
        /// <summary>
        /// Despite its name, this returns the sort-field values of the given keys, in the order the
        /// query yields them, which need not match the input order.
        /// </summary>
        private ArrayList ConvertUserIdToIndex(ArrayList userIdList)
        {
            string whereConditions = SqlCommandBuilder.BuildINConditions(
                    mXmlConfigData.keyField, userIdList);
            string searchArgument = string.Format(
                "SELECT {0} FROM {1} WHERE {2}",
                mXmlConfigData.sortField,
                mXmlConfigData.tableName,
                whereConditions);
            ArrayList resultArray = DBMgr.GetSingleValuesArray(
                mSystemExplorer.mDbCommand,
                searchArgument);
            return resultArray;
        }

        /// <summary>
        /// Every menu item needs a Tag here; BuildContextMenu sets one on each item it adds.
        /// </summary>
        private void EnableDeleteContextMenuItem()
        {
            foreach (ToolStripItem s in mContextMenu.Items)
            {
                string tag = s.Tag.ToString();
                switch (tag)
                {
                    case "cmiDelete":
                        s.Enabled = true;
                        break;
                }
            }
        }
        #endregion


        #region EventHandlers

        /// <summary>
        /// Recomputes the enabled state of each item before the menu shows. The selected keys are
        /// converted to sort-field values once here, so the protection check can reuse them for
        /// each item.
        /// </summary>
        private void mContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // determine number of selected items
            ContextMenuStrip contextMenuStrip = sender as ContextMenuStrip;
            int selectedItemNum = this.SelectedIndices.Count;
            ArrayList selectedItemsIds = new ArrayList();
            ArrayList selectedItemsIdx = null;
            if (selectedItemNum > 0)
            {
                foreach (int itemIndex in SelectedIndices)
                {
                    selectedItemsIds.Add(mItemsList[itemIndex]);
                }
                selectedItemsIdx = ConvertUserIdToIndex(selectedItemsIds);
            }

            // disable necessary items
            foreach (ToolStripItem s in contextMenuStrip.Items)
            {
                string tag = s.Tag.ToString();
                switch (tag)
                {
                    case "cmiNew":
                    case "cmiReport":
                        // New and Report are disabled on an empty list, so the first record of a
                        // panel cannot be added from this menu.
                        if (mItemsList.Count == 0)
                        {
                            s.Enabled = false;
                            continue;
                        }
                        s.Enabled = true;
                        break;
                    case "cmiDelete":
                    case "cmiCut":
                    case "cmiCopy":
                        {
                            if (selectedItemNum > 0)
                            {
                                s.Enabled = true;
                                // Delete, Cut and Copy are each disabled as soon as any selected
                                // record is exceptional for cmiDelete, so copying is blocked
                                // exactly where deletion is.
                                foreach (int itemIndex in selectedItemsIdx)
                                {
                                    if (Utils.IsMenuItemExceptional(mXmlConfigData.devType, itemIndex, "cmiDelete") == true)
                                    {
                                        s.Enabled = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                s.Enabled = false;
                            }
                            break;
                        }
                    case "cmiPaste":
                        {
                            // Paste needs copied data and a non-empty list; whether a panel is
                            // selected is checked only when the paste runs.
                            if (mCopyPasteData != null && mItemsList.Count > 0)
                            {
                                s.Enabled = true;
                            }
                            else
                            {
                                s.Enabled = false;
                            }
                            break;
                        }

                    case "cmiDownload":
                        {
                            if (mItemsList.Count > 0 &&
                                mSystemExplorer.IsSystemActive() == true)
                            {
                                s.Enabled = true;
                            }
                            else
                            {
                                s.Enabled = false;
                            }
                            break;
                        }
                
                    // Upload needs an active system and a selected panel; unlike Download, it is
                    // offered even when the list is empty.
                    case "cmiUpload":
                        int panelId = -1;
                        if (mSystemExplorer.IsSystemActive() == false)
                        {
                            s.Enabled = false;
                        }
                        else
                        {
                            this.mToolStripBuilder.GetSelectedPanel(out panelId);
                            if (panelId == -1)
                            {
                                s.Enabled = false;
                            }
                            else
                            {
                                s.Enabled = true;
                            }
                        }
                        break;
                }
            }
        }

        private void popup_ContextMenu(object s, EventArgs e)
        {
            // update view
            ToolStripItem item = s as ToolStripItem;
            // The item's Tag has to be an EContextMenuItems member name; any other text makes
            // Enum.Parse throw.
            EContextMenuItems actionType = (EContextMenuItems)Enum.Parse(typeof(EContextMenuItems), item.Tag.ToString());

            // The current panel goes along as the action data; cmiNew returns false without it.
            if (mToolStripBuilder.CurrentPanel != null)
            {
                this.DoAction(actionType, mToolStripBuilder.CurrentPanel, s);
            }
            else
            {
                this.DoAction(actionType, null, s);
            }
        }
        #endregion


        #region Window manager interface

        /// <summary>
        /// Callback run with the selected panel id after new, delete, cut and paste change the
        /// number of records.
        /// </summary>
        public DeviceCountChanged DeviceCountChangedFun
        {
            set
            {
                mDeviceCountChangedFun = value;
            }
        }

        /// <summary>
        /// The tool strips whose combo boxes, text boxes and split-button check lists BuildSQL
        /// reads. This has to be set before a refresh runs with a current panel.
        /// </summary>
        public ToolStrip[] ToolStrip
        {
            set
            {
                this.mToolStrip = value;
            }
        }

        // called by window manager
        public void SelectedPanelChanged(DeviceItemData currentPanel)
        {
            // Only the filter is updated here; the list keeps its rows until the next refresh.
            mToolStripBuilder.UpdatePanelFilter(currentPanel);
        }

        public void RemoveSelction()
        {
            SelectedIndices.Clear();
        }

        public void BuildContextMenu()
        {
            // The strip is detached while it is rebuilt and attached again at the end. Only
            // configured items the operator has rights to are added; each takes its text from the
            // resource "s_" plus its name and keeps that name in its Tag.
            ContextMenuStrip = null;
            this.mContextMenu.Items.Clear();

            // build menu items
            foreach (string contextMenu in mXmlConfigData.contextMenuItems)
            {

                // Every menu item should have localized string in the form of: s_<enum member name>
                string cultureResStr = string.Format("s_{0}", contextMenu);

                // Check access rights.
                if (GlobalData.mSecurityRights.GetStatus(mXmlConfigData.devType, contextMenu) == true)
                {
                    ToolStripMenuItem newItem = (ToolStripMenuItem)
                                    mContextMenu.Items.Add(
                                    CultureResources.GetString(cultureResStr),
                                    null,
                                    this.popup_ContextMenu);

                    switch (contextMenu)
                    {
                        case "cmiNew":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.N)));
                            break;

                        case "cmiDelete":
                            newItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
                            break;

                        case "cmiPaste":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.V)));
                            break;

                        case "cmiCut":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.X)));
                            break;

                        case "cmiCopy":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.C)));
                            break;

                        case "cmiUpload":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.U)));
                            break;

                        case "cmiDownload":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.D)));
                            break;

                        case "cmiReport":
                            newItem.ShortcutKeys =
                                ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control |
                                System.Windows.Forms.Keys.R)));
                            break;
                    }
                    // Opening, EnableDeleteContextMenuItem and popup_ContextMenu all identify
                    // items by this Tag.
                    newItem.Tag = contextMenu;
                }
            }

            ContextMenuStrip = mContextMenu;
        }

        /// <summary>
        /// Fills eight bytes from the generator and reads them as one ulong, covering the whole
        /// range from 0 to the maximum ulong.
        /// </summary>
        private ulong NextInt64(RandomNumberGenerator rnd)
        {
            var bytes = new byte[sizeof(ulong)];
            rnd.GetBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }

        // This method returns null if a valid pin code cannot be found
        // It must generate a character string of length 'PinLength' that is not already used.
        private string GenerateValidPINCode(int panelId)
        {
            // Picks a random start and then counts upward until PINValidation accepts a PIN. For
            // length 4 the format is "0000", and counting wraps from 9999 to 0. If the count
            // returns to its start, every value has been rejected and null is returned. In the
            // worst case that means one validation query per possible PIN.
            bool isValidPinFound = false;
            bool exhaustedAllCombintions = false;

            int duressPosition = (int)Utils.GetPanelTableValue(
                        mSystemExplorer.mDbCommand,
                        panelId,
                        "SYO_DURESS");

            int pinLength = (int)Utils.GetPanelTableValue(
                        mSystemExplorer.mDbCommand,
                        panelId,
                        "SYS_PINLENGTH");

            // pinLengthMax is parsed as a ulong in the wrap check, so it only parses for lengths
            // of up to 19 digits.
            string pinLengthMax = new string('9', pinLength);  // max length
            string PinFormatString = new string('0', pinLength);

            RandomNumberGenerator rnd = RandomNumberGenerator.Create();
            ulong rndVal = NextInt64(rnd);

            // The format pads short values with zeros: 7 becomes "0007" for length 4. A typical
            // random ulong has far more digits than the PIN length and is cut below.
            String pinCode = String.Format("{0:" + PinFormatString + "}", rndVal);

            // The length of the pin could be more than we are allowed to use.
            // If this is the case, we just have to cut it off.
            if (pinCode.Length > pinLength)
            {
                // Only the leading digits are kept: 12345678901234567890 becomes "1234" for length
                // 4. rndVal is then set to 1234, so counting starts from the PIN that is actually
                // tested.
                Char[] cPinCode = new Char[pinLength];
                pinCode.CopyTo(0, cPinCode, 0, pinLength);
                pinCode = new String(cPinCode);
                // Now convert it to uint for incremeneting later.
                rndVal = Convert.ToUInt64(pinCode);
            }

            ulong startRndVal = rndVal;
            do
            {
                if (PINValidation.IsPanelUserPINValid(
                    pinCode, panelId, duressPosition, mSystemExplorer.mDbCommand) == true)
                {
                    isValidPinFound = true;
                }
                else
                {
                    // The next candidate follows by increment and wrap: after 9999 comes 0,
                    // formatted as "0000".
                    rndVal++;
                    if (rndVal > Convert.ToUInt64(pinLengthMax))
                    {
                        rndVal = 0;
                    }
                    if (rndVal == startRndVal)
                    {
                        exhaustedAllCombintions = true;
                    }
                    pinCode = String.Format("{0:" + PinFormatString + "}", rndVal);
                }
            } while (isValidPinFound == false && exhaustedAllCombintions == false);

            return isValidPinFound ? pinCode : null;
        }

        #endregion
    }
}
