/*
 * Handles the explorer form's context-menu commands and tab switching. Handlers take the active
 * tree from mLeftPanelList and act on its SelectedNodes. They write through DBMgr with the shared
 * mDbCommand and clear sync flags through SyncTableMgr. They then refresh the active view and the
 * property grids. Deleting runs in a fixed order: ReletedDevicesToDelete removes dependent zones,
 * outputs and fobs, and lets the user cancel, before DataStoreMgr.DeleteRec removes the selected
 * records. Other handlers save panel templates and user or device reports to files, and
 * BuildLocationList turns the GlobalData location tables into named ranges of global numbers.
 */
namespace DL500GUI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using System.Windows.Forms;
    using DL500.Api;
    using DL500.CommandControl;
    using DL500.Config;
    using DL500.DB;
    using DL500.Panel.Template;
    using DL500.Utilities;
    using DL500GUI.Reflection;

    internal partial class SystemExplorer : Form, IDBEditor
    {
        #region ContextMenu handlers
        /// <summary>
        /// Resets every selected filter node to the localized default name and empties its four
        /// condition slots. It then redraws the tree and reopens the filter branch. Cancel in the
        /// confirmation box leaves the database untouched.
        /// </summary>
        void popup_Clear(object s, EventArgs e) {
            if (MessageBox.Show(this, CultureResources.GetString("CLEAR_FILTERS"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel )
                return;
            string devType = null;
            DeviceMenuControlType controlType;
            Control activeControl = mLeftPanelList.GetActiveViewControl(out devType, out controlType);
            // The cast assumes the active view is a tree; any other control type throws
            // InvalidCastException here.
            TreeViewMS activeTree = (TreeViewMS)activeControl;            
            foreach (TreeNode node in activeTree.SelectedNodes)
            {
                // Each selected node must carry TMenuNodeData, because devKeyValue is read from it
                // for the WHERE clause.
                TMenuNodeData nodeData = node.Tag as TMenuNodeData;
                string filterName = CultureResources.GetString("FILTER_NAME");
                if (filterName != null)
                {
                    // Doubling single quotes keeps the localized name a valid SQL string literal,
                    // since it is spliced straight into the statement text.
                    filterName = filterName.Replace("'", "''");
                }
                // Source class and event id become NULL and object numbers, operators and invert
                // flags become 0 for slots 1 to 4. Only the row whose ID_FLT equals the node's key
                // is changed.
                string updateQuery = string.Format("UPDATE CONDITION_FILTERS SET FLTA_NAME = '{0}', FLT_EV_SRC_CLASS1 = NULL , FLT_EV_ID1 = NULL , FLT_EV_OBJ_NO1 = 0 , FLT_OP_1 = 0 , FLT_1_INVERT = 0 , FLT_EV_SRC_CLASS2 = NULL , FLT_EV_ID2 = NULL , FLT_EV_OBJ_NO2 = 0 , FLT_OP_2 = 0 , FLT_2_INVERT = 0 , FLT_EV_SRC_CLASS3 = NULL , FLT_EV_ID3 = NULL , FLT_EV_OBJ_NO3 = 0 , FLT_OP_3 = 0 , FLT_3_INVERT = 0 , FLT_EV_SRC_CLASS4 = NULL , FLT_EV_ID4 = NULL , FLT_EV_OBJ_NO4 = 0 , FLT_4_INVERT = 0 WHERE ID_FLT = {1}", filterName, nodeData.devKeyValue);
                DBMgr.ModifyData(mDbCommand, updateQuery);
                // Marks the changed filter as no longer synchronized with the panel, so the next
                // sync treats it as modified.
                SyncTableMgr.RemoveSynchFlag(nodeData, ATSDevices.FilterDev.ToString(), mDbCommand);                
            }
            // The rebuild drops the old TreeNode objects, so the loop below works on the new
            // root's children.
            mLeftPanelList.RefreshActiveView(mActiveSystemId, this.GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, null);
            activeTree.Nodes[0].Expand();
            // Only the first root child whose template devType is FilterDev (case-insensitive) is
            // expanded. The property grids are emptied because they still show the cleared
            // records.
            foreach (TreeNode node in activeTree.Nodes[0].Nodes) 
            {
                TMenuNodeData nodeData = node.Tag as TMenuNodeData;
                if (nodeData.menuTemplate.devType != null && nodeData.menuTemplate.devType.Equals("FilterDev", StringComparison.InvariantCultureIgnoreCase)) {
                    node.Expand();
                    mPropGrids.RemoveAll();
                    break;
                }
            }
        }


        /// <summary>
        /// Deletes the selected records after confirmation. Dependent devices go first, then the
        /// records themselves, then the tree nodes, and the view is refreshed if anything changed.
        /// Errors are traced and shown in a message box, and the finally block restores drawing and
        /// the cursor.
        /// </summary>
        void popup_Delete(object s, EventArgs e) {
            string devType = null;
            DeviceMenuControlType controlType;
            Control activeControl = mLeftPanelList.GetActiveViewControl(out devType, out controlType);
            TreeViewMS activeTree = (TreeViewMS)activeControl;
            try {
                bool refreshZonesSelection = false;
                bool databaseChanged = false;
                // The localized message is formatted with the number of selected nodes.
                string strMessage = string.Format(CultureInfo.InvariantCulture, CultureResources.GetString("s_recDelete"), activeTree.SelectedNodes.Count);
                if (MessageBox.Show(this, strMessage, CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel )
                    return;
                // Cancel in the dependent-device warning aborts the whole delete before any
                // selected record is touched. If dependents were deleted, the view is reloaded
                // further down.
                RelatedItemService reletedDevices = ReletedDevicesToDelete(activeTree.SelectedNodes);
                if (reletedDevices == RelatedItemService.canceled)
                {
                    return;
                }
                else if(reletedDevices == RelatedItemService.deleted)
                {
                    refreshZonesSelection = true;
                }
                Cursor.Current = Cursors.WaitCursor;
                activeTree.BeginUpdate();                
                // DeleteRec reports whether the database was actually changed, and that result
                // alone decides the first refresh below.
                databaseChanged = DataStoreMgr.DeleteRec(activeTree.SelectedNodes, null, mDbCommand);

                ArrayList deletedTreeNodes = new ArrayList();
                // Works on a snapshot of the selection, so the removal loop does not iterate the
                // live SelectedNodes collection while nodes leave the tree.
                deletedTreeNodes.AddRange(activeTree.SelectedNodes);
                // BlockRefreshing is raised only while nodes are removed one by one, so the tree
                // does not refresh for each removal.
                activeTree.BlockRefreshing = true;
                for (int i = deletedTreeNodes.Count - 1; i >= 0; i--)
                {
                    TreeNode node = (TreeNode)deletedTreeNodes[i];
                    TMenuNodeData menuNodeData = node.Tag as TMenuNodeData;
                    node.Remove();
                }
                activeTree.BlockRefreshing = false;

                // After removal the tree may still have a selected node; if so, the property grid
                // is rebuilt for it.
                if (activeTree.SelectedNode != null)
                {
                    UpdatePropGrid(activeTree);
                }

                CheckFiltersValidity(this.GetSelectedCBPanelId());
                // An empty tree leaves nothing to edit, so the selection and all property grids
                // are cleared.
                if (activeTree.Nodes.Count == 0)
                {
                    activeTree.SelectedNodes.Clear();
                    mPropGrids.RemoveAll();
                }
                if (databaseChanged)
                {
                    mLeftPanelList.RefreshActiveView(mActiveSystemId, this.GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, null);
                    if (activeTree.Nodes.Count > 0)
                    {
                        // After a reload the last root node is selected, giving the property grid
                        // a valid target.
                        activeTree.SelectedNode = activeTree.Nodes[activeTree.Nodes.Count - 1];
                    }
                }
                if (refreshZonesSelection)
                {
                    mLeftPanelList.RefreshActiveView(mActiveSystemId, this.GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, null);
                }
                CheckFiltersValidity(this.GetSelectedCBPanelId());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                MessageBox.Show(this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0);
            }
            finally
            {
                activeTree.EndUpdate();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Walks the selected nodes and, for each DGP node, deletes its related zones, outputs and
        /// fobs; for each RAS node it deletes its related outputs. The result keeps the first
        /// outcome other than notFound and returns at once on canceled. For example, deleted from
        /// the DGP zones followed by notFound from later calls still yields deleted.
        /// </summary>
        RelatedItemService ReletedDevicesToDelete(ArrayList selectedNodes)
        {
            RelatedItemService result = RelatedItemService.notFound;
            // Passed by ref to every DeleteReletedDevices call, so the warning dialog appears at
            // most once for the whole selection.
            bool firstTime = true;
            for (int i = 0; i < selectedNodes.Count; i++)
            {
                TMenuNodeData nodeData = (selectedNodes[i] as System.Windows.Forms.TreeNode).Tag as TMenuNodeData;
                // devType is compared case-insensitively with the enum name. Nodes of any other
                // type add nothing to the result.
                if (nodeData.menuTemplate.devType.Equals(ATSDevices.DgpDev.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    //ZONES
                    RelatedItemService clearEffectResult = DeleteReletedDevices(nodeData, ATSDevices.ZonesDev.ToString(), ELocation.liDGP, ref firstTime);
                    if (result == RelatedItemService.notFound)
                    {
                        result = clearEffectResult;
                    }
                    if (result == RelatedItemService.canceled)
                    {
                        return result;
                    }

                    //OUTPUTS
                    clearEffectResult = DeleteReletedDevices(nodeData, ATSDevices.OutputDev.ToString(), ELocation.liDGP, ref firstTime);
                    if (result == RelatedItemService.notFound)
                    {
                        result = clearEffectResult;
                    }
                    if (result == RelatedItemService.canceled)
                    {
                        return result;
                    }

                    //FOBS
                    clearEffectResult = DeleteReletedDevices(nodeData, ATSDevices.FobDev.ToString(), ELocation.liDGP, ref firstTime);
                    if (result == RelatedItemService.notFound)
                    {
                        result = clearEffectResult;
                    }
                    if (result == RelatedItemService.canceled)
                    {
                        return result;
                    }
                }
                else if (nodeData.menuTemplate.devType.Equals(ATSDevices.RasDev.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    RelatedItemService clearEffectResult = DeleteReletedDevices(nodeData, ATSDevices.OutputDev.ToString(), ELocation.liRAS, ref firstTime);
                    if (result == RelatedItemService.notFound)
                    {
                        result = clearEffectResult;
                    }
                    if (result == RelatedItemService.canceled)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search returning the first entry whose location equals the requested type, or
        /// null when none matches.
        /// </summary>
        private System.Nullable<DeviceLocation> GetDeviceLocation(ELocation deviceLocationType, DeviceLocation[] locationList)
        {
            foreach (DeviceLocation locationItem in locationList)
            {
                if (locationItem.location == deviceLocationType)
                    return locationItem;
            }
            return null;
        }

        /// <summary>
        /// Finds the records of relatedDevType that belong to the device in nodeData and deletes
        /// them, asking once for confirmation. It returns notFound when there is no table or no
        /// matching row, canceled when the user declines, and deleted otherwise.
        /// </summary>
        RelatedItemService DeleteReletedDevices(TMenuNodeData nodeData, string relatedDevType, ELocation location, ref bool dispWarning)
        {
            TreeViewMS activeTree = GetActiveTree();
            // DeviceLocation is a struct. If relatedDevType matches none of the three types, its
            // fields stay zero, giving start 0 and end -1 below.
            DeviceLocation devLocation = new DeviceLocation();
            int? reletedTypeValue = null;
            if (relatedDevType.Equals(ATSDevices.ZonesDev.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // Value throws InvalidOperationException when the location table has no entry for
                // the requested location.
                devLocation = this.GetDeviceLocation(location, GlobalData.zoneLocation).Value;
                // For zones, this base value is later shifted by the same per-device stride as the
                // range and passed to BuildINConditions together with it.
                reletedTypeValue = 257;
            }
            else if (relatedDevType.Equals(ATSDevices.OutputDev.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                devLocation = this.GetDeviceLocation(location, GlobalData.outputLocation).Value;
            }
            else if (relatedDevType.Equals(ATSDevices.FobDev.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                devLocation = this.GetDeviceLocation(location, GlobalData.fobLocation).Value;
            }

            // Device n owns itemsCount consecutive global numbers starting at startGlobalNo. For
            // example, with startGlobalNo 1, itemsCount 8 and sortFieldValue 3, start = 1 + 8*2 =
            // 17 and end = 24. The zone value becomes 257 + 16 = 273.
            int startSortFieldValue = devLocation.startGlobalNo + devLocation.itemsCount * (nodeData.sortFieldValue - 1);
            int endSortFieldValue = startSortFieldValue + devLocation.itemsCount - 1;

            if (reletedTypeValue != null)
            {
                reletedTypeValue += devLocation.itemsCount * (nodeData.sortFieldValue - 1);
            }            
            // Table, filter field and sort field for the related type come from the active tree's
            // definition. A null tableName means that tree has no such branch.
            TNodeData tableInfo = mTreeBulder.GetTreeNodeByType(activeTree.Id, relatedDevType);
            if (tableInfo.tableName == null)
            {
                return RelatedItemService.notFound;
            }

            StringBuilder conditions = new StringBuilder();
            // The IN condition uses the selected node's template sortField, not the related
            // table's sortField.
            string INCondition = SqlCommandBuilder.BuildINConditions(nodeData.menuTemplate.sortField, startSortFieldValue, endSortFieldValue, reletedTypeValue);
            conditions.Append(tableInfo.filterField);
            conditions.Append(" = ");
            // The related rows must also belong to the same parent (filterParam), so devices with
            // the same numbers under another parent are untouched.
            conditions.Append(nodeData.filterParam.ToString());
            conditions.Append(" AND ");   
            conditions.Append(INCondition);
            string getQuery = SqlCommandBuilder.BuildSelectSQLCommand(tableInfo.tableName, tableInfo.sortField, conditions.ToString(), tableInfo.sortField);
            // The rows are read before the delete so their sort-field values are still known for
            // clearing sync flags afterwards.
            List<object[]> resultList = DBMgr.GetArray(mDbCommand, getQuery);
            if (resultList.Count > 0)
            {
                if (dispWarning)
                {
                    // The flag is cleared before the dialog is shown, so a later call for another
                    // type or node deletes without asking again.
                    dispWarning = false;
                    if (MessageBox.Show(this, CultureResources.GetString("s_zonesOutputRelated"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        return RelatedItemService.canceled;
                    }
                }
                
                // The DELETE reuses the exact conditions of the SELECT, so it removes the same
                // rows that were read.
                getQuery = SqlCommandBuilder.BuildDeleteSQLCommand(tableInfo.tableName, conditions.ToString());
                DBMgr.ModifyData(mDbCommand, getQuery);
                foreach (object[] oItem in resultList)
                {                    
                    // Column 0 holds the sort-field value and must convert to int. One sync flag
                    // is cleared for each deleted row.
                    SyncTableMgr.RemoveSynchFlag((int)nodeData.filterParam, relatedDevType, (int)oItem[0], mDbCommand);
                }
                return RelatedItemService.deleted;
            }
            return RelatedItemService.notFound;
        }

        /// <summary>
        /// Selects the first node in the collection whose sort-field value equals the given one and
        /// returns true. It returns false if none matches. Both values are compared as Int16, so a
        /// value outside -32768..32767 throws OverflowException.
        /// </summary>
        bool SelectTreeNodeBySortField(TreeNodeCollection nodes, object sortFieldValue)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TMenuNodeData nodeData = (TMenuNodeData)nodes[i].Tag;
                if (Convert.ToInt16(nodeData.sortFieldValue, CultureInfo.InvariantCulture) == Convert.ToInt16(sortFieldValue, CultureInfo.InvariantCulture))
                {
                    GetActiveTree().SelectedNode = nodes[i];
                    return true;
                }                
            }
            return false;
        }

        void popup_Inhibit(object s, EventArgs e) {

        }

        void popup_Uninhibit(object s, EventArgs e) {

        }

        void popup_ArmAll(object s, EventArgs e) {

        }

        void popup_DisArmAll(object s, EventArgs e) {

        }

        void popup_Status(object s, EventArgs e) {

        }


        /// <summary>
        /// Builds a name fragment "\" + title + Y.M.D_H.Min (+ "." + ext). Parts are not
        /// zero-padded, so month 3, day 5, hour 9 and minute 7 give "3.5_9.7". The leading
        /// backslash lets callers append the result directly to a folder path.
        /// </summary>
        public string BuildFileName(string title, DateTime dateTime, string ext)
        {
            StringBuilder outputString = new StringBuilder();
            outputString.Append("\\");
            outputString.Append(title);
            outputString.Append(dateTime.Year.ToString());
            outputString.Append(".");
            outputString.Append(dateTime.Month.ToString());
            outputString.Append(".");
            outputString.Append(dateTime.Day.ToString());
            outputString.Append("_");
            outputString.Append(dateTime.Hour.ToString());
            outputString.Append(".");
            outputString.Append(dateTime.Minute.ToString());
            if (ext != null)
            {
                outputString.Append(".");
                outputString.Append(ext);
            }
            return outputString.ToString();
        }

        /// <summary>
        /// Writes the selected panel's template to a file the user picks. The default name is
        /// placed in the user's Personal folder.
        /// </summary>
        void popup_SaveAsTemplate(object s, EventArgs e) {
            // Requires a selected node in the active tree; its sortFieldValue picks the panel
            // whose template is saved.
            TMenuNodeData nodeData = GetActiveTree().SelectedNode.Tag as TMenuNodeData;
            string actualPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.FileName = actualPath + BuildFileName(CultureResources.GetString("PANEL_NAME") + CultureResources.GetString("s_template"), DateTime.Now, GlobalData.templateExt);
            saveDialog.AddExtension = true;
            saveDialog.DefaultExt = GlobalData.templateExt;
            saveDialog.Filter = string.Format("{0} (*.{1})|*.{1}", CultureResources.GetString("s_templateFiles"), GlobalData.templateExt);
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                // The manager reads from the shared connection for the active system and this
                // panel.
                DL500.Panel.Template.Manager templateManager = new DL500.Panel.Template.Manager(mDbConn, mActiveSystemId, nodeData.sortFieldValue);
                // Data flows from the text writer through GZip compression and then ScrambleStream
                // into the file. The nested using blocks dispose inner to outer, so the compressed
                // data is flushed before the file is closed.
                using (Stream stream = System.IO.File.Create(saveDialog.FileName)) 
                {                    
                    using (Stream scramble = new ScrambleStream(stream, false)) 
                    {
                        using (Stream zip = new GZipStream(scramble, CompressionMode.Compress)) 
                        {
                            using (TextWriter targetWriter = new StreamWriter(zip)) 
                            {
                                templateManager.Save(targetWriter);
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Exports the users of the selected panel to a report file. The users are taken from a
        /// freshly built user tree, because the programming tree does not contain them.
        /// </summary>
        void popup_ViewUserReport(object s, EventArgs e) 
        {
            DateTime actualDateTime = DateTime.Now;
            string actualPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            TMenuNodeData nodeData = GetActiveTree().SelectedNode.Tag as TMenuNodeData;
            // The default file name uses the template caption, or its text if the caption is
            // empty. If both are empty, the dialog starts with the bare folder path.
            if (nodeData.menuTemplate.caption != null && nodeData.menuTemplate.caption.Length > 0)
            {
                actualPath += BuildFileName(nodeData.menuTemplate.caption, actualDateTime, GlobalData.rptExt);
            }
            else if (nodeData.menuTemplate.text != null && nodeData.menuTemplate.text.Length > 0)
            {
                actualPath += BuildFileName(nodeData.menuTemplate.text, actualDateTime, GlobalData.rptExt);
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.FileName = actualPath;
            saveDialog.AddExtension = true;
            saveDialog.DefaultExt = GlobalData.rptExt;
            saveDialog.Filter = string.Format("{0} (*.{1})|*.{1}", CultureResources.GetString("s_reportFile"), GlobalData.rptExt);
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                // The report header gets the current operator and the same timestamp used in the
                // file name.
                ReportBuilder reportBuilder = new ReportBuilder(mCurrentOperatorName, actualDateTime.ToString(), this);
                // The users are not in the programming tree: the panel's are built as the users
                // tree defines them, under the selected panel's key.
                TreeNode users = new TreeNode();
                // Builds the users under a detached root node, so the visible trees are not
                // changed. The key and sort value of the selected panel node choose whose users
                // are loaded.
                mTreeBulder.BuildTree(users.Nodes, nodeData.devKeyValue.Value, nodeData.sortFieldValue, GetSelectedCBPanelData().DBVersion, TabPageType.userTree.ToString());
                // The last argument is true here and false in popup_ViewReport.
                reportBuilder.BuildReport(users.Nodes, saveDialog.FileName, CultureResources.GetString("USERS_NAME"), true);
            }
        }

        /// <summary>
        /// Writes a report for the selected nodes. With more than one node, a composite report with
        /// a generic name and title is written. With one node, the report uses that node's caption
        /// or text.
        /// </summary>
        void popup_ViewReport(object s, EventArgs e) {
            string actualPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            bool conpositeNode = false;
            DateTime actualDateTime = DateTime.Now;
            // Only the single-node branch fills nodeData; in the composite case this empty
            // instance is never read.
            TMenuNodeData nodeData = new TMenuNodeData();

            if (GetActiveTree().SelectedNodes.Count > 1)
            {
                conpositeNode = true;
                //there are more than 1 report node selected
                actualPath += BuildFileName(CultureResources.GetString("s_composedRptName"), actualDateTime, GlobalData.rptExt);
            }
            else
            {
                nodeData = GetActiveTree().SelectedNode.Tag as TMenuNodeData;
                if (nodeData.menuTemplate.caption != null && nodeData.menuTemplate.caption.Length > 0)
                {
                    actualPath += BuildFileName(nodeData.menuTemplate.caption, actualDateTime, GlobalData.rptExt);
                }
                else if (nodeData.menuTemplate.text != null && nodeData.menuTemplate.text.Length > 0)
                {
                    actualPath += BuildFileName(nodeData.menuTemplate.text, actualDateTime, GlobalData.rptExt);
                }
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.FileName = actualPath;
            saveDialog.DefaultExt = GlobalData.rptExt;
            saveDialog.Filter = string.Format("{0} (*.{1})|*.{1}", CultureResources.GetString("s_reportFile"), GlobalData.rptExt);

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                // ReportBuilder gets the operator name, the timestamp and the form itself.
                ReportBuilder reportBuilder = new ReportBuilder(mCurrentOperatorName, actualDateTime.ToString(), this);
                int selectedNodesCount = GetActiveTree().SelectedNodes.Count;
                TreeNode reportTreeNodeSet = new TreeNode();
                List<TreeNode> sortedReportNodes = new List<TreeNode>();
                ReportItemComp reportItemCompFunc = new ReportItemComp();

                foreach (object itemNode in GetActiveTree().SelectedNodes)
                {
                    // Clones are reported instead of the live nodes, and each clone's Name is set
                    // to its root's text. This gives ReportItemComp a key that groups the nodes by
                    // top-level branch when sorting.
                    TreeNode itemNodeClone = ((TreeNode)itemNode).Clone() as TreeNode;
                    itemNodeClone.Name = GetParentNodeName((TreeNode)itemNode);
                    sortedReportNodes.Add(itemNodeClone);
                }
                sortedReportNodes.Sort(reportItemCompFunc);
                foreach (TreeNode itemNode in sortedReportNodes)
                {
                    reportTreeNodeSet.Nodes.Add(itemNode);
                }
                // The composite report gets the localized composed title. A single-node report
                // takes its title from the template.
                if (conpositeNode)
                {
                    reportBuilder.BuildReport(reportTreeNodeSet.Nodes, saveDialog.FileName, CultureResources.GetString("s_composed"), false);
                }
                else
                {
                    string reportCaption = "";
                    // For the title a non-null caption wins even when empty. The file name above
                    // instead falls back to text when the caption is empty.
                    if (nodeData.menuTemplate.caption != null)
                        reportCaption = nodeData.menuTemplate.caption;
                    else if (nodeData.menuTemplate.text != null)
                        reportCaption = nodeData.menuTemplate.text;
                    reportBuilder.BuildReport(reportTreeNodeSet.Nodes, saveDialog.FileName, reportCaption, false);
                }
            }
        }

        /// <summary>
        /// Climbs the Parent chain recursively and returns the Text of the top-level node, or the
        /// node's own Text if it has no parent.
        /// </summary>
        string GetParentNodeName(TreeNode node)
        {
            if (node.Parent == null)
            {
                return node.Text;
            }
            return GetParentNodeName(node.Parent);
        }

        #endregion

        /// <summary>
        /// Reacts to a tab switch. It clears the key selection and tears down command-control state
        /// when leaving that page. It then shows or hides the property editor, refreshes the new
        /// page's view and, on the command-control page, starts the session setup.
        /// </summary>
        private void tabControl2_SelectedIndexChanged(object sender, EventArgs e)
        {
            mSelectedKeyList.Clear();

            string activePageId=mLeftPanelList.GetActivePageID();
            // previousPageId still holds the page being left, so the cleanup runs only when
            // leaving command control. The status texts, the synchronized icon and the operator
            // label are blanked, and the panel's stored user is restored.
            if (previousPageId.Equals(TabPageType.commandControl.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                mCommandControl.CleanUp();
                statusStrip1.Items["synchronized"].Text = "";
                statusStrip1.Items["synchronized"].Image = null;
                statusStrip1.Items["user"].Text = "";
                if (GetSelectedCBPanelData() != null) {
                    RestoreTitanUser(GetSelectedCBPanelData().Index);
                }
            }
            previousPageId = activePageId;
            PanelData panelRec = mLeftPanelList.GetPanel(activePageId);
            // Pages without a property editor collapse the right pane. The splitter position is
            // saved first, while the pane is still visible, so it can be restored later.
            if (panelRec.PropEditor == false) {
                if (splitContainer1.Panel2Collapsed == false) {
                    mSplitDistance = splitContainer1.SplitterDistance;
                }
                splitContainer1.Panel2Collapsed = true;
                splitContainer1.SplitterDistance = splitContainer1.Size.Width;
                UpdatePropGrid(null);
            }
            else {
                // A saved distance of 0 or less means none was recorded, so the splitter keeps its
                // current position.
                if (mSplitDistance > 0) {
                    splitContainer1.SplitterDistance = mSplitDistance;
                }
                splitContainer1.Panel2Collapsed = false;
            }
            
            if (panelRec.PanelType == DeviceMenuControlType.TreeView) {
                DeviceMenuControlType controlType;
                string devType = null;
                Control activeControl = mLeftPanelList.GetActiveViewControl(out devType, out controlType);
                // Tree pages refresh the firmware-version status for the selected panel and
                // rebuild the property grid from the active tree.
                UpdateFWVersionStatus ( this.GetSelectedCBPanelIndex()); 
                UpdatePropGrid(activeControl as TreeViewMS);
                
            }
            else if (panelRec.PanelType == DeviceMenuControlType.ListView) {
                DeviceMenuControlType controlType;
                string devType = null;
                Control activeControl = mLeftPanelList.GetActiveViewControl(out devType, out controlType);
                IViewMgr viewMgr = activeControl as IViewMgr;
                // List pages implement IViewMgr and are told which panel is selected, so they can
                // reload for it.
                viewMgr.SelectedPanelChanged(GetSelectedCBPanelData());
            }

            if (activePageId.Equals(TabPageType.commandControl.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                // If command control cannot be enabled, the page shows a localized not-available
                // message instead of the command-control view.
                if (EnableCommadControl() == false) {
                    mLeftPanelList.AlternativeViewPanel(TabPageType.commandControl.ToString(), CultureResources.GetString("OPERATION_IS_NOT_AVAILABLE"));
                }
                else {
                    mCCsessionInitializing = true;
                    bool useCommandV2 = false;
                    // Panels with database version 19 or higher use the second status command
                    // format.
                    if (GetSelectedCBPanelData().DBVersion>=19) {
                        useCommandV2 = true;
                    }
                    // The status request is sent before the worker check, so it runs even when
                    // setup is already in progress.
                    this.GetStatusDeviceData(mStatusFlagsParser.GetSatusList, GetSelectedCBPanelId(), useCommandV2);
                    // When the init worker is still running, the method returns at once, before
                    // the wait message is shown and before the focus is set below.
                    if (InitControlBackgroundWorker.IsBusy) {
                        return;
                    }

                    mLeftPanelList.AlternativeViewPanel(TabPageType.commandControl.ToString(), CultureResources.GetString("IN_PROGRESS_WAIT"));
                    // The worker gets the selected panel's index. The wait message stays until the
                    // worker replaces the view.
                    InitControlBackgroundWorker.RunWorkerAsync(this.GetSelectedCBPanelIndex());                    
                }
            }

            treeTabControl.Focus();
        }

        /// <summary>
        /// Returns the active view as a TreeViewMS, or null when the active page is not a tree
        /// view. Callers that dereference the result assume a tree page is active.
        /// </summary>
        TreeViewMS GetActiveTree()
        {
            string strDevType = "";
            DeviceMenuControlType controlType;
            Control activeControl = mLeftPanelList.GetActiveViewControl(out strDevType, out controlType);
            if (controlType == DeviceMenuControlType.TreeView)
            {
                return (TreeViewMS)activeControl;
            }
            else
                return null;
        }

        /// <summary>
        /// Maps localized location names to DeviceLocation ranges for zones, outputs or fobs of one
        /// panel. Panel and expander entries come straight from GlobalData. DGP and RAS entries are
        /// made per device number, only for devices present in the database unless getAll is true.
        /// Any other devType returns null.
        /// </summary>
        private Dictionary<string, DeviceLocation> BuildLocationList(string devType, int panelId, bool getAll)
        {
            Dictionary<string, DeviceLocation> result = new Dictionary<string, DeviceLocation>();
            DeviceLocation[] locations = null;
            DeviceLocation location;
            if (devType.Equals("ZonesDev", StringComparison.InvariantCultureIgnoreCase))
            {
                locations = GlobalData.zoneLocation;
            }
            else if (devType.Equals("OutputDev", StringComparison.InvariantCultureIgnoreCase))
            {
                locations = GlobalData.outputLocation;
            }
            else if (devType.Equals("FobDev", StringComparison.InvariantCultureIgnoreCase))
            {
                locations = GlobalData.fobLocation;
            }
            else
            {
                return null;
            }

            // DGP and RAS tables are always looked up in the programming tree, whichever page is
            // active.
            TreeViewMS programmingTree = (object)mLeftPanelList.GetViewControl(TabPageType.programmingTree.ToString()) as TreeViewMS;
            List<object[]> existingRecords;
            bool containes = false;
            for (int i = 0; i < locations.Length; i++)
            {
                switch (locations[i].location)
                {
                    case ELocation.liPanel:
                        // Panel and expander entries copy itemsCount and startGlobalNo and pass 0
                        // where DGP and RAS pass the device number j.
                        location = new DeviceLocation(ELocation.liPanel, 0, locations[i].itemsCount, locations[i].startGlobalNo);
                        // The keys are localized display names. Dictionary.Add throws
                        // ArgumentException if two entries get the same name.
                        result.Add(CultureResources.GetString("PANEL_NAME"), location);
                        break;

                    case ELocation.liExpander:
                        location = new DeviceLocation(ELocation.liExpander, 0, locations[i].itemsCount, locations[i].startGlobalNo);
                        result.Add(CultureResources.GetString("s_expander"), location);
                        break;

                    case ELocation.liDGP:
                        {
                            TNodeData tableInfo = mTreeBulder.GetTreeNodeByType(programmingTree.Id, "dgpDev");
                            StringBuilder conditions = new StringBuilder();
                            conditions.Append(tableInfo.filterField);
                            conditions.Append(" = ");
                            conditions.Append(panelId.ToString());
                            string getQuery = SqlCommandBuilder.BuildSelectSQLCommand(tableInfo.tableName, tableInfo.sortField + ", " + tableInfo.descrField, conditions.ToString(), tableInfo.sortField);

                            // Fob queries also read DGP_TYPE as a third column, which the matching
                            // loop below uses to skip devices.
                            if (devType.Equals("FobDev", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string fields = string.Format("{0}, {1}, {2}", tableInfo.sortField, tableInfo.descrField, "DGP_TYPE");
                                getQuery = SqlCommandBuilder.BuildSelectSQLCommand(tableInfo.tableName, fields, conditions.ToString(), tableInfo.sortField);
                            }
                            existingRecords = DBMgr.GetArray(mDbCommand, getQuery);

                            // Device numbers run from 1 to deviceNo. For each one, the loaded rows
                            // are searched for a row whose first column equals j.
                            for (int j = 1; j <= locations[i].deviceNo; j++)
                            {
                                string descripion = "";
                                foreach (object[] recordData in existingRecords)
                                {
                                    int recKey = Convert.ToInt32(recordData[0], CultureInfo.InvariantCulture);
                                    if (j == recKey)
                                    {
                                        // Only three-column rows, which come from the fob query,
                                        // are checked: a row whose DGP_TYPE is not 3 is skipped,
                                        // and the search goes on with the remaining rows.
                                        if (recordData.Length == 3)
                                        {
                                            if (Convert.ToInt32(recordData[2]) != 3)
                                            {
                                                continue;
                                            }
                                        }
                                        containes = true;
                                        descripion = recordData[1].ToString();
                                        break;
                                    }
                                }
                                if (containes || getAll)
                                {
                                    // Device j's range starts at (j - 1) * itemsCount +
                                    // startGlobalNo. For example, itemsCount 8, startGlobalNo 33
                                    // and j 3 give 49.
                                    location = new DeviceLocation(ELocation.liDGP, j, locations[i].itemsCount, (((j - 1) * locations[i].itemsCount)) + locations[i].startGlobalNo);
                                    // The localized format receives the device number and the
                                    // stored description. The description is empty when no row
                                    // matched and the entry exists only because getAll is true.
                                    string strDGPName = string.Format(CultureResources.GetString("s_dgp"), j, descripion);
                                    result.Add(strDGPName, location);
                                    // The flag is reset after each entry so it does not carry over
                                    // into the next device number.
                                    containes = false;
                                }
                            }
                            break;
                        }
                    case ELocation.liRAS:
                        {
                            TNodeData tableInfo = mTreeBulder.GetTreeNodeByType(programmingTree.Id, "rasDev");
                            StringBuilder conditions = new StringBuilder();
                            conditions.Append(tableInfo.filterField);
                            conditions.Append(" = ");
                            conditions.Append(panelId.ToString());
                            string getQuery = SqlCommandBuilder.BuildSelectSQLCommand(tableInfo.tableName, tableInfo.sortField + ", " + tableInfo.descrField, conditions.ToString(), tableInfo.sortField);
                            // RAS rows have two columns, so no type filter applies and any row
                            // whose first column equals j counts as an existing device.
                            existingRecords = DBMgr.GetArray(mDbCommand, getQuery);

                            for (int j = 1; j <= locations[i].deviceNo; j++)
                            {
                                string descripion = "";
                                foreach (object[] recordData in existingRecords)
                                {
                                    int recKey = Convert.ToInt32(recordData[0], CultureInfo.InvariantCulture);
                                    if (j == recKey)
                                    {
                                        containes = true;
                                        descripion = recordData[1].ToString();
                                        break;
                                    }
                                }
                                if (containes || getAll)
                                {
                                    // Same stride rule as for DGP: device j starts at (j - 1) *
                                    // itemsCount + startGlobalNo.
                                    location = new DeviceLocation(ELocation.liRAS, j, locations[i].itemsCount, (((j - 1) * locations[i].itemsCount)) + locations[i].startGlobalNo);
                                    string strRASName = string.Format(CultureResources.GetString("s_ras"), j, descripion);
                                    result.Add(strRASName, location);
                                    containes = false;
                                }
                            }
                            break;
                        }
                }                                     
            }
            return result;
        }
    }
}
