/*
 * Builds the right-click menu of the explorer's device trees and runs the panel and database
 * transfer commands that its items start. A right click first settles the tree selection.
 * DisplayContextMenu then works out which item names fit the selected nodes, the panel state and
 * the user's rights, and BuildContextMenu turns each name into a localized entry wired to a popup_
 * handler. The synchronization methods validate every device record of the panel before calling
 * activeSystemControl. They catch ProgressDialogException to handle panel identity or
 * configuration mismatches, letting the user accept the panel's data, convert to its firmware and
 * retry. After a sync the panel list is reloaded with the filter index kept, and the programming
 * tree is refreshed and re-rooted.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DL500.Panel.Connection;
using DL500.Utilities;
using DL500.Config;
using DL500.Api;
using DL500GUI.Reflection;
using DL500.Utilities.Configuration;

namespace DL500GUI
{
    internal partial class SystemExplorer : Form, IDBEditor
    {
        /// <summary>
        /// Display a context menu on the right click position
        /// </summary>
        /// <param name="treeView">active treeview</param>
        /// <param name="point">right click position</param>
        /// <param name="curNode">Current selected node</param>
        private void DisplayContextMenu(TreeViewMS treeView, Point point, TreeNode curNode)
        {
            // The node under the cursor is only checked for null; the items offered come from the
            // tree's selection, not from this node.
            if (curNode == null)
            {
                return;
            }
            // An empty selection also ends here, so no menu is shown.
            if (treeView.SelectedNodes.Count > 0)
            {
                ArrayList menuItems = new ArrayList();
                // The primary selected node's data supplies the device type used by the rights
                // check further down, even when several nodes are selected.
                TMenuNodeData nodeData = (TMenuNodeData)treeView.SelectedNode.Tag;

                if (treeView.SelectedNodes.Count == 1)
                {
                    // A template with no items returns before any menu is built, and focus stays
                    // where it was.
                    if (nodeData.menuTemplate.contextMenuItems == null)
                    {
                        return;
                    }
                    // add all the menu items //
                    foreach (string curString in nodeData.menuTemplate.contextMenuItems)
                    {
                        // Items that Utils.IsMenuItemExceptional flags for this device type and
                        // sort value are dropped; the rest keep template order, which becomes the
                        // menu order.
                        if (!Utils.IsMenuItemExceptional(nodeData.menuTemplate.devType, nodeData.sortFieldValue, curString))
                        {
                            menuItems.Add(curString);
                        }
                    }
                    // For panel nodes the offer depends on the system state: an active system
                    // keeps the synchronization, transfer and key commands but drops panel
                    // deletion, while an inactive one drops those commands and keeps deletion.
                    if (nodeData.menuTemplate.devType != null && nodeData.menuTemplate.devType.Equals("PanelDev", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (IsSystemActive())
                        {
                            menuItems.Remove("cmiPanelDelete");
                        }
                        else
                        {
                            menuItems.Remove("cmiSyncPanelMaster");
                            menuItems.Remove("cmiSyncDWMaster");
                            menuItems.Remove("cmiSyncReport");
                            menuItems.Remove("cmiDelSyncFlags");
                            menuItems.Remove("cmiUpload");
                            menuItems.Remove("cmiDownload");
                            menuItems.Remove("cmiChangeKey");
                        }
                    }
                }
                else
                {
                    // With several nodes selected, the menu is the intersection of their
                    // templates, taken in the order of the first selected node; a node whose
                    // template has no items cancels the whole menu.
                    TreeNode firstNode = (TreeNode)treeView.SelectedNodes[0];
                    TMenuNodeData firstNodeData = (TMenuNodeData)firstNode.Tag;
                    if (firstNodeData.menuTemplate.contextMenuItems == null)
                    {
                        return;
                    }
                    // check which menuItems are available for all the selected nodes //
                    foreach (string curString in firstNodeData.menuTemplate.contextMenuItems)
                    {
                        bool found = false;
                        // The scan starts at index 1 because the first node's list is the source,
                        // and found is reset for each node, so one node lacking the item rejects
                        // it. Example: the first node offers cmiDelete, cmiReport, cmiNew and the
                        // second offers cmiReport, cmiStatus; only cmiReport survives.
                        for (int i = 1; i < treeView.SelectedNodes.Count; i++)
                        {
                            TreeNode curNode1 = (TreeNode)treeView.SelectedNodes[i];
                            TMenuNodeData nodeData1 = (TMenuNodeData)curNode1.Tag;
                            found = false;
                            if (nodeData1.menuTemplate.contextMenuItems == null)
                            {
                                return;
                            }
                            foreach (string curString1 in nodeData1.menuTemplate.contextMenuItems)
                            {
                                // The search through another node's template stops at its first
                                // exceptional item, so any item listed after that point counts as
                                // missing for that node.
                                if (Utils.IsMenuItemExceptional(nodeData1.menuTemplate.devType, nodeData1.sortFieldValue, curString1))
                                {
                                    break;
                                }
                                if (curString == curString1)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                break;
                            }
                        }
                        if (found)
                        {
                            menuItems.Add(curString);
                        }
                        // Creating and saving a template are never offered for a multiple
                        // selection; ArrayList.Remove does nothing when the name is absent, so
                        // repeating it on each pass gives the same result.
                        menuItems.Remove("cmiNew");
                        menuItems.Remove("cmiTemplate");
                    }
                    // disable report menu if Panel and others are selected
                    if (PanelAndOthersSelected(treeView))
                    {
                        // A report is offered only when the selection holds panels alone or other
                        // devices alone.
                        menuItems.Remove("cmiReport");
                    }
                }
                if (menuItems == null)
                {
                    return;
                }
                // if security rights is false for this menu item then remove //
                for (int i = menuItems.Count - 1; i >= 0; i--)
                {
                    string curMenuItem = menuItems[i].ToString();
                    if (!GlobalData.mSecurityRights.GetStatus(nodeData.menuTemplate.devType, curMenuItem))
                    {
                        menuItems.Remove(curMenuItem);
                    }
                }

                // if no item exists dont display a menu //
                if (menuItems.Count == 0)
                {
                    // With nothing left, focus goes back to the tree and no menu appears.
                    treeView.Focus();
                    return;
                }
                // context menu //
                ContextMenuStrip contextMenu = new ContextMenuStrip();
                // Each remaining name becomes one entry wired to its popup_ handler.
                BuildContextMenu(menuItems, contextMenu);

                // add selected nodes to a list //
                for (int i = 0; i < treeView.SelectedNodes.Count; i++)
                {
                    TreeNode curNode1 = (TreeNode)treeView.SelectedNodes[i];
                    // The selection as it stands when the menu opens is appended to
                    // mLastSelectedNodes before the menu is shown.
                    mLastSelectedNodes.Add(curNode1);
                }
                // display the context menu //
                contextMenu.Show(treeView, point);
            }
        }

        /// <summary>
        /// Check if both panel nodes and other handsets are selected.
        /// </summary>
        /// <param name="treeView"></param>
        /// <returns></returns>
        private bool PanelAndOthersSelected(TreeViewMS treeView)
        {
            // Two flags record what has been seen so far. The answer is true as soon as a panel
            // node and a non-panel node have both appeared, in either order. Example: a selection
            // of UserDev then PanelDev sets othersSelected on the first node and returns true on
            // the second.
            bool panelSelected = false;
            bool othersSelected = false;
            for (int i = 0; i < treeView.SelectedNodes.Count; i++)
            {
                TreeNode curNode = (TreeNode)treeView.SelectedNodes[i];
                TMenuNodeData nodeData = (TMenuNodeData)curNode.Tag;
                if (nodeData.menuTemplate.devType == null)
                {
                    // A node without a device type ends the check with false, even if a mix would
                    // have followed.
                    return false;
                }
                if (nodeData.menuTemplate.devType.Equals("PanelDev", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (othersSelected)
                    {
                        return true;
                    }
                    else
                    {
                        panelSelected = true;
                    }
                    // continue skips the non-panel branch, so a panel node never sets
                    // othersSelected.
                    continue;
                }

                if (panelSelected)
                {
                    return true;
                }
                else
                {
                    othersSelected = true;
                }

            }
            // Reaching the end means all nodes were panels or all were other devices.
            return false;
        }

        /// <summary>
        /// On mouse right click, visually changes the current selected node
        /// </summary>
        private void deviceTree_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button is handled; other clicks leave the selection alone.
            if (e.Button == MouseButtons.Right)
            {
                TreeViewMS tree = sender as TreeViewMS;
                // GetNodeAt returns null when the click lands outside any node.
                TreeNode currentNode = tree.GetNodeAt(e.X, e.Y);
                for (int i = 0; i < tree.SelectedNodes.Count; i++)
                {
                    // Right-clicking a node that is already part of the selection keeps the whole
                    // multiple selection, so the menu still applies to all of it.
                    if (currentNode != null && currentNode.Equals((TreeNode)tree.SelectedNodes[i]))
                    {
                        ArrayList selectedNodesList = new ArrayList();
                        // The selection list is cloned before clearing. The clicked node is then
                        // made SelectedNode, and a fresh copy of the saved list is put back, so
                        // the clicked node becomes primary while the others stay selected.
                        selectedNodesList = (ArrayList)tree.SelectedNodes.Clone();
                        tree.SelectedNodes.Clear();
                        tree.SelectedNode = currentNode;
                        tree.SelectedNodes = (ArrayList)selectedNodesList.Clone();
                        return;
                    }
                }
                // A right click outside the current selection makes the clicked node, or null when
                // off any node, the selection.
                tree.SelectedNode = currentNode;
            }
        }

        /// <summary>
        /// Builds the context menu on the left panel.
        /// </summary>
        /// <param name="menuItems"></param>
        /// <returns></returns>
        private void BuildContextMenu(ArrayList menuItemsList, ContextMenuStrip menu)
        {
            foreach (string curString in menuItemsList)
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
                // is not an EContextMenuItems member, so template strings must match the enum
                // names exactly.
                EContextMenuItems itemType = (EContextMenuItems)Enum.Parse(typeof(EContextMenuItems), curString, false);
                switch (itemType)
                {
                    case EContextMenuItems.cmiNew:
                        // Each entry's text is looked up in CultureResources under the key "s_"
                        // followed by the item name.
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiNew"), null, popup_New);
                        break;
                    case EContextMenuItems.cmiNewAtLocation:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiNewAtLocation"), null, popup_NewOnLocation);
                        break;
                    case EContextMenuItems.cmiDelete:
                        {
                            ToolStripMenuItem menuItem = (ToolStripMenuItem)menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiDelete"), null, popup_Delete);
                        }
                        break;
                    case EContextMenuItems.cmiPanelDelete:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiPanelDelete"), null, popup_PanelDelete);
                        break;
                    case EContextMenuItems.cmiInhibit:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiInhibit"), null, popup_Inhibit);
                        break;
                    case EContextMenuItems.cmiUninhibit:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiUninhibit"), null, popup_Uninhibit);
                        menu.Items[menu.Items.Count - 1].Tag = EContextMenuItems.cmiArm;
                        break;
                    case EContextMenuItems.cmiArmAll:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiArmAll"), null, popup_ArmAll);
                        break;
                    case EContextMenuItems.cmiDisArmAll:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiDisArmAll"), null, popup_DisArmAll);
                        break;
                    case EContextMenuItems.cmiStatus:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiStatus"), null, popup_Status);
                        break;
                    case EContextMenuItems.cmiReport:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiReport"), null, popup_ViewReport);
                        break;
                    case EContextMenuItems.cmiUserReport:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiUserReport"), null, popup_ViewUserReport);
                        break;
                    case EContextMenuItems.cmiTemplate:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiTemplate"), null, popup_SaveAsTemplate);
                        break;
                    case EContextMenuItems.cmiSetTime:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiSetTime"), null, popup_SetTime);
                        break;
                    case EContextMenuItems.cmiSyncPanelMaster:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiSyncPanelMaster"), null, popup_SyncPanelMaster);
                        break;
                    case EContextMenuItems.cmiSyncDWMaster:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiSyncDWMaster"), null, popup_SyncDWMaster);
                        break;
                    case EContextMenuItems.cmiSyncReport:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiSyncReport"), null, popup_SyncReport);
                        break;
                    case EContextMenuItems.cmiUpload:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiUpload"), null, popup_Upload);
                        break;
                    case EContextMenuItems.cmiDownload:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiDownload"), null, popup_Download);
                        break;
                    case EContextMenuItems.cmiChangeKey:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiChangeKey"), null, popup_ChangeKey);
                        break;
                    case EContextMenuItems.cmiClear:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiClear"), null, popup_Clear);
                        break;
                    case EContextMenuItems.cmiSchedulerView:
                        menu.Items.Add(DL500.Config.CultureResources.GetString("s_cmiSchedulerView"), null, popup_SchedulerView);
                        break;

                }
                // Each entry's Tag is set to its item type, so the enum value can be read back
                // from the menu entry later.
                menu.Items[menu.Items.Count - 1].Tag = itemType;
            }
        }

        /// <summary>
        /// Update menu items states according to node readonly value
        /// </summary>
        /// <param name="cm"></param>
        /// <param name="nodeData"></param>
        static void UpdateMenuItems(ContextMenu cm, TMenuNodeData nodeData)
        {
            // Only read-only templates change anything; otherwise every entry keeps its state.
            if (nodeData.menuTemplate.readOnly)
            {
                foreach (MenuItem curMenuItem in cm.MenuItems)
                {
                    // The cast requires each entry's Tag to hold an EContextMenuItems value; a
                    // missing or different tag throws.
                    EContextMenuItems curMenuItemType = (EContextMenuItems)curMenuItem.Tag;
                    if (IsEditingMenuItem(curMenuItemType))
                    {
                        curMenuItem.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Check if it is a editing menu item (i.e. new, newatlocation, edit,...)
        /// </summary>
        /// <param name="mnu"></param>
        /// <returns></returns>
        static bool IsEditingMenuItem(EContextMenuItems itemType)
        {
            // A linear search of GlobalData.EditContexMenuItems returns true on the first match
            // and false when there is none.
            for (int i = 0; i < GlobalData.EditContexMenuItems.Length; i++)
            {
                if (itemType == GlobalData.EditContexMenuItems[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies user data from the given panel into the database, with the panel as master.
        /// </summary>
        internal void UploadUsers(int panelIndex)
        {
            string progDialogTitle = string.Format(CultureResources.GetString("TRANSFERING_USERS_FROM_PANEL_TO_DATABASE"), panelIndex);
            try
            {
                activeSystemControl.TransferUsersData(panelIndex, SynchronizeMaster.Panel, null);
            }
            finally
            {
                // The finally block refreshes both the programming and user trees even when the
                // transfer throws; the exception still propagates to the caller.
                mLeftPanelList.RefreshActiveView(mActiveSystemId, GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, TabPageType.programmingTree.ToString());
                mLeftPanelList.RefreshActiveView(mActiveSystemId, GetSelectedCBPanelIndex(), GetSelectedCBPanelData().DBVersion, TabPageType.userTree.ToString());
            }
        }

        /// <summary>
        /// Sends user data from the database to the panel; unlike UploadUsers, it refreshes no view
        /// and catches nothing.
        /// </summary>
        internal void DownloadUsers(int panelIndex)
        {
            string progDialogTitle = string.Format(CultureResources.GetString("TRANSFERING_USERS_FROM_DATABASE_TO_PANEL"), panelIndex);

            // Transfer users data from database to panel
            activeSystemControl.TransferUsersData(panelIndex, SynchronizeMaster.Database, null);
        }

        /// <summary>
        /// Reads the panel's event log. A ProgressDialogException is handled like the
        /// synchronization mismatches, and other exception types pass through.
        /// </summary>
        internal void ReadLogEvents(int panelIndex)
        {
            string progDialogTitle = string.Format(CultureResources.GetString("READING_EVENT_LOG_FROM_PANEL"), panelIndex);
            try
            {
                activeSystemControl.ReadLogEvents(panelIndex, null);
            }
            catch (ProgressDialogException pIEx)
            {
                IncorrectPanelException ex = pIEx.InnerException as IncorrectPanelException;
                IncorrectPanelConfigException exConfig = pIEx.InnerException as IncorrectPanelConfigException;
                if (ex != null)
                {
                    string panelFwVer;
                    // When the user accepts the mismatch and a firmware version was reported, the
                    // panel is converted, synchronized with the panel as master and the user
                    // tree's view is told of the selected panel. In both cases the read is then
                    // retried recursively, so each further mismatch prompts again.
                    if (IncorrectPanelExceptionService(ex, panelIndex, out panelFwVer))
                    {
                        if (panelFwVer != "")
                        {
                            // Convert panel to a new firmware version/select the new language
                            ConvertPanelToVersion(GetSelectedCBPanelIndex(), panelFwVer);
                            SyncPanelMaster(false);
                            Control curView = mLeftPanelList.GetViewControl(TabPageType.userTree.ToString());
                            (curView as IViewMgr).SelectedPanelChanged(GetSelectedCBPanelData());
                        }
                        ReadLogEvents(panelIndex);
                    }
                }
                else if (exConfig != null)
                {
                    // A configuration mismatch offers to resend the read-only devices; the log
                    // read itself is not retried.
                    string message = string.Format("{0}\n{1}", exConfig.Message, CultureResources.GetString("SYNC_READONLY_DATA"));
                    if (MessageBox.Show(this, message,
                        CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0) == DialogResult.OK)
                    {
                        // Resend all the readonly device(s) to panel
                        SyncPanelMaster(false);
                    }
                }
                else
                {
                    // Any other inner exception is shown under the dialog title built at the
                    // start.
                    ErrorForm.Show(progDialogTitle, pIEx.InnerException);
                }
            }
        }

        /// <summary>
        /// Checks the name field of every stored record of each device type for this panel against
        /// that type's validation rules. It stops at the first failure with one warning and returns
        /// true only when all records pass.
        /// </summary>
        public bool ValidateAllData(int panelID, bool usersOnly)
        {
            string query = string.Empty;
            string nameField = string.Empty;
            string tableName = string.Empty;
            int menuItemId;
            List<ValidationRule> ruleList;
            List<object[]> recordList;
            int errorIndex;
            foreach (string curATSDevice in Enum.GetNames(typeof(ATSDevices)))
            {
                // With usersOnly set, only the UserDev and QuickUsers device types are checked.
                if (usersOnly && !curATSDevice.Equals(ATSDevices.UserDev.ToString(), StringComparison.InvariantCultureIgnoreCase) && !curATSDevice.Equals(ATSDevices.QuickUsers.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                nameField = string.Empty;
                // Get the 'name' field
                nameField = mCurrentDeviceParser.GetKeyName(curATSDevice);
                // Device types without a key name, without rules or without a table name are
                // skipped.
                if (nameField == null || nameField.Length == 0)
                {
                    continue;
                }
                tableName = string.Empty;
                // Get the table name
                mCurrentDeviceParser.GetDeviceData(curATSDevice, out tableName, out menuItemId);
                // Selects devices from a panel
                ruleList = mCurrentDeviceParser.GetDeviceValidationRules(curATSDevice);
                if (ruleList == null || tableName.Length == 0)
                {
                    continue;
                }
                // The query reads the name field and ID_INDEX of every row whose ID_PANEL equals
                // panelID; it is built by string formatting from the names the parser returns.
                query = string.Format("SELECT {0}, ID_INDEX FROM {1} WHERE ID_PANEL = {2}", nameField, tableName, panelID);
                recordList = DBMgr.GetArray(mDbCommand, query);
                foreach (object[] record in recordList)
                {
                    // Only the name value in column 0 is validated; errorIndex tells which record
                    // failed, or is -1 when the rules give none.
                    string error = ApllyValidationRules(ruleList, record[0], out errorIndex);
                    if (error != null)
                    {
                        string errorMessage = string.Format("{0}\n{1}", error, CultureResources.GetString("CHECK_RECORDS"));
                        if (errorIndex == -1)
                        {
                            // For -1 the row's own ID_INDEX is used. Example: a failing row with
                            // ID_INDEX 12 makes errorIndex 12.
                            errorIndex = Convert.ToInt32(record[1]);
                        }
                        // The combined text is formatted a second time with errorIndex, so a {0}
                        // placeholder in either part receives the record number.
                        errorMessage = string.Format(errorMessage, errorIndex);
                        // Panel records show only the rule's error, without the record hint.
                        if (curATSDevice.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            MessageBox.Show(this, error,
                                CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
                        }
                        else
                        {
                            MessageBox.Show(this, errorMessage,
                                CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Full upload with the panel as master. Whatever SyncPanelMaster returns, the panel list
        /// is reloaded with the filter index saved and set back, and the tree is refreshed.
        /// </summary>
        private void popup_Upload(object s, System.EventArgs e)
        {
            SyncPanelMaster(true);
            int selectedIndex = GetPanelFilterSelectedIndex();
            GetPanelList(mActiveSystemId);
            SetPanelFilterSelectedIndex(selectedIndex);
            RefreshTreeAfterSynch();
        }

        private void popup_ChangeKey(object s, System.EventArgs e)
        {
            try
            {
                ChangeEncryptionKeyForm form = new ChangeEncryptionKeyForm();
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The key change goes to the selected panel with the physical key type; the
                    // listener in GlobalData.encryptionKey is told only after that call returns
                    // without throwing.
                    activeSystemControl.ChangeEncryptionKey(GetSelectedCBPanelIndex(), EncryptionKeysTypes.Physical, form.KeyOne, form.KeyTwo, null, null);
                    if (GlobalData.encryptionKey != null)
                    {
                        GlobalData.encryptionKey.EncryptionKeyChanged(GetSelectedCBPanelIndex(), EncryptionKeysTypes.Physical, form.KeyOne, form.KeyTwo, null, null);
                    }
                }
            }
            catch (NotSupportedException)
            {
                // NotSupportedException gets its own message; any other exception shows its
                // Message text.
                MessageBox.Show(this, CultureResources.GetString("COMMAND_NOT_SUPPORTED"),
                    CultureResources.GetString("ERROR_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message,
                    CultureResources.GetString("ERROR_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0);
            }
        }

        private void popup_Download(object s, System.EventArgs e)
        {
            // Full download with the database as master, followed by a tree refresh whatever
            // SyncDWMaster returns.
            SyncDWMaster(true);
            RefreshTreeAfterSynch();
        }

        private void popup_SyncPanelMaster(object s, System.EventArgs e)
        {
            // Unlike popup_Upload, the list reload and tree refresh run only when SyncPanelMaster
            // returns true.
            if (SyncPanelMaster(false))
            {
                int selectedIndex = GetPanelFilterSelectedIndex();
                GetPanelList(mActiveSystemId);
                SetPanelFilterSelectedIndex(selectedIndex);
                RefreshTreeAfterSynch();
            }
        }

        /// <summary>
        /// Synchronizes the selected panel with the panel as master and passes fullUpload through
        /// to Synchronize. It returns false when validation fails or the user declines a mismatch,
        /// and true otherwise, including after an unrecognized error has been shown.
        /// </summary>
        public bool SyncPanelMaster(bool fullUpload)
        {
            int panelID = GetPanelKey();
            // Every device record of the panel is validated before any transfer starts.
            if (!ValidateAllData(panelID, false))
                return false;

            int panelIndex = GetSelectedCBPanelIndex();
            string progDialogTitle = string.Format(CultureResources.GetString("SYNCHRONIZATION_PANEL_DATABASE"), panelIndex);
            try
            {
                activeSystemControl.Synchronize(panelIndex, SynchronizeMaster.Panel, null, fullUpload);
                return true;
            }
            catch (ProgressDialogException pIEx)
            {
                IncorrectPanelException ex = pIEx.InnerException as IncorrectPanelException;
                IncorrectPanelConfigException exConfig = pIEx.InnerException as IncorrectPanelConfigException;
                if (ex != null)
                {
                    string panelFwVer;
                    // An accepted identity mismatch converts the panel if a firmware version came
                    // back, then retries with fullUpload false; the retry's result is not used,
                    // and true is returned.
                    if (IncorrectPanelExceptionService(ex, panelIndex, out panelFwVer))
                    {
                        if (panelFwVer != "")
                        {
                            // Convert panel to a new firmware version/select the new language
                            ConvertPanelToVersion(GetSelectedCBPanelIndex(), panelFwVer);
                        }
                        SyncPanelMaster(false);
                        return true;
                    }
                    return false;
                }
                else if (exConfig != null)
                {
                    // A configuration mismatch asks to resend the read-only devices and retries on
                    // OK; Cancel returns false.
                    string message = string.Format("{0}\n{1}", exConfig.Message, CultureResources.GetString("SYNC_READONLY_DATA"));
                    if (MessageBox.Show(this, message,
                        CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0) == DialogResult.OK)
                    {
                        // Resend all the readonly device(s) to panel
                        SyncPanelMaster(false);
                        return true;
                    }
                    return false;
                }
                else
                {
                    // Other errors are shown but still return true, so popup_SyncPanelMaster goes
                    // on to reload and refresh.
                    ErrorForm.Show(progDialogTitle, pIEx.InnerException);
                    return true;
                }
            }
        }

        /// <summary>
        /// Shows the user how the connected panel differs from the stored one and, on acceptance,
        /// writes the panel's serial number and language into the database. It returns false on a
        /// model mismatch or Cancel. panelFwVer stays empty unless a firmware version was reported,
        /// and callers test it to decide on a conversion.
        /// </summary>
        public bool IncorrectPanelExceptionService(IncorrectPanelException ex, int panelIndex, out string panelFwVer)
        {
            panelFwVer = "";
            // A different model is not resolved here: only an error is shown, and nothing is
            // written.
            if (ex.Model != null)
            {
                string message = string.Format(CultureResources.GetString("MODEL_DIFFERENCE"), ex.Model, mCurrentPanelModel);
                MessageBox.Show(message, CultureResources.GetString("ERROR_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false; // Set process to fail
            }
            string incorrectPanelMsg = CultureResources.GetString("PANEL_DIFFERENT");
            string panelValue = string.Empty;
            // Each reported difference adds one line, in the order firmware, serial number,
            // language, and the first one present also adds the PANEL_DIFFERENT header. Example:
            // with only a serial number, the text is the header followed by "-<serial label>:
            // <number>".
            if (ex.FirmwareVersion != null)
            {
                panelValue = string.Format("{0}\n-{1}: {2}", incorrectPanelMsg, CultureResources.GetString("FIRMWARE_VER_NAME"), ex.FirmwareVersion);
            }
            if (ex.SerialNumber != null)
            {
                if (panelValue.Equals(string.Empty))
                {
                    panelValue = string.Format("{0}\n-{1}: {2}", incorrectPanelMsg, CultureResources.GetString("SERIAL_NUMBER"), ex.SerialNumber);
                }
                else
                {
                    panelValue = string.Format("{0}\n-{1}: {2}", panelValue, CultureResources.GetString("SERIAL_NUMBER"), ex.SerialNumber);
                }
            }
            if (ex.Language != null)
            {
                // The language value is shown by its name in the enum type that mCurrentTypeMaker
                // returns for "panelLang".
                string lang = System.Enum.GetName(mCurrentTypeMaker.GetDefType("panelLang"), ex.Language);
                if (panelValue.Equals(string.Empty))
                {
                    panelValue = string.Format("{0}\n-{1}: {2}", incorrectPanelMsg, CultureResources.GetString("USER_LANGUAGE_NAME"), lang);
                }
                else
                {
                    panelValue = string.Format("{0}\n-{1}: {2}", panelValue, CultureResources.GetString("USER_LANGUAGE_NAME"), lang);
                }
            }
            ButtonType[] buttonTypes = null;
            // A firmware difference offers Convert beside Cancel; otherwise the text asks to
            // replace the data, and the second button is default(ButtonType).
            if (ex.FirmwareVersion != null)
            {
                string versionMessage = string.Format("{0} {1}\n{2}", CultureResources.GetString("UPGRADE_NEEDED"), ex.FirmwareVersion, CultureResources.GetString("PERFORM_CONVERSION"));
                panelValue = string.Format("{0}\n\n{1}", panelValue, versionMessage);
                buttonTypes = new ButtonType[] { ButtonType.Cancel, ButtonType.Convert };
            }
            else
            {
                panelValue = string.Format("{0}\n\n{1}.\n{2}", panelValue, CultureResources.GetString("REPLACE_DATA"), CultureResources.GetString("CONTINUE"));
                buttonTypes = new ButtonType[] { ButtonType.Cancel, default(ButtonType) };
            }
            DialogResult result = MsgBox.Show(CultureResources.GetString("WARNING_NAME"), panelValue, SystemIcons.Warning, buttonTypes);
            if (result == DialogResult.Cancel)
            {
                return false;
            }
            // Serial number and language are written only after the user confirms; the firmware
            // version is not stored here but returned through panelFwVer.
            if (ex.SerialNumber != null)
            {
                ChangePanelData("ID_SERIALNO", ex.SerialNumber, panelIndex);
            }
            if (ex.Language != null)
            {
                ChangePanelData("SYO_LANG", ex.Language, panelIndex);

                // Update the language of the current panel
                // it's neccesary update CU2_USER and CU3_USER config device if the language was changed updating a panel
                UpdateCurrentPanelLang(ex.Language.Value);
            }
            if (ex.FirmwareVersion != null)
            {
                panelFwVer = ex.FirmwareVersion;
            }
            return true;
        }

        /// <summary>
        /// Send all data from database to parameterless device
        /// </summary>
        /// <returns></returns>
        private bool SyncDWMaster(bool full)
        {
            // Follows the same validate-first pattern as SyncPanelMaster but with the database as
            // master; full is passed to Synchronize.
            int panelID = GetPanelKey();
            if (!ValidateAllData(panelID, false))
                return false;

            int panelIndex = GetSelectedCBPanelIndex();
            string progDialogTitle = string.Format(CultureResources.GetString("SYNCHRONIZATION_DATABASE_PANEL"), panelIndex);
            try
            {
                activeSystemControl.Synchronize(panelIndex, SynchronizeMaster.Database, null, full);
                return true;
            }
            catch (ProgressDialogException pIEx)
            {
                IncorrectPanelException ex = pIEx.InnerException as IncorrectPanelException;
                IncorrectPanelConfigException exConfig = pIEx.InnerException as IncorrectPanelConfigException;

                if (ex != null)
                {
                    string panelFwVer;
                    if (IncorrectPanelExceptionService(ex, panelIndex, out panelFwVer))
                    {
                        if (panelFwVer != "")
                        {
                            // Convert panel to a new firmware version/select the new language
                            ConvertPanelToVersion(GetSelectedCBPanelIndex(), panelFwVer);
                        }
                        // After an accepted mismatch the retry goes through popup_SyncDWMaster,
                        // which syncs with full false and reloads and refreshes by itself before
                        // true is returned here.
                        popup_SyncDWMaster(null, null);
                        return true;
                    }
                    return false;
                }
                else if (exConfig != null)
                {
                    string message = string.Format("{0}\n{1}", exConfig.Message, CultureResources.GetString("SYNC_READONLY_DATA"));
                    if (MessageBox.Show(this, message,
                        CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0) == DialogResult.OK)
                    {
                        // Resend all the readonly device(s) to panel
                        SyncPanelMaster(false);
                        return true;
                    }
                    return false;
                }
                else
                {
                    ErrorForm.Show(progDialogTitle, pIEx.InnerException);
                    return true;
                }
            }
        }

        private void popup_SyncDWMaster(object s, System.EventArgs e)
        {
            if (SyncDWMaster(false))
            {
                int selectedIndex = GetPanelFilterSelectedIndex();
                GetPanelList(mActiveSystemId);
                SetPanelFilterSelectedIndex(selectedIndex);
                RefreshTreeAfterSynch();
            }
            // The tree is refreshed here whether or not the sync returned true.
            RefreshTreeAfterSynch();
        }

        private void RefreshTreeAfterSynch()
        {
            // The programming tree is reloaded for the active system and selected panel before the
            // active view control is fetched.
            mLeftPanelList.RefreshActiveView(mActiveSystemId,
                    GetSelectedCBPanelIndex(),
                    GetSelectedCBPanelData().DBVersion,
                    TabPageType.programmingTree.ToString());
            string currentMenu = null;
            DeviceMenuControlType menuType = DeviceMenuControlType.TreeView;
            Control curControl = mLeftPanelList.GetActiveViewControl(out currentMenu, out menuType);
            // for Panel node sort changing - need to re-select the main panel node
            if (menuType == DeviceMenuControlType.TreeView)
            {
                TreeViewMS curTreeView = curControl as TreeViewMS;
                // Selecting the first root node, updating the property grid and expanding that
                // node puts the panel node back in focus after the reload; the filters are then
                // checked for the selected panel.
                curTreeView.SelectedNode = curTreeView.Nodes[0];
                UpdatePropGrid(curTreeView);
                curTreeView.Nodes[0].Expand();
                CheckFiltersValidity(GetSelectedCBPanelId());
            }
        }

        private void popup_SyncReport(object s, System.EventArgs e)
        {
            SyncReport();
        }

        private void SyncReport()
        {
            GetActiveTree();
            DateTime now = DateTime.Now;
            string initDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            object nodeTag = GetActiveTree().SelectedNode.Tag;
            // The default name is built from the localized report title, the current time and
            // GlobalData.rptExt, and it is placed in the user's Personal folder.
            string initFileName = BuildFileName(CultureResources.GetString("SYNCHRONIZATION_REPORT_FILENAME_TITLE"), now, GlobalData.rptExt);
            initFileName = initDir + initFileName;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = initFileName;
            dialog.AddExtension = true;
            dialog.DefaultExt = GlobalData.rptExt;
            // For an extension xyz the filter reads "<label> (*.xyz)|*.xyz", matching the
            // extension that AddExtension appends.
            dialog.Filter = string.Format("{0} (*.{1})|*.{1}", CultureResources.GetString("s_reportFile"), GlobalData.rptExt);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The report is written only when the user confirms a file name; Cancel does
                // nothing.
                DoSyncReport(dialog.FileName);
            }
        }
    }
}
