using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml;

using DL500.Api;
using DL500.CommandControl;
using DL500.Config;
using DL500.Utilities;
using DL500GUI.Api;
using DL500GUI.Reflection;
using Template = DL500.Panel.Template;

namespace DL500GUI
{
    internal partial class SystemExplorer : Form, IDBEditor
    {
        #region Initialization

        /// <summary>
        /// Builds the image list, the property grids and one left-hand tab per tree of the menu
        /// tree file, then loads the panel list; selecting the first panel builds the programming
        /// tree.
        /// </summary>
        private void InitForm()
        {
            mSelectedKeyList = new ArrayList();
            mLastSelectedNodes = new ArrayList();

            // Every tree looks its icons up in this list, so it must exist before any tree is built.
            CreateImageList();
            // treeTabControl_DrawItem only runs for owner-drawn tabs.
            treeTabControl.DrawMode = TabDrawMode.OwnerDrawFixed;

            mPropGrids = new PropGridMgr(deviceTabControl, mDbCommand);
            mLeftPanelList = new LeftHandSidePanels(treeTabControl, mTreeBulder);
            mFilterValid = new CndFilterVal(mActiveSystemId, mDbCommand);

            foreach (KeyValuePair<string, MenuTreeData> treeData in mTreeBulder.GetTreeList())
            {
                string pageId = treeData.Key;
                MenuTreeData data = treeData.Value;
                switch (data.ControlType)
                {
                    case DeviceMenuControlType.TreeView:
                        {
                            TreeViewMS tree = new TreeViewMS();
                            tree.Id = pageId;
                            tree.ImageList = GlobalData.imageList;
                            tree.OnContextMenu += new TreeViewMS.DelegateContextMenu(DisplayContextMenu);
                            tree.FunAfterSelect = delegate(object sender, TreeViewEventArgs e) { UpdatePropGrid(tree); };

                            PrgToolStripBuilder toolStripBuilder = new PrgToolStripBuilder();
                            ToolStrip[] toolStrips = toolStripBuilder.BuildToolStrip(new PreformDeviceAction(PerformTreeAction), mDbCommand);
                            mLeftPanelList.AddPanel(tree, toolStrips, data.ControlType, pageId, data.Caption, true, toolStripBuilder);
                            break;
                        }
                    case DeviceMenuControlType.ListView:
                        if (pageId.Equals(TabPageType.eventLog.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            ToolStrip[] toolStrips;
                            mEventLogMgr = new EventLogMgr(this, out toolStrips, mCurrentTypeMaker);
                            mEventListView = mEventLogMgr.CreateEventLogView();
                            mLeftPanelList.AddPanel(mEventListView, toolStrips, data.ControlType, pageId, data.Caption, false, null);
                        }
                        else
                        {
                            UserToolStripBuilder toolStripBuilder = new UserToolStripBuilder();
                            mUserToolStrip = toolStripBuilder;
                            VirtualListView listView = new VirtualListView(this, mPropGrids, pageId, mTreeBulder, toolStripBuilder);
                            ToolStrip[] toolStrips = toolStripBuilder.BuildToolStrip(new PreformDeviceAction(listView.DoAction), mDbCommand);
                            listView.ToolStrip = toolStrips;
                            listView.DeviceCountChangedFun = new DeviceCountChanged(CheckFiltersValidity);
                            mVirualLists.Add(listView);
                            mLeftPanelList.AddPanel(listView, toolStrips, data.ControlType, pageId, data.Caption, true, toolStripBuilder);
                        }
                        break;
                    case DeviceMenuControlType.CommandControl:
                        mCommandControl = new CommandControl();
                        mControlPage = mLeftPanelList.AddPanel(mCommandControl, null, data.ControlType, pageId, data.Caption, false, null);
                        break;
                }
            }

            // The first page is the programming tree; tab switching compares against this id.
            previousPageId = TabPageType.programmingTree.ToString();
            GetPanelList(mActiveSystemId);
        }

        private void SystemExplorer_Load(object sender, EventArgs e)
        {
            Text = string.Format("{0} - {1}", Text, mActiveSystemDescr);
            UpdateActiveStatus();

            TreeViewMS tree = mLeftPanelList.GetViewControl(TabPageType.programmingTree.ToString()) as TreeViewMS;
            // The Shown handler clears the selection, so the panel node is only expanded here.
            if (tree != null && tree.Nodes.Count > 0)
                tree.Nodes[0].Expand();
            CheckFiltersValidity(GetSelectedCBPanelId());
        }

        #endregion

        #region Panels

        /// <summary>
        /// Creates a panel at the first free index of the system from the first built-in template
        /// and selects it. Returns the new panel's index, or -1 when every index is in use.
        /// </summary>
        private int AddNewPanel()
        {
            int index = PropertyBuilder.GetFirstFreePanelIndex(mDbCommand, mActiveSystemId, GlobalData.maxPanelNumber);
            if (index == -1)
                return -1;

            Template.TemplateInfo[] templateList = Template.TemplateInfo.Available();
            DataStoreMgr.UseTemplateToFillDB(mActiveSystemId, index, mDbConn, templateList[0].Source);

            ActiveSystemControl ctl = activeSystemControl;
            if (ctl != null)
                ctl.AddPanel(index);

            mNewAddedPanelIndex = index;
            GetPanelList(mActiveSystemId);
            CheckFiltersValidity(GetSelectedCBPanelId());
            return index;
        }

        /// <summary>
        /// Handles the programming tree's toolstrip: New adds a panel, Filter filters the tree by
        /// the text in param (an empty text shows the whole tree again).
        /// </summary>
        private bool PerformTreeAction(EContextMenuItems actionType, object param, object sender)
        {
            switch (actionType)
            {
                case EContextMenuItems.cmiNew:
                    if (AddNewPanel() == -1)
                    {
                        MessageBox.Show(this, CultureResources.GetString("s_noMoreRec") + " " + GlobalData.maxPanelNumber.ToString(),
                            CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    return true;

                case EContextMenuItems.cmiFilter:
                    TreeViewMS tree = mLeftPanelList.GetViewControl(TabPageType.programmingTree.ToString()) as TreeViewMS;
                    DeviceItemData panel = GetSelectedCBPanelData();
                    if (tree == null || panel == null)
                        return false;

                    mTreeFilterText = param as string;
                    if (string.IsNullOrEmpty(mTreeFilterText))
                    {
                        mLeftPanelList.RefreshActiveView(mActiveSystemId, panel.Index, panel.DBVersion, tree.Id);
                        mPropGrids.RemoveAll();
                        if (tree.Nodes.Count > 0)
                            tree.Nodes[0].Expand();
                    }
                    else
                    {
                        FilterMenuTree(mTreeFilterText, tree);
                    }
                    CheckFiltersValidity(panel.Id);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the filters of the panel that refer to a missing object with the warning bullet.
        /// </summary>
        internal void CheckFiltersValidity(int panelId)
        {
            TreeViewMS tree = mLeftPanelList.GetViewControl(TabPageType.programmingTree.ToString()) as TreeViewMS;
            if (tree == null || panelId == -1)
                return;

            mFilterValid.Refresh(panelId);
            mTreeBulder.ModifyIcons(tree.Nodes, mFilterValid.Validate(), "FilterDev", mDbCommand);
        }

        /// <summary>
        /// Shows whether the system is active, the multi-panel sync button only while it is active
        /// and there is more than one panel, and the firmware status. May be called from a worker
        /// thread.
        /// </summary>
        private void UpdateActiveStatus()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateActiveStatus));
                return;
            }

            bool active = IsSystemActive();
            statusStrip1.Items["activeState"].Text = CultureResources.GetString(active ? "ONLINE_NAME" : "OFFLINE_NAME");
            mainToolStrip.Items["multiSyncPanelBtn"].Visible = active && mPanelList != null && mPanelList.Count > 1;
            UpdateFWVersionStatus(GetSelectedCBPanelIndex());
        }

        /// <summary>
        /// Devices listed in GlobalData.NoMultiEditDevices are edited one at a time only.
        /// </summary>
        private bool NotAllowedToEdit(string devType, int selCount)
        {
            if (selCount <= 1 || devType == null)
                return false;

            foreach (string device in GlobalData.NoMultiEditDevices)
            {
                if (device.Equals(devType, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one field of the panel record; value may be null.
        /// </summary>
        private void ChangePanelData(string field, object value, int panelIndex)
        {
            try
            {
                DbParameter valueParam = mDbCommand.CreateParameter();
                valueParam.ParameterName = "@value";
                valueParam.Value = value ?? DBNull.Value;
                DbParameter systemParam = mDbCommand.CreateParameter();
                systemParam.ParameterName = "@system";
                systemParam.Value = mActiveSystemId;
                DbParameter indexParam = mDbCommand.CreateParameter();
                indexParam.ParameterName = "@index";
                indexParam.Value = panelIndex;
                mDbCommand.Parameters.Add(valueParam);
                mDbCommand.Parameters.Add(systemParam);
                mDbCommand.Parameters.Add(indexParam);

                DBMgr.ModifyData(mDbCommand, string.Format("UPDATE PANELS SET {0} = @value WHERE ID_SYS = @system AND ID_INDEX = @index", field));
            }
            finally
            {
                mDbCommand.Parameters.Clear();
            }
        }

        #endregion

        #region Templates

        /// <summary>
        /// Loads a template file written by ConvertPanelToVersion or popup_SaveAsTemplate (XML,
        /// gzip, ScrambleStream) into the database as the panel with the given index.
        /// </summary>
        private void ReadTemplateFromFileToDB(string filePath, int panelIndex)
        {
            using (Stream stream = File.OpenRead(filePath))
            using (Stream scrambleStream = new ScrambleStream(stream, false))
            using (Stream gzipStream = new GZipStream(scrambleStream, CompressionMode.Decompress))
            using (TextReader reader = new StreamReader(gzipStream))
            {
                Template.Manager manager = new Template.Manager(mDbConn, mActiveSystemId, panelIndex);
                manager.Load(reader, false);
            }
        }

        /// <summary>
        /// Upgrades the panel template in sourcePath (a built-in template, or a template file)
        /// onto the template templateSource, replacing the panel fields in fieldToReplace; the
        /// result takes the database version of fieldToReplace["ID_FIRMWARE"]. Returns the new
        /// template, positioned at its start.
        /// </summary>
        private MemoryStream ConvertTemplate(string sourcePath, string templateSource, Dictionary<string, string> fieldToReplace,
            int panelIndex, bool buildIn, IProgressIndicator progressIndicator)
        {
            int templateVersion = new PanelVersion(fieldToReplace["ID_FIRMWARE"]).Database.Value;
            MemoryStream result = new MemoryStream();

            using (Stream source = buildIn
                ? (Stream)new LoaderStream(sourcePath)
                : new GZipStream(new ScrambleStream(File.OpenRead(sourcePath), false), CompressionMode.Decompress))
            using (XmlWriter writer = XmlWriter.Create(result))
            {
                TemplateUpgrader.Upgrade(templateSource, source, fieldToReplace, writer, templateVersion, progressIndicator);
            }

            result.Position = 0;
            return result;
        }

        #endregion
    }
}
