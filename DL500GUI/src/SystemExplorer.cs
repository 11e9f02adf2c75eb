/*
 * Provides the window through which a host application edits the panels of one system held in a
 * database, and exposes it to the host through IDBEditor. The constructor opens a connection and a
 * shared command that stay open until IDBEditor.Close. The host then calls ShowEditor, and may
 * call ActivateSystem to attach a single live ActiveSystemControl. That control is kept in one
 * field swapped with Interlocked, so a second activation fails and a stale control's closing
 * notice is ignored. CreateOnlinePanel builds a panel record from a template, then connects and
 * synchronizes it, deleting the record again if a step throws. ConvertPanelToVersion backs a panel
 * up to a file, deletes it and rebuilds it from a converted template, reloading the backup when
 * conversion yields nothing or fails.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;

using DL500.CommandControl;
using DL500.Utilities;
using DL500.Panel.Connection;
using System.IO;
using System.IO.Compression;
using DL500GUI.Api;
using DL500.DB;
using DL500.Api;

using System.Data;
using System.Threading;
using System.Globalization;

using DL500.Config;
using Template = DL500.Panel.Template;
using GlobalData = DL500GUI.Reflection.GlobalData;


namespace DL500GUI
{
    #region SystemExplorer

    internal partial class SystemExplorer : System.Windows.Forms.Form, DL500.Api.IDBEditor
    {
        #region Elements

        private PropGridMgr mPropGrids;
        private ArrayList mSelectedKeyList;
        private ArrayList mLastSelectedNodes;
        /// <summary>
        /// Id of the SYSTEMS row this form edits; fixed at construction and passed to the panel
        /// queries, record helpers and the live control.
        /// </summary>
        private int mActiveSystemId;
        /// <summary>
        /// Name read once from the SYSTEMS table in the constructor.
        /// </summary>
        private string mActiveSystemDescr;
        private CndFilterVal mFilterValid;
        private int mSplitDistance;
        /// <summary>
        /// May be null: ShowEditor checks it before passing on the operator name, while
        /// ConvertPanelToVersion uses it directly to clear a panel's events.
        /// </summary>
        private EventLogMgr mEventLogMgr;
        private List<VirtualListView> mVirualLists = new List<VirtualListView>();
        private ListView mEventListView;
        /// <summary>
        /// Holds the left-hand views; looked up by TabPageType name to reach the programming tree,
        /// and refreshed after a panel is created or converted.
        /// </summary>
        private LeftHandSidePanels mLeftPanelList;
        /// <summary>
        /// Index of the panel most recently rebuilt by ConvertPanelToVersion; starts at -1.
        /// </summary>
        private int mNewAddedPanelIndex = -1;
        /// <summary>
        /// Current text filter of the menu tree; when non-empty it is reapplied after a conversion
        /// refreshes the tree.
        /// </summary>
        private string mTreeFilterText;
        private ToolStripBuilder mUserToolStrip;
        /// <summary>
        /// Set by ShowEditor from the host's user name.
        /// </summary>
        private string mCurrentOperatorName;
        
        /// <summary>
        /// Opened in the constructor and held for the life of the form until IDBEditor.Close closes
        /// it; the live control and the template managers are given this same connection.
        /// </summary>
        public DbConnection mDbConn;
        /// <summary>
        /// Single command made from mDbConn and shared by the tree builder and the panel and record
        /// helpers.
        /// </summary>
        public DbCommand mDbCommand;
        private CommandControl mCommandControl;
        public DeviceTreeBuilder mTreeBulder;
        /// <summary>
        /// The one live control created by ActivateSystem, or null. It becomes non-null only
        /// through Interlocked.CompareExchange against null, and is cleared by Close or by the
        /// control's own handler, so callers copy it to a local before use.
        /// </summary>
        private ActiveSystemControl activeSystemControl;
        public DL500.Utilities.Configuration.PanelModel  mCurrentPanelModel;
        private int mCurrentPanelDbVer;
        public XmlPropertyParser mCurrentDeviceParser;
        private XmlStatusFlagsReader mStatusFlagsParser;
        public TypeMaker mCurrentTypeMaker;
        /// <summary>
        /// Panels of the active system as DeviceItemData items; ConvertPanelToVersion finds the
        /// panel to convert here by its Index.
        /// </summary>
        private ArrayList mPanelList;
        private bool mAfterInit = false;
        private string previousPageId = null;
        private EventDetailsEnumTypes eventDetailTypes;
        private System.Windows.Forms.TabPage mControlPage;
        private DL500.Utilities.Types mControlTypes;
        private bool mCCsessionInitializing = false;
        public DGPSensor fobDataCash;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.TabControl treeTabControl;
        private System.Windows.Forms.TabControl deviceTabControl;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.ToolStripStatusLabel activeState;
        private System.Windows.Forms.ToolStripStatusLabel fwVersion;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.ToolStripLabel panelLabel;
        private System.Windows.Forms.ToolStripComboBox panelComboBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton multiSyncPanelBtn;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.BackgroundWorker InitControlBackgroundWorker;
        private System.Windows.Forms.ToolStripStatusLabel synchronized;
        private System.Windows.Forms.ToolStripButton toolStripButtonCompare;
        private System.Windows.Forms.ToolStripStatusLabel user;

        #endregion


        #region Constructor
        /// <summary>
        /// Builds the editor for one system. The tree builder needs the command, so the connection
        /// is opened and the command made before it; the system name is read over a separate
        /// short-lived connection before InitForm runs.
        /// </summary>
        internal SystemExplorer(IDBProvider dbProvider, int systemId)
        {
            InitializeComponent();
            eventDetailTypes = new EventDetailsEnumTypes();
            mDbConn = dbProvider.CreateConnection();
            mDbConn.Open();
            mDbCommand = mDbConn.CreateCommand();

            mTreeBulder = new DeviceTreeBuilder(
                GlobalData.mXmlMenuTreeParser, mDbCommand);

            mActiveSystemId = systemId;
            mActiveSystemDescr = SelectSystemDescription(dbProvider, systemId);
            InitForm();

            // Help opens as a topic of this help file, and the keyword set below names the topic
            // page inside it.
            helpProvider1.HelpNamespace = GetHelpFilePath();
            helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
            helpProvider1.SetHelpKeyword(this, "html/Advisor_Advanced_Downloader_interface.htm");
        }
        #endregion Constructor


        #region IDBEditor members

        /// <summary>
        /// Closes the form first, then the shared connection, then the live control. The field is
        /// cleared before the control is closed, so if the control's handler runs during its close,
        /// its compare-exchange finds no match and the status is not refreshed again.
        /// </summary>
        void IDBEditor.Close()
        {
            this.Close();
            mDbConn.Close();
            IActiveSystemControl tmp = activeSystemControl;
            activeSystemControl = null;
            if (tmp != null) tmp.Close();
        }

        /// <summary>
        /// Applies the host's security rights and encryption key to the shared GlobalData before
        /// showing the form modally; ShowDialog blocks until the form closes.
        /// </summary>
        void IDBEditor.ShowEditor(string userName, ISecurityMenuValue securityMenu, IEncryptionKeyChanged encryptionKey)
        {
            GlobalData.mSecurityRights.SetSecurityRights(securityMenu);
            GlobalData.encryptionKey = encryptionKey;
            mCurrentOperatorName = userName;

            if (mEventLogMgr != null) mEventLogMgr.SetOperatorName = userName;
            this.ShowDialog();
        }

        void IDBEditor.RefreshEditor()
        {
            RefreshTreeAfterSynch();
        }

        /// <summary>
        /// Only one live control may exist. The early check refuses quickly, and the
        /// compare-exchange below settles a race between two callers: the first to store its
        /// control wins and the other throws.
        /// </summary>
        IActiveSystemControl IDBEditor.ActivateSystem(IApplicationControl control)
        {
            if (activeSystemControl != null)
            {
                throw new Exception(CultureResources.GetString("SYSTEM_ALREADY_ACTIVE"));
            }
            // Runs when a live control reports that it has finished. It clears the field only if
            // the field still holds that same sender, so a notice from a control already replaced
            // or cleared changes nothing; the status is refreshed only when this call did the
            // clearing.
            EventHandler handler = delegate(object sender, EventArgs ea)
            {
                if (sender == Interlocked.CompareExchange<ActiveSystemControl>(ref activeSystemControl, null, sender as ActiveSystemControl))
                {
                    OnActiveStateChanged();
                }
            };

            ActiveSystemControl control2 = new ActiveSystemControl(mDbConn, mActiveSystemId,
                control, handler, new MigrationRequiredDelegate(IncorrectPanelExceptionService));

            // Stores control2 only if the field is still null; control3 receives the value the
            // field held, so a non-null result means another control got there first.
            ActiveSystemControl control3 =
                Interlocked.CompareExchange<ActiveSystemControl>(
                    ref activeSystemControl, control2, null);

            // The second test also refuses the case where the field changed again between the
            // exchange and this check.
            if (control3 != null || activeSystemControl != control2)
            {
                throw new Exception(CultureResources.GetString("SYSTEM_ALREADY_ACTIVE"));
            }

            OnActiveStateChanged();
            // From here on, the firmware-version status follows the control's per-panel state
            // events.
            control2.OnPanelStateChanged += new EventHandler<PanelStateChangedEventArgs>(systemControl_OnPanelStateChanged);
            return control2;
        }

        private void RestoreTitanUser(int panel)
        {
            // Copying the field to a local keeps a concurrent clear from turning it null between
            // the test and the call.
            ActiveSystemControl tmp = activeSystemControl;
            if (tmp != null)
                tmp.RestoreInitialUser(panel);
        }

        int IDBEditor.CreatePanel()
        {
            return AddNewPanel();
        }

        /// <summary>
        /// Returns the new panel's index, or -1 when no index is free or any step fails. The record
        /// is written from a template first and then registered with the live control, which must
        /// exist. With performSynchronization the installer PIN is set, the panel connected and
        /// synchronized with the database as master; otherwise only the record is created.
        /// </summary>
        int IDBEditor.CreateOnlinePanel(IDeviceDiscoveryData info, object connection,
            string installerPinCode, int timeout, int retries,
            IProgressIndicator progress, Boolean performSynchronization)
        {
            int panelIndex = -1;
            Boolean firstException = false;

            panelIndex = CreateDummyPanel(info);
            if (panelIndex == -1) return -1;

            ActiveSystemControl ctl = activeSystemControl;
            if (ctl == null)
            {
                throw new InvalidOperationException(CultureResources.GetString("SYSTEM_ALREADY_ACTIVE"));
            }
            ctl.AddPanel(panelIndex);
            try
            {
                if (performSynchronization)
                {
                    ctl.SetUser(panelIndex, installerPinCode);
                    ctl.Connect(panelIndex, connection, timeout, retries);
                    // A false result is turned into an exception so that the same cleanup as for a
                    // failure runs.
                    if (!ctl.Synchronize(panelIndex, SynchronizeMaster.Database, progress, true))
                    {
                        throw new Exception(CultureResources.GetString("OPERATION_CANCELED"));
                    }
                }
                GetPanelList(mActiveSystemId);
                return panelIndex;
            }
            catch (Exception)
            {
                // Undoes the steps in reverse: disconnect, unregister from the live control, then
                // delete the record CreateDummyPanel wrote. firstException keeps the finally block
                // from disconnecting again and refreshing a view of the deleted panel.
                ctl.Disconnect(panelIndex);
                ctl.RemovePanel(panelIndex);
                firstException = true;
                DataStoreMgr.DeletePanelRec(panelIndex, mActiveSystemId, mDbCommand);
                return -1;
            }
            finally
            {
                // This block also runs after the try's return, so on success the panel is
                // disconnected after synchronization and the programming-tree view is refreshed
                // for it.
                if (!firstException)
                {
                    if (performSynchronization)
                        ctl.Disconnect(panelIndex);

                    mLeftPanelList.RefreshActiveView(mActiveSystemId, panelIndex, GetSelectedCBPanelData().DBVersion, ((DL500GUI.Reflection.TabPageType.programmingTree)).ToString());
                }
                
            }
        }

        void IDBEditor.Convert(int panel, string firmwareVer)
        {
            ConvertPanelToVersion(panel, firmwareVer);
        }

        /// <summary>
        /// Single throws unless exactly one panel in mPanelList has this index. After the record is
        /// deleted, the error paths and the empty-result path reload the backup file, so a handled
        /// failure leaves the panel at its old firmware rather than missing.
        /// </summary>
        public void ConvertPanelToVersion(int panelIndex, string firmwareVer)
        {
            // The panel given is converted, whichever one the combo box shows. A firmware that its
            // model's definitions cannot load is refused to the caller before anything changes.
            DeviceItemData panelData = mPanelList.Cast<DeviceItemData>().Single(item => item.Index == panelIndex);
            string model = panelData.Model.ToString();
            try
            {
                DL500.Utilities.Configuration.PanelModelData.ValueOf(model).GetEntitiesDefinition(firmwareVer);
            }
            catch (Exception)
            {
                throw new NotSupportedPanelException(model, firmwareVer);
            }
            String filePath = "";
            bool panelDeleted = false;
            try
            {
                // The cast expects the programming-tree view to be a TreeViewMS; a null view skips
                // the tree refresh further down.
                Control ctrl = mLeftPanelList.GetViewControl(DL500GUI.Reflection.TabPageType.programmingTree.ToString());
                TreeViewMS tree = (TreeViewMS)ctrl;
                // This manager is bound to the panel as it stands before deletion and is used only
                // to write the backup.
                Template.Manager manager = new Template.Manager(mDbConn, mActiveSystemId, panelIndex);

                // The SYO_DEFAULTS value is used as a position among the templates of the panel's
                // model. For example, a value of 1 picks the second matching template in the order
                // TemplateInfo.Available returns them.
                String sqlString = string.Format("SELECT SYO_DEFAULTS FROM PANELS WHERE ID_PANEL = {0}", panelData.Id);
                ArrayList res = DBMgr.GetSingleValuesArray(mDbCommand, sqlString);
                Int32 selIndex = Convert.ToInt32(res[0]);
                String fName = BuildFileName("PanelTemplate", System.DateTime.Now, GlobalData.templateExt);

                // The backup goes to the user's Personal folder under a name built from the
                // current time. filePath is set before the file exists, so the progress-dialog
                // error path can tell that a backup was started.
                filePath = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal), fName);

                // Text passes through gzip, then the scramble stream, then the file. The using
                // blocks dispose the innermost stream first, so the writer and gzip flush before
                // the lower streams close, and the file is complete only once this block ends.
                using (Stream stream = File.Create(filePath))
                using (Stream scrambleStream = new DL500.Utilities.ScrambleStream(stream, false))
                using (Stream gzipStream = new GZipStream(scrambleStream, CompressionMode.Compress))
                using (TextWriter writer = new StreamWriter(gzipStream))
                {
                    manager.Save(writer);
                }

                // The panel's events are cleared from the log before its record is deleted.
                // panelDeleted marks the point from which a failure must reload the backup.
                mEventLogMgr.RemoveAllEventsFromLog(panelData.Id, true);

                DataStoreMgr.DeletePanelRec(panelIndex, mActiveSystemId, mDbCommand);
                panelDeleted = true;

                MemoryStream memStream = null;

                // These replacements are handed to ConvertTemplate: the model stays the panel's
                // own, and the firmware becomes firmwareVer.
                Dictionary<string, string> fieldToReplace = new Dictionary<string, string>();
                fieldToReplace.Add("ID_MODEL", panelData.Model.ToString());
                fieldToReplace.Add("ID_FIRMWARE", firmwareVer);

                // Same filter as CreateDummyPanel: only templates of the panel's model, in
                // Available order, so selIndex indexes this filtered array.
                Template.TemplateInfo[] templateList = Array.FindAll<Template.TemplateInfo>(Template.TemplateInfo.Available(),
                delegate(Template.TemplateInfo o)
                {
                    return panelData.Model.ToString().Equals(o.Model);
                });

                string templatePath = templateList[selIndex].Source;

                // The conversion runs inside the progress dialog; memStream stays null if it
                // produces nothing, and the backup is then reloaded before the method returns.
                ProgressStartDelegate action = delegate(IProgressIndicator pi)
                {
                    memStream = ConvertTemplate(filePath, templatePath, fieldToReplace, panelIndex, false, pi);
                };

                ProgressDialog.Run(CultureResources.GetString("CONVERTING_TEMPLATE"), action);

                if (memStream == null)
                {
                    // Reloads the backup, lets the live control reread the panel and rebuilds the
                    // panel list, leaving the panel at its old firmware.
                    ReadTemplateFromFileToDB(filePath, panelIndex);
                    ActiveSystemControl backupCtl = activeSystemControl;
                    if (backupCtl != null) backupCtl.RefreshPanel(panelIndex);
                    GetPanelList(mActiveSystemId);
                    return;
                }
                using (TextReader reader = new StreamReader(memStream))
                {
                    // A fresh manager for the same index loads the converted text into the slot
                    // emptied by the deletion above.
                    Template.Manager newManager = new DL500.Panel.Template.Manager(mDbConn, mActiveSystemId, panelIndex);
                    newManager.Load(reader, false);
                }
                // The panel exists again from here, so a later failure no longer reloads the
                // backup.
                panelDeleted = false;

                ActiveSystemControl systemCtl = activeSystemControl;
                if (systemCtl != null) systemCtl.RefreshPanel(panelIndex);
                if (tree != null)
                {
                    // Repainting is suspended while the view is rebuilt and the text filter
                    // reapplied, and resumed by EndUpdate afterwards.
                    tree.BeginUpdate();

                    Cursor.Current = Cursors.WaitCursor;
                    if (mCurrentTypeMaker != null)
                    {
                        mLeftPanelList.RefreshActiveView(mActiveSystemId, panelIndex, GetSelectedCBPanelData().DBVersion, null);
                    }
                    if (mTreeFilterText != null && mTreeFilterText.Length > 0)
                    {
                        this.FilterMenuTree(mTreeFilterText, tree);
                    }
                    CheckFiltersValidity(GetSelectedCBPanelId());
                    Cursor.Current = Cursors.Default;
                    tree.EndUpdate();
                }
                mNewAddedPanelIndex = panelIndex;

                GetPanelList(mActiveSystemId);
            }
            catch (ProgressDialogException)
            {
                // Raised through the progress dialog during conversion; when a backup path was
                // set, the backup is reloaded and the views are refreshed.
                if (filePath != string.Empty)
                {
                    ReadTemplateFromFileToDB(filePath, panelIndex);
                    ActiveSystemControl systemCtl = activeSystemControl;
                    if (systemCtl != null) systemCtl.RefreshPanel(panelIndex);
                    GetPanelList(mActiveSystemId);
                    if (mCurrentTypeMaker != null)
                    {
                        mLeftPanelList.RefreshActiveView(mActiveSystemId, panelIndex, GetSelectedCBPanelData().DBVersion, null);
                    }
                }
            }
            catch (Exception exc)
            {
                // Other errors are shown to the user rather than passed on; the backup is reloaded
                // only while the record is deleted and not yet replaced.
                MessageBox.Show(exc.Message);
                if (panelDeleted)
                {
                    ReadTemplateFromFileToDB(filePath, panelIndex);
                    ActiveSystemControl systemCtl = activeSystemControl;
                    if (systemCtl != null) systemCtl.RefreshPanel(panelIndex);
                    GetPanelList(mActiveSystemId);
                }
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Takes the first free panel index found against GlobalData.maxPanelNumber and fills it
        /// from the first template whose model equals the discovered device's model, then stores
        /// the reported firmware version and language. Returns -1 and writes nothing when no index
        /// is free.
        /// </summary>
        private int CreateDummyPanel(IDeviceDiscoveryData info)
        {
            Template.TemplateInfo[] templateList = Template.TemplateInfo.Available();
            int index = PropertyBuilder.GetFirstFreePanelIndex(mDbCommand, mActiveSystemId, GlobalData.maxPanelNumber);
            if (index > -1)
            {
                templateList = Array.FindAll<Template.TemplateInfo>(templateList,
                delegate(Template.TemplateInfo o)
                {
                    return info.Model.Equals(o.Model);
                });
                DataStoreMgr.UseTemplateToFillDB(mActiveSystemId, index, mDbConn, templateList[0].Source);
                Utils.SetPanelFirmwareVer(mActiveSystemId, index, info.Version, mDbCommand);
                Utils.SetPanelLang(mActiveSystemId, index, info.Language, mDbCommand);
            }
            return index;
        }

        private static string SelectSystemDescription(IDBProvider dbProvider, int systemId)
        {
            // Reads the system's name over a connection of its own, which is closed on return. The
            // id is formatted with the invariant culture. If no row matches, ExecuteScalar gives
            // null and Convert.ToString returns an empty string rather than throwing.
            using (DbConnection connection = dbProvider.CreateConnection())
            {
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(CultureInfo.InvariantCulture,
                        "SELECT ID_NAME FROM SYSTEMS WHERE ID_SYS={0}", systemId);
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
        }

        #endregion

        #region Methods

       

        #region ActiveSystem handlers
        private void OnActiveStateChanged()
        {
            UpdateActiveStatus();
        }

        private void systemControl_OnPanelStateChanged(object sender, PanelStateChangedEventArgs ea)
        {
            // Events may arrive on another thread. Invoke re-enters this handler on the UI thread
            // and waits for it, so the label is only touched from the thread that owns it.
            if (InvokeRequired)
            {
                Invoke(new EventHandler<PanelStateChangedEventArgs>(systemControl_OnPanelStateChanged),
                    new object[] { sender, ea });
            }
            else
            {
                UpdateFWVersionStatus(ea.PanelIndex);
            }
        }

        /// <summary>
        /// A panel index of -1 clears the label. Otherwise the live control's version for the panel
        /// decides the text: with no control or no version the offline text is shown, and a version
        /// string v shows the online text, a comma and v.
        /// </summary>
        private void UpdateFWVersionStatus(int panelIndex)
        {
            if (panelIndex == -1)
            {
                statusStrip1.Items["fwVersion"].Text = "";
                return;
            }
            string tmp = null;
            if (activeSystemControl != null)
            {
                tmp = activeSystemControl.GetPanelVersion(panelIndex);
            }
            if (tmp == null)
            {
                tmp = CultureResources.GetString("OFFLINE_NAME");
            }
            else
            {
                tmp = CultureResources.GetString("ONLINE_NAME") + ", " + tmp;
            }
            statusStrip1.Items["fwVersion"].Text = tmp;
        }

        #endregion ActiveSystem handlers


        /// <summary>
        /// Replaces GlobalData.imageList with a new list of bitmaps read from embedded resources,
        /// which are located relative to this form's type and stored under string keys. A missing
        /// resource makes the Bitmap constructor throw.
        /// </summary>
        private void CreateImageList()
        {
            GlobalData.imageList = new ImageList();

            GlobalData.imageList.Images.Add("empty", new Bitmap(this.GetType(), "Resources.empty.gif"));

            GlobalData.imageList.Images.Add("areasDev", new Bitmap(GetType(), "Resources.area.gif"));
            GlobalData.imageList.Images.Add("CSDev", new Bitmap(GetType(), "Resources.central-station.gif"));
            GlobalData.imageList.Images.Add("PathOptDev", new Bitmap(GetType(), "Resources.communication.gif"));
            GlobalData.imageList.Images.Add("Devices", new Bitmap(GetType(), "Resources.devices.gif"));
            GlobalData.imageList.Images.Add("dgpDev", new Bitmap(GetType(), "Resources.dgp.gif"));
            GlobalData.imageList.Images.Add("FilterDev", new Bitmap(GetType(), "Resources.filter.gif"));
            GlobalData.imageList.Images.Add("OutputDev", new Bitmap(GetType(), "Resources.outputs.gif"));
            GlobalData.imageList.Images.Add("panelDev", new Bitmap(GetType(), "Resources.panel.gif"));
            GlobalData.imageList.Images.Add("PCConnDev", new Bitmap(GetType(), "Resources.pc-connection.gif"));
            GlobalData.imageList.Images.Add("RasDev", new Bitmap(GetType(), "Resources.ras.gif"));
            GlobalData.imageList.Images.Add("UserGrpDev", new Bitmap(GetType(), "Resources.user-group.gif"));
            GlobalData.imageList.Images.Add("userDev", new Bitmap(GetType(), "Resources.user.gif"));
            GlobalData.imageList.Images.Add("ZonesDev", new Bitmap(GetType(), "Resources.zone.gif"));
            GlobalData.imageList.Images.Add("SiaEventsDev", new Bitmap(GetType(), "Resources.events.gif"));
            GlobalData.imageList.Images.Add("Folder", new Bitmap(GetType(), "Resources.folder.gif"));
            GlobalData.imageList.Images.Add("Bullet", new Bitmap(GetType(), "Resources.bullet.gif"));
            // userExtDev shares the panel image.
            GlobalData.imageList.Images.Add("userExtDev", new Bitmap(GetType(), "Resources.panel.gif"));
            GlobalData.imageList.Images.Add("BulletWarning", new Bitmap(GetType(), "Resources.warning.gif"));
            GlobalData.imageList.Images.Add("left", new Bitmap(GetType(), "Resources.left.gif"));
            GlobalData.imageList.Images.Add("leftAll", new Bitmap(GetType(), "Resources.left_all.gif"));
            GlobalData.imageList.Images.Add("right", new Bitmap(GetType(), "Resources.right.gif"));
            GlobalData.imageList.Images.Add("rightAll", new Bitmap(GetType(), "Resources.right_all.gif"));
            GlobalData.imageList.Images.Add("new_first", new Bitmap(GetType(), "Resources.new_first.gif"));
            GlobalData.imageList.Images.Add("new_multiple", new Bitmap(GetType(), "Resources.new_multiple.gif"));
            GlobalData.imageList.Images.Add("new_selected", new Bitmap(GetType(), "Resources.new_selected.gif"));
            GlobalData.imageList.Images.Add("filter_color", new Bitmap(GetType(), "Resources.filter_color.gif"));
            GlobalData.imageList.Images.Add("no_filter_color", new Bitmap(GetType(), "Resources.no_filter_color.gif"));
            GlobalData.imageList.Images.Add("report", new Bitmap(GetType(), "Resources.report.gif"));
            GlobalData.imageList.Images.Add("delete", new Bitmap(GetType(), "Resources.delete.gif"));
            GlobalData.imageList.Images.Add("BulletUnsync", new Bitmap(GetType(), "Resources.redbull.gif"));
            GlobalData.imageList.Images.Add("BulletEmpty", new Bitmap(GetType(), "Resources.bullet_empty.gif"));
            GlobalData.imageList.Images.Add("New", new Bitmap(GetType(), "Resources.new.gif"));
            GlobalData.imageList.Images.Add("Sync", new Bitmap(GetType(), "Resources.sync.gif"));
            GlobalData.imageList.Images.Add("TriggerDev", new Bitmap(GetType(), "Resources.triggers.gif"));
            GlobalData.imageList.Images.Add("up", new Bitmap(GetType(), "Resources.up.gif"));
            GlobalData.imageList.Images.Add("down", new Bitmap(GetType(), "Resources.down.gif"));
            GlobalData.imageList.Images.Add("ActionDev", new Bitmap(GetType(), "Resources.action.gif"));
            GlobalData.imageList.Images.Add("ActionListDev", new Bitmap(GetType(), "Resources.action-list.gif"));
            GlobalData.imageList.Images.Add("ExceptionDev", new Bitmap(GetType(), "Resources.exception.gif"));
            GlobalData.imageList.Images.Add("CalendarDev", new Bitmap(GetType(), "Resources.schedule.gif"));
            GlobalData.imageList.Images.Add("FobDev", new Bitmap(GetType(), "Resources.fob.gif"));
        }

        #endregion
    }
    #endregion SystemExplorer
}
