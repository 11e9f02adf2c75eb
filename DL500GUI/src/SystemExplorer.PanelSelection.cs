/*
 * Supports the explorer's panel selection and the record helpers behind the programming trees.
 * GetPanelList loads the system's PANELS rows into mPanelList and hands them to UpdatePanelFilter,
 * which fills the "panelComboBox" on mainToolStrip; the GetSelectedCBPanel* getters read that
 * combo back. When the selection changes, panelComboBox_SelectedIndexChanged swaps the parser and
 * type maker if the panel's model or database version differs, then refreshes the trees. The
 * record helpers query the table of the selected tree node, using its menu template's filter and
 * sort fields, to find used indexes and valid source devices. SelectSyncPannels turns per-panel
 * choices into the master and direction maps for a parallel sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlClient;
using DL500.DB;
using System.Collections;
using DL500.Config;
using System.Globalization;
using System.Diagnostics;
using DL500.Api;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500.CommandControl;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using DL500GUI.Api;
using System.IO;
using DL500GUI.Reflection;

namespace DL500GUI
{
    internal partial class SystemExplorer : Form,IDBEditor
    {
        #region Private Fuctions
        /// <summary>
        /// Creates one record for each key of indexesToCreate under the first selected node of the
        /// active tree, then reloads that node's children so the new records appear.
        /// </summary>
        private void AddNewRecOnLocation(Dictionary<int, string> indexesToCreate, int? sourceInedx)
        {
            // Assumes at least one node is selected and that its Tag holds a TMenuNodeData.
            TMenuNodeData nodeData = (TMenuNodeData)((TreeNode)GetActiveTree().SelectedNodes[0]).Tag;
            PropertyBuilder pBuilder = mPropGrids.GetPropertyBuilder(nodeData.menuTemplate.devType);
            // Reuses the property builder cached by the property grids for this device type; if
            // none is cached, a new one is built from the current parser, type maker and command
            // and given the type's properties.
            if (pBuilder == null)
            {
                pBuilder = new PropertyBuilder(this.mCurrentDeviceParser, this.mCurrentTypeMaker, this.mDbCommand, null);
                pBuilder.PropertyCreator(nodeData.menuTemplate.devType);
            }
            // Each key is the record index to create and each value is the string handed to
            // CreateNewRec with it.
            foreach(var obj in indexesToCreate)
            {
                DataStoreMgr.CreateNewRec(nodeData, obj.Key, pBuilder, this, obj.Value);
            }

            // The records are written before the wait cursor appears, so only the tree reload runs
            // under it; BeginUpdate and EndUpdate keep the tree from repainting while its children
            // are rebuilt.
            Cursor.Current = Cursors.WaitCursor;
            GetActiveTree().BeginUpdate();
            DeviceTreeBuilder.RefreshTreeNodeChilds((TreeNode)GetActiveTree().SelectedNodes[0], mDbCommand, mCurrentTypeMaker);
            GetActiveTree().EndUpdate();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Counts the rows whose filter field equals the node's filter parameter, selecting the
        /// sort field from the template's table. Returns the row count, so 0 means no records, or
        /// -1 after showing the error when the query fails.
        /// </summary>
        private int GetDeviceCount(TMenuNodeData nodeData)
        {
            try
            {
                StringBuilder condition = new StringBuilder();
                condition.Append(nodeData.menuTemplate.filterField);
                condition.Append(" = ");
                condition.Append(nodeData.filterParam.ToString());
                string command = SqlCommandBuilder.BuildSelectSQLCommand(nodeData.menuTemplate.tableName,
                    nodeData.menuTemplate.sortField, condition.ToString(), nodeData.menuTemplate.sortField);
                List<Object[]> lst = DBMgr.GetArray(mDbCommand, command);
                return lst.Count;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                MessageBox.Show(this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }

        /// <summary>
        /// Returns a bit mask of which indexes from iFrom to iTo, plus an optional second block,
        /// already have records under the selected node; bit n stands for the n-th index checked,
        /// counting from 0.
        /// </summary>
        private BitVector32 AddNewLocationChanged(int iFrom, int iTo, int? secondGroupStart)
        {
            BitVector32 bitVector = new BitVector32(0);
            // Ranges wider than the check allows return an empty mask without querying, so no
            // index reads as in use.
            if (iTo - iFrom > 32) return bitVector;

            TMenuNodeData nodeData = (TMenuNodeData)((TreeNode)GetActiveTree().SelectedNodes[0]).Tag;
            try
            {
                List<Object[]> lstInUse;
                StringBuilder condition = new StringBuilder();
                // The IN condition narrows the query to the sort-field values of both ranges, and
                // it is ANDed with the node's filter so only records of this parent are read.
                string inCond = SqlCommandBuilder.BuildINConditions(nodeData.menuTemplate.sortField, iFrom, iTo, secondGroupStart);

                condition.Append(nodeData.menuTemplate.filterField);
                condition.Append(" = ");
                condition.Append(nodeData.filterParam.ToString());
                condition.Append(" AND ");
                condition.Append(inCond);
                String command = SqlCommandBuilder.BuildSelectSQLCommand(nodeData.menuTemplate.tableName,
                    nodeData.menuTemplate.sortField, condition.ToString(), nodeData.menuTemplate.sortField);

                lstInUse = DBMgr.GetArray(mDbCommand, command);

                // bitCounter tracks the bit for the current index: bit 0 is iFrom. Example: iFrom
                // 5, iTo 8, rows 6 and 8 set bits 1 and 3, giving mask 10.
                int bitCounter = 1;
                int devIndex;
                for (int i = iFrom; i <= iTo; i++)
                {
                    // The scan stops at the first row above i, which relies on the rows coming
                    // back ordered by the sort field.
                    foreach (object[] obj in lstInUse)
                    {
                        devIndex = Convert.ToInt32(obj[0], CultureInfo.InvariantCulture);
                        if (i == devIndex)
                        {
                            // BitVector32's int indexer takes a mask, so 1 << (bitCounter - 1)
                            // selects the single bit for this index.
                            bitVector[1 << (bitCounter - 1)] = true;
                            break;
                        }
                        else if (devIndex > i)
                            break;
                    }
                    bitCounter++;
                }

                // The second block continues numbering where the first stopped. With iFrom 1 and
                // iTo 16 the first loop uses bits 0 to 15, so a second block starting at 100 puts
                // index 100 on bit 16 and 101 on bit 17.
                if (secondGroupStart != null)
                {
                    // The bounds are inclusive, so the second block checks 17 indexes, from
                    // secondGroupStart to secondGroupStart + 16.
                    for (int i = (int)secondGroupStart; i <= secondGroupStart + 16; i++)
                    {
                        foreach (object[] obj in lstInUse)
                        {
                            devIndex = Convert.ToInt32(obj[0], CultureInfo.InvariantCulture);
                            if (i == devIndex)
                            {
                                bitVector[1 << (bitCounter - 1)] = true;
                                break;
                            }
                            else if (devIndex > i)
                                break;
                        }
                        bitCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                MessageBox.Show(this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // After a failed query the error has been shown and the mask holds only bits set
            // before the failure.
            return bitVector;
        }

        /// <summary>
        /// Builds the choice list for a device field as an object array. A deviceId of 0 asks which
        /// source devices are usable; any other id asks for the records of that source device.
        /// Returns null when the active tree has no selected node.
        /// </summary>
        private object[] DeviceDataNeeds(int deviceId, Type type)
        {
            TreeViewMS activeTree = GetActiveTree();
            List<ItemData> lstData = null;
            if (activeTree.SelectedNode == null) return null;
            TMenuNodeData nodeData = activeTree.SelectedNode.Tag as TMenuNodeData;

            if (deviceId == 0)
            {
                lstData = GetEventSourceList(type, nodeData);
            }
            else
            {
                lstData = GetDeviceList(type, deviceId, nodeData);
            }
            object[] ret = new object[lstData.Count];
            for (int i = 0; i < lstData.Count; i++)
                ret[i] = lstData[i];
            return ret;
        }

        /// <summary>
        /// Lists the record indexes of the source device named by deviceId that share the current
        /// node's filter value, as items whose caption is the index text.
        /// </summary>
        private List<ItemData> GetDeviceList(Type type, int deviceId, TMenuNodeData currentNodeData)
        {
            List<ItemData> data = new List<ItemData>();
            ItemData item = new ItemData();
            List<object[]> lstInUse = new List<object[]>();
            TreeViewMS activeTree = GetActiveTree();
            // deviceId is mapped to its EventSrcDevice name, which is then used to find the tree
            // node describing that device's table.
            string sourceDev = Enum.GetName(typeof(EventSrcDevice), deviceId);
            TNodeData srcTreeNode;
            // The user device is looked up in the user tree page; every other device is looked up
            // in the active tree's page.
            if (sourceDev.Equals(GlobalData.userDevice, StringComparison.InvariantCultureIgnoreCase))
            {
                srcTreeNode = mTreeBulder.GetTreeNodeByType(TabPageType.userTree.ToString(), sourceDev);
            }
            else
            {
                srcTreeNode = mTreeBulder.GetTreeNodeByType(activeTree.Id, sourceDev);
            }
            // The source table is filtered on its own filter field but with the current node's
            // filter value, so only records under the same parent are offered.
            string filterCond = currentNodeData.filterParam.ToString();
            if (srcTreeNode != null)
            {
                StringBuilder condition = new StringBuilder();
                condition.Append(srcTreeNode.filterField);
                condition.Append(" = ");
                condition.Append(filterCond);
                String command = SqlCommandBuilder.BuildSelectSQLCommand(srcTreeNode.tableName,
                    srcTreeNode.sortField, condition.ToString(), srcTreeNode.sortField);

                lstInUse = DBMgr.GetArray(mDbCommand, command);

                // With no matching records nothing is added, not even the leading 0 item, and the
                // list comes back empty.
                if (lstInUse.Count > 0)
                {
                    int filterStart = 1;
                    int limiter = 0;
                    // For the filter device, no 0 item is added and the list is cut at the current
                    // node's own index (sortFieldValue).
                    if (sourceDev.Equals(GlobalData.filterDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        filterStart = 0;
                        limiter = currentNodeData.sortFieldValue;
                    }
                    //Adding 0 since this is allowed for Remote source
                    int x = 0;
                    // Every source other than the filter device gets a 0 item first, ahead of the
                    // record indexes.
                    if (filterStart == 1)
                    {
                        ItemData itemDataStart = new ItemData();
                        itemDataStart.caption = "0";
                        itemDataStart.index = 0;
                        data.Add(itemDataStart);
                    }
                    // A limiter of 0 keeps every record. This is also the case for the filter
                    // device when the current node's sortFieldValue is 0.
                    if (limiter == 0)
                    {
                        foreach (object[] obj in lstInUse)
                        {
                            item = new ItemData();
                            item.caption = obj[0].ToString();
                            item.index = (int)obj[0];
                            data.Add(item);
                            x++;
                        }
                    }
                    else
                    {
                        // Only indexes below the limiter are kept, and the loop stops at the first
                        // one not below it. With limiter 4 and rows 1, 2, 5, 7 the items are 1 and
                        // 2.
                        foreach (object[] obj in lstInUse)
                        {
                            if ((int)obj[0] >= limiter)
                                break;
                            item = new ItemData();
                            item.caption = obj[0].ToString();
                            item.index = (int)obj[0];
                            data.Add(item);
                            x++;
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Lists the values of the enum type that may be offered as event sources. Values with no
        /// EventSrcDevice name of the same number are always listed; device values are listed only
        /// when that device has records under the current node's filter value.
        /// </summary>
        private List<ItemData> GetEventSourceList(Type type, TMenuNodeData currentNodeData)
        {
            List<ItemData> data = new List<ItemData>();
            ArrayList lstInUse = new ArrayList();
            TreeViewMS activeTree = GetActiveTree();
            TNodeData sourceNode;
            string filterCond;

            // The loop reads each value as an int, so the enum type passed in must have int as its
            // underlying type.
            foreach (int i in Enum.GetValues(type))
            {
                string devName = Enum.GetName(typeof(DL500GUI.Reflection.EventSrcDevice), i);
                // A value with no device name of the same number is not tied to a table, so it is
                // added straight away using its name in the given enum.
                if (devName == null)
                {
                    ItemData item1 = new ItemData();
                    item1.caption = Enum.GetName(type, i);
                    item1.index = i;
                    data.Add(item1);
                }
                else
                {
                    // Picks the tree page to search, the same way GetDeviceList does; both
                    // branches use the current node's filter value.
                    if (devName.Equals(DL500GUI.Reflection.GlobalData.userDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sourceNode = mTreeBulder.GetTreeNodeByType(TabPageType.userTree.ToString(), devName);
                        filterCond = currentNodeData.filterParam.ToString();
                    }
                    else
                    {
                        sourceNode = mTreeBulder.GetTreeNodeByType(activeTree.Id, devName);
                        filterCond = currentNodeData.filterParam.ToString();
                    }

                    if (sourceNode != null)
                    {
                        StringBuilder condition = new StringBuilder();
                        condition.Append(sourceNode.filterField);
                        condition.Append(" = ");
                        condition.Append(filterCond);
                        String command = SqlCommandBuilder.BuildSelectSQLCommand(sourceNode.tableName,
                            sourceNode.sortField, condition.ToString(), sourceNode.sortField);

                        // Only the first column of each row is read, so lstInUse holds the source
                        // device's sort-field values in query order.
                        lstInUse = DBMgr.GetSingleValuesArray(mDbCommand, command);
                        //Exception for filter dev where it can't reference devices with higher index.

                        if (devName.Equals("filterDev", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The filter device is offered only when at least one of its records
                            // has an index below the current node's index.
                            if (AnyItemGraterThen(currentNodeData.sortFieldValue, lstInUse))
                            {
                                ItemData item1 = new ItemData();
                                item1.index = (int)Enum.Parse(typeof(EventSrcDevice), devName);
                                item1.caption = Enum.GetName(type, item1.index);
                                data.Add(item1);
                            }
                        }
                        else if (lstInUse.Count > 0)
                        {
                            ItemData item1 = new ItemData();
                            item1.index = (int)Enum.Parse(typeof(EventSrcDevice), devName);
                            item1.caption = Enum.GetName(type, item1.index);
                            data.Add(item1);
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns true when the list is non-empty and its first value is below currentItemIndex.
        /// Because the list comes back ordered by sort field, the first value is the smallest.
        /// Example: current 3 with [2, 5] gives true, with [4, 5] gives false.
        /// </summary>
        private bool AnyItemGraterThen(int currentItemIndex, ArrayList itemList)
        {
            if (itemList.Count > 0 && Convert.ToInt32(itemList[0]) < currentItemIndex)
            {
                return true;
            }
            else
                return false;
        }


        #region filter
        private void toolStripFilter_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the tree page for the selected panel first, then lets the Filter prune its
        /// nodes for the text, so each filter runs on a freshly loaded tree.
        /// </summary>
        private void FilterMenuTree(String text, TreeViewMS tree)
        {
            Filter filter = new Filter(text, mCurrentDeviceParser);
            // Uses the selected combo panel's index and DBVersion, so a panel must be selected
            // before filtering.
            mLeftPanelList.RefreshActiveView(mActiveSystemId, GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, tree.Id);
            filter.ModifyTree(tree.Nodes);
            // Clears the property grids because the nodes they showed may have been pruned or
            // rebuilt, then expands the top-level nodes so the matches can be seen.
            mPropGrids.RemoveAll();
            foreach (TreeNode node in tree.Nodes)
            {
                node.Expand();
            }
        }
        #endregion

        /// <summary>
        /// Sets the programming tree as the active page when the form closes.
        /// </summary>
        private void SystemExplorer_FormClosing(object sender, FormClosingEventArgs e)
        {
            mLeftPanelList.SetActivePageID(TabPageType.programmingTree.ToString());
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
        }

        private void SystemExplorer_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Passes key presses to the left panel's tool strip actions with no sender; a key it
        /// handles is marked handled so it goes no further.
        /// </summary>
        private void SystemExplorer_KeyDown(object sender, KeyEventArgs e)
        {
            if (mLeftPanelList.ExecuteToolStripButtonAction(null, e))
                e.Handled = true;
        }

        /// <summary>
        /// Stores the splitter distance only while the second panel is shown, so collapsing it does
        /// not overwrite the remembered width.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!splitContainer1.Panel2Collapsed)
                mSplitDistance = splitContainer1.SplitterDistance;
        }

        /// <summary>
        /// Gets current operator name.
        /// </summary>
        /// <value>The current operator name.</value>
        public string CurrentOperatorName
        {
            get { return mCurrentOperatorName; }
        }

        private void treeTabControl_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The form is shown if this form is shown explicite using Form.Show.
        /// </summary>
        private void SystemExplorer_Shown(object sender, EventArgs e)
        {
            // Starts with empty property grids and disabled left-panel items, and puts focus on
            // the tree tabs.
            mPropGrids.RemoveAll();
            mLeftPanelList.DisableItems();
            treeTabControl.Focus();
        }

        /// <summary>
        /// A system counts as active while activeSystemControl is set; GetFWVersion and the sync
        /// code use that control without checking it.
        /// </summary>
        public bool IsSystemActive()
        {
            return (activeSystemControl != null);
        }

        /// <summary>
        /// Reads the firmware version of the combo-selected panel from the active system, so a
        /// system must be active.
        /// </summary>
        private String GetFWVersion()
        {
            return activeSystemControl.GetPanelVersion(GetSelectedCBPanelIndex());
        }

        /// <summary>
        /// Returns the selected panel's database id (ID_PANEL), or -1 if the combo is missing, has
        /// no selection, or its item is not a DeviceItemData.
        /// </summary>
        public int GetSelectedCBPanelId()
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                if (cbox.SelectedItem != null && cbox.Items.Count > 0)
                {
                    DeviceItemData item = cbox.SelectedItem as DeviceItemData;
                    if (item != null)
                        return item.Id;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the selected panel's index (ID_INDEX) on the same terms as GetSelectedCBPanelId,
        /// with -1 when there is none.
        /// </summary>
        public int GetSelectedCBPanelIndex()
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                if (cbox.SelectedItem != null && cbox.Items.Count > 0)
                {
                    DeviceItemData item = cbox.SelectedItem as DeviceItemData;
                    if (item != null)
                        return item.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the selected panel's item, or null when the combo is missing or nothing is
        /// selected.
        /// </summary>
        public DeviceItemData GetSelectedCBPanelData()
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                if (cbox.SelectedItem != null && cbox.Items.Count > 0)
                {
                    return cbox.SelectedItem as DeviceItemData;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the combo's SelectedIndex, which is -1 when nothing is selected, or -1 when the
        /// combo is absent.
        /// </summary>
        private int GetPanelFilterSelectedIndex()
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                return cbox.SelectedIndex;
            }
            return -1;
        }

        /// <summary>
        /// Setting SelectedIndex raises the combo's SelectedIndexChanged event. An index outside
        /// the item list throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetPanelFilterSelectedIndex(int index)
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                cbox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Replaces the combo's items with panelData and, if nothing ends up selected, chooses a
        /// panel: the first one, or the one whose Index equals mNewAddedPanelIndex.
        /// </summary>
        private void UpdatePanelFilter(ArrayList panelData)
        {
            if (mainToolStrip.Items.ContainsKey("panelComboBox"))
            {
                ToolStripComboBox cbox = (ToolStripComboBox)mainToolStrip.Items["panelComboBox"];
                cbox.BeginUpdate();
                // Clearing the items also clears the selection, so after AddRange SelectedItem is
                // null and the selection below is always remade.
                cbox.Items.Clear();
                cbox.Items.AddRange(panelData.ToArray());
                if (cbox.SelectedItem == null && cbox.Items.Count > 0)
                {
                    DeviceItemData item = null;
                    // -1 means no newly added panel is pending, so the first panel is chosen.
                    if (this.mNewAddedPanelIndex == -1)
                        cbox.SelectedIndex = 0;
                    else
                    {
                        foreach (DeviceItemData it in cbox.Items)
                        {
                            if (it.Index == this.mNewAddedPanelIndex)
                            {
                                item = it;
                                break;
                            }
                        }
                        // If no panel has the pending index, item stays null and the combo is left
                        // with no selection.
                        cbox.SelectedItem = item;
                    }
                }
                cbox.EndUpdate();
            }
        }

        /// <summary>
        /// Builds the help file path from the parent of the folder holding this assembly, by
        /// joining GlobalData.helpFilePath straight onto it.
        /// </summary>
        private string GetHelpFilePath()
        {
            string asmName = typeof(SystemExplorer).Assembly.Location;
            // The first GetParent gives the folder holding the assembly file; the second goes up
            // one more level.
            DirectoryInfo dinfo = Directory.GetParent(Directory.GetParent(
                asmName).FullName);
            // No separator is added, so helpFilePath must begin with one for the result to be a
            // valid path.
            return string.Format("{0}{1}", dinfo.FullName, GlobalData.helpFilePath);
        }

        /// <summary>
        /// Reloads mPanelList from the PANELS rows of system sysId and pushes the list into the
        /// panel combo. Columns are read by position in the SELECT order: id, index, name, model,
        /// firmware, serial number, language.
        /// </summary>
        private void GetPanelList(int sysId)
        {
            if (mPanelList == null) mPanelList = new ArrayList();
            mPanelList.Clear();
            String command = @"SELECT ID_PANEL, ID_INDEX, ID_NAME, ID_MODEL, ID_FIRMWARE, ID_SERIALNO, SYO_LANG FROM PANELS WHERE ID_SYS = {0}";
            command = String.Format(command, sysId);
            List<Object[]> lst = DBMgr.GetArray(mDbCommand, command);
            foreach (Object[] obj in lst)
            {
                PanelModel model = PanelModel.Undefined;
                // The model stays Undefined unless the column holds a value that PanelModel
                // defines.
                if (obj[3] != DBNull.Value && Enum.IsDefined(typeof(PanelModel), obj[3])) model = (PanelModel)Enum.Parse(typeof(PanelModel), obj[3].ToString());
                DeviceItemData item = new DeviceItemData();
                if (obj[2] != DBNull.Value) item.Caption = (String)obj[2];
                if (obj[1] != DBNull.Value) item.Index = (int)obj[1];
                if (obj[0] != DBNull.Value) item.Id = (int)obj[0];
                if (obj[3] != DBNull.Value) item.Model = model;
                // The database version and protocol come from parsing the firmware string, so a
                // panel with no firmware keeps their defaults.
                if (obj[4] != DBNull.Value)
                {
                    item.FwVersion = (string)obj[4];
                    PanelVersion panelVersion = new PanelVersion(item.FwVersion);
                    item.DBVersion = panelVersion.Database.Value;
                    item.Protocol = panelVersion.Protocol;
                }
                if (obj[5] != DBNull.Value) item.SerialNo = (String)obj[5];
                if (obj[6] != DBNull.Value) item.Language = (int)obj[6];
                mPanelList.Add(item);
            }
            // Refreshes the combo with the new list; an existing selection is dropped and then
            // remade as UpdatePanelFilter describes.
            UpdatePanelFilter(mPanelList);
        }

        /// <summary>
        /// Sets the language of the mPanelList entry whose database id matches the combo selection;
        /// nothing changes when nothing is selected.
        /// </summary>
        private void UpdateCurrentPanelLang(int lang)
        {
            int currentPanelId = GetSelectedCBPanelId();

            for (int i = 0; i < this.mPanelList.Count; i++)
            {
                DeviceItemData panelItem = mPanelList[i] as DeviceItemData;
                // Only the first match is updated, then the method returns.
                if (panelItem.Id == currentPanelId)
                {
                    panelItem.Language = lang;
                    mPanelList[i] = panelItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Reacts to a new panel choice. It updates the list views, switches the type definitions
        /// when the panel model or database version changes, and reloads the programming tree.
        /// </summary>
        private void panelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            String activeTabPage = string.Empty;
            DeviceMenuControlType viewType;
            Control control;
            // mAfterInit is false on the first call, which skips the view updates and leaves
            // activeTabPage empty so the root is not expanded; it is set true further down.
            if (mAfterInit)
            {
                control = mLeftPanelList.GetActiveViewControl(out activeTabPage, out viewType);
                if (viewType == DeviceMenuControlType.ListView)
                {
                    mUserToolStrip.UpdatePanelFilter(GetSelectedCBPanelData());
                    if (control is IViewMgr)
                    {
                        ((IViewMgr)control).SelectedPanelChanged(GetSelectedCBPanelData());
                    }
                }
                mPropGrids.RemoveAll();
            }
            // Parser and type maker are rebuilt only when model or database version differ from
            // the cached pair, so switching between panels of the same kind keeps the existing
            // ones.
            DeviceItemData selectedItem = GetSelectedCBPanelData();
            if (mCurrentPanelModel != selectedItem.Model 
                || mCurrentPanelDbVer != selectedItem.DBVersion)
            {
                mCurrentPanelModel = selectedItem.Model;
                mCurrentPanelDbVer = selectedItem.DBVersion;
                mCurrentDeviceParser = DeviceDefsSelector.GetDeviceDefParser(selectedItem);
                mCurrentTypeMaker = DeviceDefsSelector.GetTypeMaker(selectedItem);
                if (mEventLogMgr != null) mEventLogMgr.SetTypes = this.mCurrentTypeMaker;

                eventDetailTypes.SirenType = this.mCurrentTypeMaker.GetDefType("SirenID");
                eventDetailTypes.FuseType = this.mCurrentTypeMaker.GetDefType("FuseID");
                eventDetailTypes.TamperType = this.mCurrentTypeMaker.GetDefType("TamperID");
                mTreeBulder.TypeBuilder = this.mCurrentTypeMaker;
                if (mEventLogMgr != null) mEventLogMgr.SetFilterEnums(this.mCurrentTypeMaker);
            }

            // The programming tree page is always reloaded for the new panel, whichever page is
            // active.
            mLeftPanelList.RefreshActiveView(mActiveSystemId,
                GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion,
                TabPageType.programmingTree.ToString());
            mAfterInit = true;
            // The root is expanded and selected only when the programming tree was the active page
            // before the reload.
            if (activeTabPage.Equals(TabPageType.programmingTree.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                TreeViewMS activeTree = GetActiveTree();
                activeTree.Nodes[0].Expand();
                activeTree.SelectedNode = activeTree.Nodes[0];
            }
        }

        /// <summary>
        /// Lets the user pick a sync mode for each panel; in auto mode every panel is treated as
        /// panel-master. PanelMaster and Upload map to Panel (panel to database), while DLMaster and
        /// Download map to Database (database to panel). The second flag is true only for the one-way Download and Upload
        /// modes.
        /// </summary>
        private void SelectSyncPannels(bool autoMode)
        {
            // Columns are keyed by PanelSyncType names with localized captions; GetResult later
            // returns one of these keys, which is parsed back into the enum.
            SelectSyncPanelDlg selPanel = new SelectSyncPanelDlg(autoMode);

            Dictionary<string, string> syncColumns = new Dictionary<string, string>();
            syncColumns.Add(PanelSyncType.None.ToString(), CultureResources.GetString("SYNC_NONE"));
            syncColumns.Add(PanelSyncType.PanelMaster.ToString(), CultureResources.GetString("SYNC_PANELMASTER"));
            syncColumns.Add(PanelSyncType.DLMaster.ToString(), CultureResources.GetString("SYNC_DLMASTER"));
            syncColumns.Add(PanelSyncType.Download.ToString(), CultureResources.GetString("s_cmiDownload"));
            syncColumns.Add(PanelSyncType.Upload.ToString(), CultureResources.GetString("s_cmiUpload"));
            
            selPanel.AddColumns(syncColumns);
            selPanel.AddPanels(mPanelList);
            selPanel.StartPosition = FormStartPosition.CenterParent;
            if (selPanel.ShowDialog() == DialogResult.OK)
            {
                // Every panel is validated before any sync, and one failure cancels the whole
                // operation with nothing synchronized.
                foreach (DeviceItemData item in mPanelList)
                {
                    if (!ValidateAllData(item.Id, false))
                        return;
                }
                Dictionary<int, SynchronizeMaster> masterDict = new Dictionary<int, SynchronizeMaster>();
                Dictionary<int, bool> dirDict = new Dictionary<int, bool>();
                // Both maps are keyed by panel index; panels set to None get no entry and are left
                // out of the sync.
                foreach (DeviceItemData item in mPanelList)
                {
                    string strSyncType = "";
                    if (!autoMode)
                        selPanel.GetResult(item.Index, out strSyncType);
                    else
                        strSyncType = PanelSyncType.PanelMaster.ToString();
                    // Auto mode ignores the dialog's per-panel choices and sets every panel to
                    // PanelMaster.
                    PanelSyncType syncType = (PanelSyncType)Enum.Parse(typeof(PanelSyncType), strSyncType);
                    switch (syncType)
                    {
                        case PanelSyncType.PanelMaster:
                            masterDict.Add(item.Index, SynchronizeMaster.Panel);
                            dirDict.Add(item.Index, false);
                            break;
                        case PanelSyncType.DLMaster:
                            masterDict.Add(item.Index, SynchronizeMaster.Database);
                            dirDict.Add(item.Index, false);
                            break;
                        case PanelSyncType.Download:
                            masterDict.Add(item.Index, SynchronizeMaster.Database);
                            dirDict.Add(item.Index, true);
                            break;
                        case PanelSyncType.Upload:
                            masterDict.Add(item.Index, SynchronizeMaster.Panel);
                            dirDict.Add(item.Index, true);
                            break;
                        case PanelSyncType.None:
                            break;
                    }
                }
                // If every panel was set to None, no sync is started; otherwise wrong-language
                // reports during the sync come back through IncorrectPanelLangChange.
                if (masterDict.Count > 0)
                {
                    activeSystemControl.SynchronizeMultiPanelsParalel(masterDict, dirDict, 
                        new UpdatePanelLanguage(IncorrectPanelLangChange), 
                        selPanel.IgnoreLanguageParam);
                }
            }
        }

        /// <summary>
        /// Opens the sync selection with per-panel choices instead of auto mode.
        /// </summary>
        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            SelectSyncPannels(false);
        }

        /// <summary>
        /// Report in the panel the incorrect panel language
        /// </summary>
        /// <param name="panelIndex"></param>
        /// <param name="language"></param>
        private void IncorrectPanelLangChange(int panelIndex, int? language)
        {
            // The lock lets only one report run at a time, and the update runs on the UI thread
            // through a synchronous Invoke when called from another thread.
            lock (this)
            {
                MethodInvoker methDel = delegate
                {
                    // Writes the new SYO_LANG value for the panel, then updates the in-memory
                    // language of every list entry with that panel index.
                    ChangePanelData("SYO_LANG", language, panelIndex);
                    foreach (DeviceItemData panelItem in mPanelList)
                    {
                        if (panelItem.Index == panelIndex)
                            panelItem.Language = language.Value;
                    }
                };
                if (this.InvokeRequired)
                    this.Invoke(methDel);
                else
                    methDel();
            }
        }

        /// <summary>
        /// With one panel or none, the multi-panel sync button's visibility is left as it is;
        /// otherwise it is shown only while a system is active.
        /// </summary>
        private void SystemExplorer_Activated(object sender, EventArgs e)
        {
            if (mPanelList.Count <= 1)
                return;
            if (!IsSystemActive())
            {
                mainToolStrip.Items["multiSyncPanelBtn"].Visible = false;
                return;
            }
            mainToolStrip.Items["multiSyncPanelBtn"].Visible = true;
        }

        /// <summary>
        /// Adds the SIA event rows a panel needs when its firmware moves up to a newer database
        /// version. Both steps can apply: going from version 3 to 8 inserts indexes 81, 82, 83 and
        /// 84.
        /// </summary>
        private void FrimwareVerUpgrade(string fwVerfrom, string fwVerTo, int panelIndex)
        {
            // Returns without changes if either firmware string gives no database version (-1).
            int verfrom = Utils.GetDBVer(fwVerfrom);
            if (verfrom == -1)
                return;
            int verTo = Utils.GetDBVer(fwVerTo);
            if (verTo == -1)
                return;
            // Upgrades from database version 1 to 4 into 5 or above add SIA event indexes 81 and
            // 82, each with zero delay and voice message, for the panel's ID_PANEL row.
            if (verfrom >= 1 && verfrom <= 4 && verTo >= 5)
            {
                string command = string.Format("SELECT ID_PANEL FROM PANELS WHERE ID_SYS = {0} AND ID_INDEX = {1}", mActiveSystemId, panelIndex);
                ArrayList lst = DBMgr.GetSingleValuesArray(this.mDbCommand, command);
                if (lst.Count > 0)
                {
                    command = string.Format("INSERT INTO SIA_EVENTS (ID_PANEL, ID_INDEX, DELAY, VOICE_MSG) VALUES ({0},{1},{2},{3})",
                        lst[0], 81, 0, 0);
                    DBMgr.ModifyData(mDbCommand, command);
                    command = string.Format("INSERT INTO SIA_EVENTS (ID_PANEL, ID_INDEX, DELAY, VOICE_MSG) VALUES ({0},{1},{2},{3})",
                        lst[0], 82, 0, 0);
                    DBMgr.ModifyData(mDbCommand, command);
                }
            }
            // Upgrades from database version 1 to 7 into 8 or above add indexes 83 and 84 in the
            // same way; if the system has no panel at that index, nothing is inserted.
            if (verfrom >= 1 && verfrom <= 7 && verTo >= 8)
            {
                string command = string.Format("SELECT ID_PANEL FROM PANELS WHERE ID_SYS = {0} AND ID_INDEX = {1}", mActiveSystemId, panelIndex);
                ArrayList lst = DBMgr.GetSingleValuesArray(this.mDbCommand, command);
                if (lst.Count > 0)
                {
                    command = string.Format("INSERT INTO SIA_EVENTS (ID_PANEL, ID_INDEX, DELAY, VOICE_MSG) VALUES ({0},{1},{2},{3})",
                        lst[0], 83, 0, 0);
                    DBMgr.ModifyData(mDbCommand, command);
                    command = string.Format("INSERT INTO SIA_EVENTS (ID_PANEL, ID_INDEX, DELAY, VOICE_MSG) VALUES ({0},{1},{2},{3})",
                        lst[0], 84, 0, 0);
                    DBMgr.ModifyData(mDbCommand, command);
                }
            }
        }

        /// <summary>
        /// Loads the records of every status device that has a table name; entries without one are
        /// skipped.
        /// </summary>
        private void GetStatusDeviceData(List<StatusDeviceData> statusList, int panelId, bool extraZonesCount)
        {
            foreach (StatusDeviceData deviceData in statusList)
            {
                if (deviceData.TableName != null)
                {
                    GetAllDeviceRecords(deviceData, panelId, extraZonesCount);
                }
            }
        }

        /// <summary>
        /// Replaces the device list with 255 trigger records, indexes 1 to 255, each given the
        /// localized "TRIGGER" name and marked enabled and shown.
        /// </summary>
        private void CreateTriggersList(StatusDeviceData deviceData)
        {
            deviceData.DeviceList = new List<RecordData>();
            deviceData.Min = 1;
            deviceData.Max = 255;
            for (int i = deviceData.Min; i <= deviceData.Max; i++)
            {
                RecordData rec = new RecordData();
                rec.Index = i;
                rec.Name = CultureResources.GetString("TRIGGER");
                rec.Enable = true;
                rec.Show = true;
                deviceData.DeviceList.Add(rec);
            }
        }
        #endregion
    }
}
