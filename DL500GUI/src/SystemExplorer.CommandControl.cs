/*
 * Builds the record and location lists shown for one device type of a panel, runs the
 * command-and-control session startup, and handles a few tab and toolbar events along with the
 * form's layout. GetAllDeviceRecords reads stored rows for a panel and turns them into a
 * fixed-length, index-ordered list of records. Session startup happens in three steps.
 * EnableCommadControl sets mStatusFlagsParser. The background worker then opens the session off
 * the UI thread. RunWorkerCompleted reads that parser on the UI thread, hands it to
 * mCommandControl, and clears mCCsessionInitializing, which is the flag treeTabControl_Selecting
 * checks to block tab changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

using DL500.Utilities;
using DL500.Panel.Connection.Synchronization;

using DL500GUI.Reflection;

namespace DL500GUI
{
    partial class SystemExplorer
    {
        public delegate BitVector32 OnAddNewLocationChanged(int iFrom, int iTo, int? startSecond);
        public delegate object[] OnDeviceDataNeeds(int deviceType, Type type);
        public delegate void OnNewRecAdding(Dictionary<int, string> indexesToCreate, int? sourceIndex);
        public delegate void ProgressBarUpdate(double val);
        private delegate IList<SynchronizeReport> SynchronizeReportDelegate(int panelIndex);

        #region Device records

        /// <summary>
        /// Fills DeviceList with one RecordData for each index from 1 to Max, plus an optional
        /// extra zone range. Indexes that have no stored row become blank, disabled placeholders,
        /// so the list length depends on Max and not on the row count. LocationList is built only
        /// when BuildLocationList returns non-null.
        /// </summary>
        private void GetAllDeviceRecords(StatusDeviceData deviceData, int panelId, bool extraZonesCount)
        {
            deviceData.DeviceList = new List<RecordData>();
            string deviceName = Enum.GetName(typeof(ATSDevices), deviceData.Id);

            Dictionary<string, DeviceLocation> locations = BuildLocationList(deviceName, panelId, true);
            if (locations != null)
            {
                deviceData.LocationList = new List<LocationData>();
                // Locations are numbered from 1 in the order the dictionary enumerates them.
                int locationId = 1;
                int dgpCount = 1;

                foreach (KeyValuePair<string, DeviceLocation> location in locations)
                {
                    LocationData locationData = new LocationData();
                    locationData.Id = locationId;
                    locationData.Min = location.Value.startGlobalNo;
                    // Max is inclusive. For example, a start of 10 with 8 items gives the range
                    // 10..17.
                    locationData.Max = location.Value.startGlobalNo + location.Value.itemsCount - 1;

                    if (location.Value.location == ELocation.liDGP)
                    {
                        // Only DGP locations get a second range, and dgpCount advances only for
                        // them. With 8 items, the first DGP gives 240+8+1=249..256 and the second
                        // gives 257..264.
                        locationData.Min2 = 240 + location.Value.itemsCount * dgpCount + 1;
                        locationData.Max2 = locationData.Min2 + location.Value.itemsCount - 1;
                        dgpCount++;
                    }

                    locationData.Name = location.Key;
                    deviceData.LocationList.Add(locationData);
                    locationId++;
                }
            }

            string deviceTypeName;
            int deviceCount;
            mCurrentDeviceParser.GetDeviceData(deviceName, out deviceTypeName, out deviceCount);

            bool isZones = deviceName.Equals(ATSDevices.ZonesDev.ToString(), StringComparison.InvariantCultureIgnoreCase);

            // Zones are fixed at 128 and virtual equipment at 200. Every other device takes its
            // count from the device parser.
            deviceData.Min = 1;
            if (isZones)
                deviceData.Max = 128;
            else if (deviceName.Equals(ATSDevices.VIRTUAL_EQUIPMENT.ToString(), StringComparison.InvariantCultureIgnoreCase))
                deviceData.Max = 200;
            else
                deviceData.Max = deviceCount;

            // The table and column names come from deviceData and the panel id is formatted
            // directly into the SQL text.
            string query = string.Format("SELECT {0}, {1} FROM {2} WHERE ID_PANEL = {3}",
                deviceData.IndexField, deviceData.NameField, deviceData.TableName, panelId);
            List<object[]> rows = DBMgr.GetArray(mDbCommand, query);

            // Trigger devices with no stored rows build their list through CreateTriggersList and
            // return early. DeviceList stays empty here, and LocationList keeps whatever was
            // built above.
            if (deviceData.Id == (int)ATSDevices.TriggerDev && rows.Count == 0)
            {
                CreateTriggersList(deviceData);
                return;
            }

            // Each index scans every row and takes the first whose column 0 matches, so for
            // duplicate indexes the first row wins. The cast requires column 0 to come back as a
            // boxed int. Rows with indexes outside 1..Max are ignored here.
            for (int index = 1; index <= deviceData.Max; index++)
            {
                RecordData record = new RecordData();
                record.Index = index;
                record.Name = "";
                record.Enable = false;
                record.Show = true;

                foreach (object[] row in rows)
                {
                    if (index == (int)row[0])
                    {
                        record.Name = row[1].ToString();
                        record.Enable = true;
                        break;
                    }
                }

                deviceData.DeviceList.Add(record);
            }

            // Zones 129..256 get no records. When requested, indexes 257..368 (112 records) are
            // appended after the first 128, matched against the same rows.
            if (isZones && extraZonesCount)
            {
                for (int index = 257; index <= 368; index++)
                {
                    RecordData record = new RecordData();
                    record.Index = index;
                    record.Name = "";
                    record.Enable = false;
                    record.Show = true;

                    foreach (object[] row in rows)
                    {
                        if (index == (int)row[0])
                        {
                            record.Name = row[1].ToString();
                            record.Enable = true;
                            break;
                        }
                    }

                    deviceData.DeviceList.Add(record);
                }
            }
        }

        #endregion

        #region Command and control

        /// <summary>
        /// Returns true only when an active system control and a selected panel exist, the panel
        /// model has a control definition for its firmware, and XmlStatusFlagsReader parses it
        /// without throwing. Only on success is mStatusFlagsParser replaced.
        /// </summary>
        private bool EnableCommadControl()
        {
            DeviceItemData panelData = GetSelectedCBPanelData();
            if (activeSystemControl == null || panelData == null)
                return false;

            string controlDefinition = DL500.Utilities.Configuration.PanelModelData.ValueOf(panelData.Model).GetControlDefinition(panelData.FwVersion);
            if (controlDefinition == null)
                return false;

            try
            {
                mStatusFlagsParser = new XmlStatusFlagsReader(controlDefinition);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on the worker thread and touches no controls. A null Result means the session
        /// started; a string Result is the error message that the completion handler shows.
        /// </summary>
        private void InitControlBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int panelIndex = (int)e.Argument;
            try
            {
                if (activeSystemControl != null)
                    activeSystemControl.StartCommandAndControl(panelIndex, mCommandControl);

                e.Result = null;
            }
            catch (Exception ex)
            {
                e.Result = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. A start error still continues the setup, but with
        /// controlEnabled false, and syncRequired then stays true, so the status shows
        /// unsynchronized.
        /// </summary>
        private void InitControlBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bool controlEnabled = true;
                bool syncRequired = true;

                if (e.Result != null)
                {
                    controlEnabled = false;
                    MessageBox.Show(e.Result.ToString());
                }
                else
                {
                    ISynchronizationRequiredCheck syncCheck = activeSystemControl.BeginControl<ISynchronizationRequiredCheck>(GetSelectedCBPanelIndex(), (int[])null);
                    // When the check returns null, the configuration is treated as needing
                    // synchronization.
                    syncRequired = syncCheck.Check(mDbConn) ?? true;

                    IUserInfo userInfo = activeSystemControl.BeginControl<IUserInfo>(GetSelectedCBPanelIndex(), (int[])null);
                    UpdateLoggedUserName(userInfo.Name);
                }

                // When no system control is active, a fixed default time zone is used instead of
                // asking the panel.
                mControlTypes = new Types();
                if (activeSystemControl != null)
                    mControlTypes.AtsTimeZone = activeSystemControl.GetPanelTimeZone(GetSelectedCBPanelIndex());
                else
                    mControlTypes.AtsTimeZone = new AtsTimeZoneInfo(1, 3, 4, 9, 4);

                // The event enum types are looked up by name from the current type maker, so these
                // names must exist in its definitions.
                mControlTypes.EventTypeEnum = mCurrentTypeMaker.GetDefType("EventType");
                mControlTypes.EventSourceEnum = mCurrentTypeMaker.GetDefType("EventSources");
                mControlTypes.EventCategoryEnum = mCurrentTypeMaker.GetDefType("PanelEventCategory");
                mControlTypes.EventDetailEnum = mCurrentTypeMaker.GetDefType("EventTypeDetails");
                mControlTypes.EventDetailTypes = eventDetailTypes;

                mLeftPanelList.MainViewPanel(TabPageType.commandControl.ToString());

                // The status-strip items are found by the Name values set in InitializeComponent.
                if (!syncRequired)
                {
                    statusStrip1.Items["synchronized"].Text = DL500.Config.CultureResources.GetString("CONFIG_SYNCHRONIZED");
                    statusStrip1.Items["synchronized"].Image = SystemIcons.Information.ToBitmap();
                }
                else
                {
                    statusStrip1.Items["synchronized"].Text = DL500.Config.CultureResources.GetString("CONFIG_UNSYNCHRONIZED");
                    statusStrip1.Items["synchronized"].Image = SystemIcons.Exclamation.ToBitmap();
                }

                mCommandControl.InitControl(mStatusFlagsParser.GetSatusList, activeSystemControl, GetSelectedCBPanelIndex(),
                    mControlTypes, controlEnabled, new PanelVersion(GetSelectedCBPanelData().FwVersion));
                // This callback lets the command control update the logged-user label later.
                mCommandControl.LogUserName = UpdateLoggedUserName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The flag is cleared even when setup throws, so tab selection is never left
                // blocked.
                mCCsessionInitializing = false;
            }
        }

        /// <summary>
        /// An empty name clears the label. Any other name is shown after a localized prefix.
        /// </summary>
        private void UpdateLoggedUserName(string userName)
        {
            if (userName.Equals(string.Empty, StringComparison.CurrentCultureIgnoreCase))
            {
                statusStrip1.Items["user"].Text = string.Empty;
                return;
            }

            statusStrip1.Items["user"].Text = string.Format("{0}: {1}", DL500.Config.CultureResources.GetString("LOGGED_USER"), userName);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Disabled tab pages are painted in grey text, while enabled pages keep their own fore
        /// colour.
        /// </summary>
        private void treeTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage page = treeTabControl.TabPages[e.Index];
            Color textColor = page.Enabled ? page.ForeColor : SystemColors.GrayText;

            using (SolidBrush brush = new SolidBrush(textColor))
            {
                e.Graphics.DrawString(page.Text, page.Font, brush, e.Bounds);
            }
        }

        /// <summary>
        /// Reads the configuration version with a scalar query on the open connection before the
        /// compare dialog is built. The dialog is disposed when the using block ends.
        /// </summary>
        private void toolStripButtonCompare_Click(object sender, EventArgs e)
        {
            int configVersion;
            using (DbCommand command = mDbConn.CreateCommand())
            {
                command.CommandText = "SELECT VERSION FROM CONFIG";
                configVersion = Convert.ToInt32(command.ExecuteScalar());
            }

            using (CompareTemplatesDialog dialog = new CompareTemplatesDialog(configVersion))
            {
                DeviceItemData panelData = GetSelectedCBPanelData();
                if (panelData != null)
                {
                    DL500.Panel.Template.Manager manager = new DL500.Panel.Template.Manager(mDbConn, mActiveSystemId, panelData.Index);
                    // A null or empty serial number is shown as localized "missing" text.
                    string serialNo = (panelData.SerialNo ?? string.Empty).Length > 0
                        ? panelData.SerialNo
                        : DL500.Config.CultureResources.GetString("CTR_MISSING");
                    string panelInfo = DL500.Config.CultureResources.Format("CTD_CURRENT_PANEL_INFO", new object[] { panelData.Model, serialNo });
                    dialog.Compare(this, manager, panelInfo);
                }
                else
                {
                    // With no panel selected, the dialog runs without a template manager or panel
                    // info.
                    dialog.Compare(this);
                }
            }
        }

        /// <summary>
        /// Cancels any tab switch while the command-and-control session is still starting.
        /// </summary>
        private void treeTabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (mCCsessionInitializing)
                e.Cancel = true;
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer component container, which owns the timer, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies localized resources and wires the event handlers. The Name
        /// values "synchronized" and "user" are the keys that the status-strip lookups above depend
        /// on, and InitControlBackgroundWorker is bound here to the DoWork and completion handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemExplorer));
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.activeState = new System.Windows.Forms.ToolStripStatusLabel();
            this.fwVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.synchronized = new System.Windows.Forms.ToolStripStatusLabel();
            this.user = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel4 = new System.Windows.Forms.Panel();
            this.treeTabControl = new System.Windows.Forms.TabControl();
            this.deviceTabControl = new System.Windows.Forms.TabControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.panelLabel = new System.Windows.Forms.ToolStripLabel();
            this.panelComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.multiSyncPanelBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCompare = new System.Windows.Forms.ToolStripButton();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.InitControlBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.statusStrip1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activeState,
            this.fwVersion,
            this.synchronized,
            this.user});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // activeState
            // 
            resources.ApplyResources(this.activeState, "activeState");
            this.activeState.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.activeState.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.activeState.Name = "activeState";
            // 
            // fwVersion
            // 
            resources.ApplyResources(this.fwVersion, "fwVersion");
            this.fwVersion.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.fwVersion.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.fwVersion.Name = "fwVersion";
            // 
            // synchronized
            // 
            this.synchronized.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.synchronized.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.synchronized.Name = "synchronized";
            resources.ApplyResources(this.synchronized, "synchronized");
            // 
            // user
            // 
            this.user.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.user.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.user.Name = "user";
            resources.ApplyResources(this.user, "user");
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.panel4);
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.splitContainer1.Panel2.Controls.Add(this.deviceTabControl);
            this.splitContainer1.TabStop = false;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.treeTabControl);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // treeTabControl
            // 
            resources.ApplyResources(this.treeTabControl, "treeTabControl");
            this.treeTabControl.Name = "treeTabControl";
            this.treeTabControl.SelectedIndex = 0;
            this.treeTabControl.TabStop = false;
            this.treeTabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.treeTabControl_Selecting);
            this.treeTabControl.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.treeTabControl_DrawItem);
            this.treeTabControl.Resize += new System.EventHandler(this.treeTabControl_Resize);
            this.treeTabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl2_SelectedIndexChanged);
            // 
            // deviceTabControl
            // 
            resources.ApplyResources(this.deviceTabControl, "deviceTabControl");
            this.deviceTabControl.Name = "deviceTabControl";
            this.deviceTabControl.SelectedIndex = 0;
            this.deviceTabControl.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.mainToolStrip);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // mainToolStrip
            // 
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.panelLabel,
            this.panelComboBox,
            this.multiSyncPanelBtn,
            this.toolStripButtonCompare});
            this.mainToolStrip.Name = "mainToolStrip";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // panelLabel
            // 
            this.panelLabel.Name = "panelLabel";
            resources.ApplyResources(this.panelLabel, "panelLabel");
            // 
            // panelComboBox
            // 
            this.panelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.panelComboBox.Name = "panelComboBox";
            resources.ApplyResources(this.panelComboBox, "panelComboBox");
            this.panelComboBox.SelectedIndexChanged += new System.EventHandler(this.panelComboBox_SelectedIndexChanged);
            // 
            // multiSyncPanelBtn
            // 
            this.multiSyncPanelBtn.BackColor = System.Drawing.SystemColors.Control;
            this.multiSyncPanelBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.multiSyncPanelBtn, "multiSyncPanelBtn");
            this.multiSyncPanelBtn.Name = "multiSyncPanelBtn";
            this.multiSyncPanelBtn.Click += new System.EventHandler(this.toolStripButton1_Click_1);
            // 
            // toolStripButtonCompare
            // 
            this.toolStripButtonCompare.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonCompare.Image = Properties.Resources.compare;
            resources.ApplyResources(this.toolStripButtonCompare, "toolStripButtonCompare");
            this.toolStripButtonCompare.Name = "toolStripButtonCompare";
            this.toolStripButtonCompare.Click += new System.EventHandler(this.toolStripButtonCompare_Click);
            // 
            // InitControlBackgroundWorker
            // 
            this.InitControlBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.InitControlBackgroundWorker_DoWork);
            this.InitControlBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.InitControlBackgroundWorker_RunWorkerCompleted);
            // 
            // SystemExplorer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "SystemExplorer";
            this.Load += new System.EventHandler(this.SystemExplorer_Load);
            this.Shown += new System.EventHandler(this.SystemExplorer_Shown);
            this.Activated += new System.EventHandler(this.SystemExplorer_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SystemExplorer_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SystemExplorer_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SystemExplorer_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
