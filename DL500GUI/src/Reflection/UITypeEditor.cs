/*
 * Property-grid editors that let the user pick linked records for a PropBag property, either from
 * a dropdown checklist or from a modal dialog. Each dropdown editor fills a CheckedListBox with
 * UIDeviceData items, shows it through IWindowsFormsEditorService.DropDownControl, which returns
 * only when the dropdown closes, and then gathers the checked items into a new
 * DeviceDataCollection. UIDropDownPanelUserSelector loads its items with the query from
 * GetDeviceString, which its subclasses override to read other tables, and it writes the first
 * chosen index straight into the table described by the TTableData in PropBag.AdditionlData.
 * UIDropDownDeviceSelector takes its items from the property spec's AllValues and only returns the
 * new collection. UIDeviceSelector opens UISelectRelatedItems and, for two property ids, also
 * inserts rows into AreasRASA_ARVIEW. In the dropdown editors, a per-instance changed flag set by
 * list events decides whether the edited value is replaced.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using DL500.DB;
using DL500.Config;

namespace DL500GUI.Reflection
{
    /// <summary>
    /// One selectable record. Id holds the first query column (the table key), Index holds ID_INDEX
    /// and Name holds the display text.
    /// </summary>
    internal class UIDeviceData
    {
        public UIDeviceData(int id, int index, string name)
        {
            Id = id;
            Index = index;
            Name = name;
        }

        public string Name { get; set; }

        public int Index { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// This is the text the CheckedListBox shows for each item; for example, index 3 and name
        /// "Hall" give "3- Hall".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}- {1}", Index, Name);
        }
    }

    /// <summary>
    /// Plain holder of seven integer settings. They are either filled all at once by the first
    /// constructor or left at zero by the parameterless one and set afterwards.
    /// </summary>
    internal class FunctionData
    {
        public int Function { get; set; }
        public int Mode { get; set; }
        public int DeviceIndex { get; set; }
        public int Areas { get; set; }
        public int DeviceIndex2 { get; set; }
        public int DeviceIndex3 { get; set; }
        public int DeviceIndex4 { get; set; }

        public FunctionData(int functionId, int modeId, int deviceIndex, int areas, int deviceIndex2, int deviceIndex3, int deviceIndex4)
        {
            Function = functionId;
            Mode = modeId;
            DeviceIndex = deviceIndex;
            Areas = areas;
            DeviceIndex2 = deviceIndex2;
            DeviceIndex3 = deviceIndex3;
            DeviceIndex4 = deviceIndex4;
        }

        public FunctionData()
        {
        }
    }

    /// <summary>
    /// Typed wrapper over CollectionBase, used as the value the editors return. Add, Remove and the
    /// read-only indexer cast to and from UIDeviceData, so putting another type into the inner list
    /// makes the indexer throw.
    /// </summary>
    internal class DeviceDataCollection : System.Collections.CollectionBase
    {
        public void Add(UIDeviceData emp)
        {
            List.Add(emp);
        }
        public void Remove(UIDeviceData emp)
        {
            List.Remove(emp);
        }
        public UIDeviceData this[int index]
        {
            get
            {
                return (UIDeviceData)List[index];
            }
        }

        /// <summary>
        /// Joins every item as "Index- Name" followed by two spaces; for example, items (1, A) and
        /// (2, B) give "1- A  2- B  ". An empty collection gives "".
        /// </summary>
        public override string ToString()
        {
            string result = "";

            if (List == null)
            {
                return result;
            }

            foreach (UIDeviceData uidev in List)
            {
                result += string.Format("{0}- {1}  ", uidev.Index, uidev.Name);
            }
            return result;
        }
    }
    
    /// <summary>
    /// Dropdown editor whose items are rows read from the database for the panel chosen in the
    /// explorer dialog. It stores its result by running an UPDATE rather than only through the
    /// returned value.
    /// </summary>
    internal class UIDropDownPanelUserSelector : UITypeEditor
    {
        /// <summary>
        /// Set by SelectedValueChanged and cleared after a write. It lives on the editor instance,
        /// so it carries over between edits until reset.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Text placed into the UPDATE when nothing is checked. It is "null" by default, so the
        /// column becomes SQL NULL, and "0" for UIDropDownPCCallbackSelector.
        /// </summary>
        private readonly string nullIndex;
        public UIDropDownPanelUserSelector() : this("null")
        {
            
        }
        internal UIDropDownPanelUserSelector(string nullIndex)
        {
            this.nullIndex = nullIndex;
        }

        /// <summary>
        /// Composite format where {0} receives the panel id. EditValue casts columns 0 and 1 to int
        /// and takes column 2 as text, so overrides must select key, ID_INDEX and name in that
        /// order.
        /// </summary>
        protected virtual string GetDeviceString()
        {
            return "SELECT ID_PANELUSER, ID_INDEX, USER_NAME FROM PANELUSERS WHERE ID_PANEL = {0} ORDER BY ID_INDEX";
        }
        public override void PaintValue(PaintValueEventArgs e)
        {
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Without a context the grid gets None and shows no dropdown button.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }                
            
            return UITypeEditorEditStyle.None;
        }

        public override bool IsDropDownResizable
        {
            get
            {
                return true;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
                provider.GetService(typeof(IWindowsFormsEditorService));

            // The casts require the grid object to be a PropBag and the descriptor to be a
            // PropertySpecDescriptor; any other type throws here.
            PropBag pbag = (PropBag)context.Instance;
            TTableData ttd;

            PropBag.PropertySpecDescriptor builtProp = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;

            if (edSvc != null)
            {
                //add ctrl
                CheckedListBox itemslistBox = new CheckedListBox();

                // The list's Tag carries the maximum number of checked items that l_ItemCheck
                // enforces. A SelectCount of zero or less becomes short.MaxValue, which in
                // practice means no limit.
                if (builtProp.pSpec.ExtEditorData.SelectCount > 0)
                    itemslistBox.Tag = builtProp.pSpec.ExtEditorData.SelectCount;
                else
                    itemslistBox.Tag = short.MaxValue;

                itemslistBox.CheckOnClick = true;
                // The handlers are attached before the fill below, so items checked during the
                // fill also pass through l_ItemCheck and its limit.
                itemslistBox.ItemCheck += new ItemCheckEventHandler(l_ItemCheck);
                itemslistBox.SelectedValueChanged += new EventHandler(l_SelectedValueChanged);
                ttd = (TTableData)pbag.AdditionlData;
                // Reads the property's column (pSpec.Id is used as the column name) for the first
                // key in keyValuesList only. This value is used to preselect items.
                string keyFieldsfilter = string.Format("SELECT {0} FROM {1} WHERE {2} = {3}", builtProp.pSpec.Id, ttd.tableName, ttd.keyFieldName, ttd.keyValuesList[0]);

                ArrayList sl = DBMgr.GetSingleValuesArray(pbag.SystemExplorerDlg.mDbCommand, keyFieldsfilter);

                // The panel id comes from the explorer dialog's current panel choice, so the
                // listed rows belong to that panel.
                string query = string.Format(GetDeviceString(), pbag.SystemExplorerDlg.GetSelectedCBPanelId());
                
                //columns : 0 -> ID_ ; 1 -> ID_INDEX; 2 -> NAME
                List<object[]> allUserPanels = DBMgr.GetArray(pbag.SystemExplorerDlg.mDbCommand, query);

                foreach (object[] usePanel in allUserPanels)
                {
                    UIDeviceData ui_device = new UIDeviceData((int)usePanel[0], (int)usePanel[1], usePanel[2].ToString());
                    int pos = itemslistBox.Items.Add(ui_device);
                    // Preselection happens only when stored values were read and the current
                    // value's text is not empty.
                    if (sl != null && !value.ToString().Equals(string.Empty))
                    {
                        for (int i = 0; i < sl.Count; i++)
                        {
                            if (sl[0] != DBNull.Value && (int)sl[0] == (int)usePanel[1])
                                itemslistBox.SetItemCheckState(pos, CheckState.Checked);
                        }
                    }
                }
                // Blocks until the user closes the dropdown. The checked states read afterwards
                // are the user's final choice.
                edSvc.DropDownControl(itemslistBox);

                DeviceDataCollection c2 = new DeviceDataCollection();

                int i2;
                for (i2 = 0; i2 < itemslistBox.Items.Count; i2++)
                {
                    if (itemslistBox.GetItemCheckState(i2) == CheckState.Checked)
                    {
                        UIDeviceData ui_device = (UIDeviceData)itemslistBox.Items[i2];
                        c2.Add(ui_device);
                    }
                }

                // If the selection was never changed, the original value is returned and no UPDATE
                // runs.
                if (!changed)
                {
                    return value;
                }
                
                // The flag is reset here because the same editor instance may serve the next edit.
                value = c2;
                changed = false;

                // One UPDATE is run per key, so every row selected in the grid gets the same
                // value.
                foreach (int keyValue in ((TTableData)pbag.AdditionlData).keyValuesList)
                {
                    string device;
                    // Only the first checked item's Index is stored. For example, with items of
                    // index 2 and 5 checked, the column is set to 2. With nothing checked,
                    // nullIndex is written.
                    if (c2.Count <= 0)
                        device = nullIndex;
                    else
                    {
                        int index = c2[0].Index;
                        device = index.ToString();
                    }

                    string sqlModify = string.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4}", ttd.tableName, builtProp.pSpec.Id, device, ttd.keyFieldName, keyValue);
                    DBMgr.ModifyData(pbag.SystemExplorerDlg.mDbCommand, sqlModify);
                }
                
            }
            return value;
        }

        private void l_SelectedValueChanged(object sender, EventArgs e)
        {
            changed = true;
        }

        /// <summary>
        /// Enforces the limit kept in Tag. With a limit of 1, checking an item first unchecks all
        /// others, so the list acts like radio buttons and the count test below then passes for the
        /// new check.
        /// </summary>
        private void l_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CheckedListBox itemslistBox = sender as CheckedListBox;
            int i;
            if (Convert.ToInt32(itemslistBox.Tag) == 1 && e.NewValue == CheckState.Checked)
            {
                for (i = 0; i < itemslistBox.Items.Count; i++)
                {
                    if (e.Index != i)
                    {
                        itemslistBox.SetItemChecked(i, false);
                    }
                }
            }
            // CheckedItems still reflects the state before this change. For example, with a limit
            // of 3 and three items already checked, checking a fourth shows the message and the
            // change is forced back to Unchecked.
            if (itemslistBox.CheckedItems.Count >= Convert.ToInt32(itemslistBox.Tag))
            {
                if (e.NewValue == CheckState.Checked)
                {
                    MessageBox.Show(string.Format(CultureResources.GetString("MAX_RECORDS_IS"), Convert.ToInt32(itemslistBox.Tag)));
                }

                e.NewValue = CheckState.Unchecked;
            }
        }
    }

    /// <summary>
    /// Same behaviour as its base editor; only the table it lists differs.
    /// </summary>
    internal class UIDropDownRASSelector : UIDropDownPanelUserSelector
    {
        protected override string GetDeviceString()
        {
            return "SELECT ID_RAS, ID_INDEX, RASA_NAME FROM RASES WHERE ID_PANEL = {0} ORDER BY ID_INDEX";
        }
    }

    internal class UIDropDownPCCallbackSelector : UIDropDownPanelUserSelector
    {
        /// <summary>
        /// Writes "0" instead of SQL NULL when no item is checked.
        /// </summary>
        public UIDropDownPCCallbackSelector() : base("0")
        {
            
        }
        protected override string GetDeviceString()
        {
            return "SELECT ID_PC_CONN, ID_INDEX, PCA_NAME FROM PC_CONNECTION WHERE ID_PANEL = {0} ORDER BY ID_INDEX";
        }
    }

    internal class UIDropDownOutputSelector : UIDropDownPanelUserSelector
    {
        protected override string GetDeviceString()
        {
            return "SELECT ID_OUTPUT, ID_INDEX, OUTA_NAME FROM OUTPUTS WHERE ID_PANEL = {0} ORDER BY ID_INDEX";
        }
    }

    /// <summary>
    /// Dropdown editor whose items come from the property spec's AllValues. It runs no database
    /// writes and hands the result back only through the returned value.
    /// </summary>
    internal class UIDropDownDeviceSelector : UITypeEditor
    {
        private bool changed = false;
        public override void PaintValue(PaintValueEventArgs e)
        {
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool IsDropDownResizable
        {
            get
            {
                return true;
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }
            
            return UITypeEditorEditStyle.None;  
        }

        //return value must impletments === DeviceDataCollection ===
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
                provider.GetService(typeof(IWindowsFormsEditorService));

            PropBag pbag = (PropBag)context.Instance;
            PropBag.PropertySpecDescriptor builtProp = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            DeviceDataCollection c;

            if (edSvc != null)
            {
                //add ctrl
                CheckedListBox itemslistBox = new CheckedListBox();
                // Only this event sets changed, apart from the two context menu items. Without it
                // the edited value is returned unchanged.
                itemslistBox.SelectedValueChanged += new EventHandler(itemslistBox_SelectedValueChanged);

                if (builtProp.pSpec.ExtEditorData.SelectCount > 0)
                    itemslistBox.Tag = builtProp.pSpec.ExtEditorData.SelectCount;
                else
                    itemslistBox.Tag = short.MaxValue;

                //add context menu
                itemslistBox.ContextMenuStrip = new ContextMenuStrip();

                    // The "all" item is offered only when SelectCount is exactly 0. A negative
                    // SelectCount also gives an unlimited Tag but adds no "all" item.
                    if (builtProp.pSpec.ExtEditorData.SelectCount == 0)
                    {
                        ToolStripMenuItem menuItem_all = new ToolStripMenuItem(CultureResources.GetString("ALL_HINT"));
                        menuItem_all.Click += new System.EventHandler(menuItem1_Click);
                        menuItem_all.Tag = itemslistBox;
                        itemslistBox.ContextMenuStrip.Items.Add(menuItem_all);
                    }

                        // The clear item is added whatever the limit.
                        ToolStripMenuItem menuItem_clear = new ToolStripMenuItem(CultureResources.GetString("NONE_SHORT_NAME"));

                        menuItem_clear.Click += new EventHandler(menuItem2_Click);                    
                        menuItem_clear.Tag = itemslistBox;
                    itemslistBox.ContextMenuStrip.Items.Add(menuItem_clear);

                itemslistBox.CheckOnClick = true;
                itemslistBox.ItemCheck += new ItemCheckEventHandler(l_ItemCheck);

                

                // Every AllValues element must be a UIDeviceData, or the foreach cast throws.
                foreach (UIDeviceData uidev in builtProp.pSpec.AllValues)
                {
                    int pos = itemslistBox.Items.Add(uidev);
                    // Items are matched by Index rather than by reference, because the current
                    // value may hold other instances with the same index.
                    if ((c = value as DeviceDataCollection) != null)
                    {
                        for (int i = 0; i < c.Count; i++)
                        {
                            UIDeviceData uidev1 = c[i];
                            if (uidev1.Index == uidev.Index)
                                itemslistBox.SetItemCheckState(pos, CheckState.Checked);
                        }
                    }
                }
                edSvc.DropDownControl(itemslistBox);
                
                
                DeviceDataCollection c2 = new DeviceDataCollection();
                
                {
                    for (int i = 0; i < itemslistBox.Items.Count; i++)
					{
						if (itemslistBox.GetItemCheckState(i) == CheckState.Checked)
						{
                            UIDeviceData uidev = (UIDeviceData)itemslistBox.Items[i];
                            c2.Add(uidev);
						}
					}
                    // Without a change the caller keeps the original collection object.
                    if (changed)
                    {
                        value = c2;
                    }
                    changed = false;
                }

            }
            return value;
        }

        void itemslistBox_SelectedValueChanged(object sender, EventArgs e)
        {
            changed = true;
        }

        /// <summary>
        /// Unchecks every item and sets changed itself, so that EditValue returns the emptied
        /// collection after the dropdown closes.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)//for none menu
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            CheckedListBox l = menuItem.Tag as CheckedListBox;
            changed = true;
            for (int i = 0; i < l.Items.Count; i++)
            {
                if (l.GetItemCheckState(i) == CheckState.Checked)
                {
                    l.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
        }

        /// <summary>
        /// Checks every unchecked item; each check still passes through l_ItemCheck. This item
        /// exists only when no limit is set, so all items can end up checked.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)//for all menu
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            CheckedListBox l = menuItem.Tag as CheckedListBox;
            changed = true; 
            for (int i = 0; i < l.Items.Count; i++)
            {
                if (l.GetItemCheckState(i) == CheckState.Unchecked)
                {
                    l.SetItemCheckState(i, CheckState.Checked);
                }
            }
        }

        private void l_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CheckedListBox itemslistBox = sender as CheckedListBox;
            int i;
            if (Convert.ToInt32(itemslistBox.Tag) == 1 && e.NewValue == CheckState.Checked)
            {
                for (i = 0; i < itemslistBox.Items.Count; i++)
                {
                    if (e.Index != i)
                    {
                        itemslistBox.SetItemChecked(i, false);
                    }
                }
            }
            if (itemslistBox.CheckedItems.Count >= Convert.ToInt32(itemslistBox.Tag))
            {
                if (e.NewValue == CheckState.Checked)
                {
                    MessageBox.Show(string.Format(CultureResources.GetString("MAX_RECORDS_IS"), Convert.ToInt32(itemslistBox.Tag)));
                }

                e.NewValue = CheckState.Unchecked;
            }
        }
    }

    /// <summary>
    /// Editor that opens a modal selection dialog instead of a dropdown. For two property ids it
    /// also copies area links into AreasRASA_ARVIEW.
    /// </summary>
    internal class UIDeviceSelector : UITypeEditor
    {
        public override void PaintValue(PaintValueEventArgs e)
        {
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Modal makes the grid show an ellipsis button that calls EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.Modal; 
            }

            return UITypeEditorEditStyle.None;
        }

        //value must impletments = DeviceDataCollection or FunctionData
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, provider or instance there is no PropBag to work with, so the
            // base editor handles the value.
            if (context == null || provider == null || context.Instance == null)
            {
                return base.EditValue(provider, value);
            }
            PropBag pbag = (PropBag)context.Instance;
            PropBag.PropertySpecDescriptor builtProp = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;


            UISelectRelatedItems uisel = new UISelectRelatedItems(builtProp.pSpec.Caption, (TTableData)pbag.AdditionlData, builtProp.pSpec.ExtEditorData, pbag.SystemExplorerDlg.mDbCommand);
            uisel.StartPosition = FormStartPosition.CenterParent;

            // On any result other than OK, the original value is returned and nothing is written.
            if (uisel.ShowDialog() == DialogResult.OK)
            {
                // The chosen items as the property holds them when read (id, index and name), so
                // that the grid's write of the property's write SQL stores the same links.
                DeviceDataCollection chosen = new DeviceDataCollection();
                // The dialog's row order puts the index at values[0], the id at values[1] and the
                // name at values[2]. This is why the constructor arguments are taken out of order.
                foreach (UISelectItems.TListItemData item in uisel.GetSelectedItems)
                    chosen.Add(new UIDeviceData(Convert.ToInt32(item.values[1]), Convert.ToInt32(item.values[0]), item.values[2].ToString()));
                value = chosen;

                // Property ids are compared without regard to case.
                if (builtProp.GetPropId.Equals("AreaCtrl", StringComparison.InvariantCultureIgnoreCase))//controlled areas
                {
                    UISelectItems.TListItemData[] list = uisel.GetSelectedItems;
                    StoreRasesViewAreas((TTableData)pbag.AdditionlData, list, pbag.SystemExplorerDlg.mDbCommand);
                }
                else if (builtProp.GetPropId.Equals("AreaView", StringComparison.InvariantCultureIgnoreCase))//viewed areas
                {
                    StoreRasesViewAreas((TTableData)pbag.AdditionlData, pbag.SystemExplorerDlg.mDbCommand);
                }
                
            }


            return value;
        }

        /// <summary>
        /// Inserts one row for each pair of key value and selected item, using values[1] of the
        /// item. For example, keys 7 and 8 with two chosen areas give four inserts. A failing
        /// insert is skipped and the loops continue with the next pair.
        /// </summary>
        private void StoreRasesViewAreas(TTableData contextData, UISelectItems.TListItemData[] selectedList, DbCommand dbComm)
        {
            foreach (int ras in contextData.keyValuesList)
            {
                foreach (UISelectItems.TListItemData area in selectedList)
                {
                    try
                    {
                        string sql = string.Format("INSERT INTO AreasRASA_ARVIEW VALUES ({0},{1})", area.values[1], ras);
                        DBMgr.ModifyData(dbComm, sql);
                    }

                    catch (Exception)
                    {

                    }

                }
            }
        }

        /// <summary>
        /// For each key value, reads its ID_AREA rows from AreasRASA_ARCTRL and inserts each one
        /// with that key into AreasRASA_ARVIEW. Each read value must be a non-null int for the
        /// foreach cast, and failing inserts are skipped as in the other overload.
        /// </summary>
        private void StoreRasesViewAreas(TTableData contextData, DbCommand dbComm)
        {
            foreach (int ras in contextData.keyValuesList)
            {
                string sql = string.Format("SELECT ID_AREA FROM AreasRASA_ARCTRL WHERE ID_RAS = {0}",ras);

                ArrayList arrayAreas = DBMgr.GetSingleValuesArray(dbComm, sql);

                foreach (int area in arrayAreas)
                {                    
                    try
                    {
                        string insertSQL = string.Format("INSERT INTO AreasRASA_ARVIEW VALUES ({0},{1})", area, ras);
                        DBMgr.ModifyData(dbComm, insertSQL);
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }

    }
}
