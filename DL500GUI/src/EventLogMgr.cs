/*
 * Shows and manages the event log of the selected panel. A filter tool strip and a virtual
 * ListView are built, the filter controls are turned into a SQL WHERE clause, and only the
 * matching ID_EVENTLOG values are kept in memory. Each visible row is read from EVENT_LOG when the
 * ListView asks for it, and its UTC timestamp is converted with the panel's time zone rules.
 * Context menu commands read new events, delete old ones, copy a source name, and export rows as
 * CSV or HTML; the interactive export runs on a worker thread behind a modal progress form. All
 * queries go through the SystemExplorer's shared mDbCommand, whose parameters BuildSQL and the
 * delete paths add and which are cleared after each query. CreateEventLogView has to run before a
 * panel is set, because FilterEvents then uses mListView.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Data;
using System.Data.Common;
using DL500.Utilities;
using DL500.Config;
using DL500.Panel.Template;
using DL500GUI.Reflection;
using System.Threading;
using System.Xml;

namespace DL500GUI
{
    /// <summary>
    /// Owns the filter controls, the list view and the ID list behind it, and the report settings.
    /// All of these are created or wired through the constructor, CreateEventLogView and the
    /// CurrentPanel setter.
    /// </summary>
    class EventLogMgr
    {
        /// <summary>
        /// Created by CreateEventLogView. It runs in virtual mode, so it holds no rows itself and
        /// asks mListView_RetrieveVirtualItem for each index it paints.
        /// </summary>
        private LogListView mListView;
        /// <summary>
        /// ID_EVENTLOG values in display order, newest first. List view index i shows the event
        /// whose ID is element i. GetEventList replaces the whole object rather than filling it.
        /// </summary>
        private ArrayList mEventLogList;
        /// <summary>
        /// IDs picked for a report before deletion or removal. It is refilled by each delete path.
        /// </summary>
        private ArrayList mDeleteEvents;
        /// <summary>
        /// One-entry cache of the last built row, together with the index it belongs to in
        /// mCashItemIndex. It is set back to null whenever mEventLogList changes, so a stale row is
        /// never returned for a reused index.
        /// </summary>
        private ListViewItem mCashItem;
        private int mCashItemIndex;

        /// <summary>
        /// The filter controls. Their Name properties are the keys of namefieldList and
        /// StoreFilterSettings, so a renamed control silently drops out of the WHERE clause.
        /// </summary>
        private ToolStripComboBox eventType;
        private ToolStripComboBox eventSrc;
        private ToolStripTextBox eventId;
        /// <summary>
        /// This initial instance is replaced in AddControls before it is ever added to a tool
        /// strip.
        /// </summary>
        private ToolStripComboBox eventCategory = new ToolStripComboBox();
        private ToolStripControlHost compHost1;
        private ToolStripControlHost compHost2;
        private DateTimePicker dtStart;
        private DateTimePicker dtEnd;
        private ToolStrip[] mToolStrips;
        private ToolStripButton filterEventBtn;
        private ToolStripButton clearFilterEventBtn;
        private ToolStripTextBox areaId;

        /// <summary>
        /// The last applied start and end bounds as local dates. BuildSQL uses them to fill the
        /// report's display text.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        private string mUserName;

        /// <summary>
        /// False until AddControls has built the tool strip. FilterEvents checks it so that nothing
        /// is filtered while the controls don't exist yet.
        /// </summary>
        private bool mAfterInit;

        /// <summary>
        /// The ID list query is built as SQL1 + optional WHERE clause + SQL2, with spaces inserted
        /// between the parts by GetEventList.
        /// </summary>
        private const string ID_EVENT_LOG_LIST_SQL1 = "SELECT ID_EVENTLOG FROM EVENT_LOG";
        private const string ID_EVENT_LOG_LIST_SQL2 = "ORDER BY COUNTER DESC";
        /// <summary>
        /// The three placeholders take a column, an operator and a value. The result columns are
        /// read by position: 0 TIMESTAMP, 1 EVENT_ID, 2 SRC_OBJECT, 3 SRC_ID, 4 CATEGORY, 5
        /// EXTRA_DATA, 6 AREA_INDEX and 7 EVENT_TEXT.
        /// </summary>
        private const string SELECT_SQL = "SELECT TIMESTAMP, EVENT_ID, SRC_OBJECT, SRC_ID, CATEGORY, EXTRA_DATA, AREA_INDEX, EVENT_TEXT FROM EVENT_LOG WHERE {0} {1} {2}";

        /// <summary>
        /// Maps a tool strip item Name to its condition template. Entries with {0} get the
        /// control's value by string.Format. The date entries refer to the named parameters that
        /// BuildSQL adds to mDbCommand.
        /// </summary>
        private Dictionary<string, string> namefieldList;
        private SystemExplorer mSystemExplorer;
        /// <summary>
        /// Shared between BuildSQL, which fills the filter display text, and SaveReportAs, which
        /// adds the file, panel and time zone before handing it to GenerateEventLogReport.
        /// </summary>
        private ThreadData mFilterSettings;
        /// <summary>
        /// Maps an event source type to the table and name column that GetDeviceDescription queries
        /// for a readable source name.
        /// </summary>
        private Dictionary<int, DeviceData> mDeviceList;
        private DeviceItemData mCurrentPanel;

        /// <summary>
        /// logToolStrips returns the filter strip built by AddControls. The caller adds it to its
        /// own UI.
        /// </summary>
        public EventLogMgr(SystemExplorer sysExplorer, out ToolStrip[] logToolStrips, TypeMaker typeMaker)
        {
            mSystemExplorer = sysExplorer;
            mEventLogList = new ArrayList();
            mDeleteEvents = new ArrayList();
            mFilterSettings = new ThreadData();
            // Set before AddControls runs, because AddControls calls SetFilterEnums(mTypeMaker) to
            // fill the combos from the enum types.
            mTypeMaker = typeMaker;
            namefieldList = new Dictionary<string, string>();
            // compHost1 and compHost2 are the names of the hosts around the start and end date
            // pickers. Their conditions use @startdt and @enddt instead of a {0} placeholder.
            namefieldList.Add("compHost1", "TIMESTAMP >= @startdt");
            namefieldList.Add("compHost2", "TIMESTAMP <= @enddt");
            namefieldList.Add("eventType", "EVENT_ID = {0}");
            namefieldList.Add("eventSrc", "SRC_OBJECT = {0}");
            namefieldList.Add("eventId", "SRC_ID = {0}");
            namefieldList.Add("eventCategory", "CATEGORY = {0}");
            namefieldList.Add("panelID", "ID_PANEL = {0}");
            namefieldList.Add("areaId", "AREA_INDEX = {0}");

            logToolStrips = AddControls();
            mDeviceList = new Dictionary<int, DeviceData>();

            // Source types absent from this map get no device name lookup, and the row falls back
            // to EVENT_TEXT.
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.ZONE, new DeviceData("zones", "zna_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.AREA, new DeviceData("areas", "ara_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.RASA, new DeviceData("rases", "rasa_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.DGP, new DeviceData("dgps", "dgpa_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.PANEL, new DeviceData("panels", "id_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.PANEL_USER, new DeviceData("panelusers", "user_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.OUTPUT, new DeviceData("outputs", "outa_name"));
            mDeviceList.Add((int)DL500.Panel.Connection.API_TYPES.CONDITION_FILTER, new DeviceData("condition_filters", "flta_name"));

            // enumTypes has to exist before the SetTypes setter below writes the siren, fuse and
            // tamper types into it.
            enumTypes = new EventDetailsEnumTypes();

            SetTypes = typeMaker;
        }

        private TypeMaker mTypeMaker;

        /// <summary>
        /// Write-only. It fills the enum types EventLogUtils.GetName uses to decode EXTRA_DATA, but
        /// unlike SetFilterEnums it does not refill the filter combos.
        /// </summary>
        public TypeMaker SetTypes
        {
            set
            {
                mTypeMaker = value;
                if (mTypeMaker != null)
                {
                    enumTypes.SirenType = mTypeMaker.GetDefType("SirenID");
                    enumTypes.FuseType = mTypeMaker.GetDefType("FuseID");            
                    enumTypes.TamperType = mTypeMaker.GetDefType("TamperID");     
                }
            
            }
        }

        /// <summary>
        /// Null until a panel has been set. Row display and both report paths call ConvertToLocal
        /// or read Utc on it.
        /// </summary>
        private DL500.Utilities.AtsTimeZoneInfo mTimeZoneInfo;

        /// <summary>
        /// Reads the selected panel's UTC offset and DST rules. It expects exactly one Panels row;
        /// if there is none, tz[0] throws.
        /// </summary>
        public void CreateTimeZoneInfo()
        {
            // The five selected columns are passed to the AtsTimeZoneInfo constructor in this same
            // order. Each (int) cast below unboxes, so each column has to come back as a boxed
            // Int32.
            string getStr = string.Format("SELECT SYSM_UTC_OFFSET, SYSM_DST1_MTH, SYSM_DST1_MODE, SYSM_DST2_MTH, SYSM_DST2_MODE FROM Panels WHERE id_panel = {0}",mCurrentPanel.Id);     
            List<object[]> tz = DBMgr.GetArray(mSystemExplorer.mDbCommand, getStr);
            mTimeZoneInfo = new DL500.Utilities.AtsTimeZoneInfo((int)tz[0][0], (int)tz[0][1], (int)tz[0][2], (int)tz[0][3], (int)tz[0][4]);
        }

        /// <summary>
        /// Setting the panel rebuilds the time zone before filtering, because row display converts
        /// timestamps with it.
        /// </summary>
        public DeviceItemData CurrentPanel { set
        {
            // Assigning null skips the time zone rebuild. The earlier mTimeZoneInfo is kept in
            // that case.
            mCurrentPanel = value;
            if (mCurrentPanel != null)
            {
                CreateTimeZoneInfo();
            }
                // FilterEvents also runs for a null panel, which clears the list.
                FilterEvents(); 
            }
        }

        public string SetOperatorName { set { mUserName = value; } }

        /// <summary>
        /// Empties the ID list and the view together and drops the cached row, so no index can
        /// point into the old list.
        /// </summary>
        private void RemoveAllItems()
        {
            mListView.BeginUpdate();
            mEventLogList.Clear();
            mListView.VirtualListSize = 0;
            mCashItem = null;
            mListView.EndUpdate();
        }

        /// <summary>
        /// Virtual-mode callback. Each visible row is read from the database by the ID stored at
        /// that index of mEventLogList. Only the last built item is cached, which saves repeated
        /// lookups of the same row.
        /// </summary>
        private void mListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            List<object[]> tmp = null;
            try
            {
                // Indices past the current list get no item. This can happen while VirtualListSize
                // and mEventLogList are being changed.
                if (e.ItemIndex < mEventLogList.Count)
                {
                    // A hit needs both a cached item and a matching index. After any list change
                    // mCashItem is null, so the first request always goes to the database.
                    if (mCashItem != null && mCashItemIndex == e.ItemIndex)
                    {
                        e.Item = mCashItem;
                    }
                    else
                    {
                        string getID = SELECT_SQL;
                        // The placeholders become column, operator and ID. For ID 42 the tail
                        // reads "WHERE ID_EVENTLOG  =  42".
                        getID = string.Format(SELECT_SQL, "ID_EVENTLOG", " = ", mEventLogList[e.ItemIndex]);
                        // The command object is locked while the query runs because
                        // GetSingleEvent, which can run on the report worker thread, queries
                        // through the same mDbCommand under the same lock.
                        lock (mSystemExplorer.mDbCommand)
                        {
                            tmp = DBMgr.GetArray(mSystemExplorer.mDbCommand, getID);
                        }

                        if (tmp.Count > 0)
                        {
                            // The numeric event ID is kept because it picks the EventType name and
                            // is also needed to decode EXTRA_DATA further down.
                            int eventid = Convert.ToInt32(tmp[0][1]);
                            // TIMESTAMP is stored as UTC. The kind is set explicitly before
                            // ConvertToLocal applies the panel's offset and DST rules.
                            DateTime utc = DateTime.Parse(tmp[0][0].ToString());
                            utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
                            string date = mTimeZoneInfo.ConvertToLocal(utc).ToString();
                            // Sub-items are added in the column order set up in
                            // CreateEventLogView: date, area, event type, source, source index,
                            // source name, category and details.
                            e.Item = new ListViewItem(date);

                            // AREA_INDEX can be NULL. An empty sub-item is added then, so the
                            // later columns don't shift left.
                            if (tmp[0][6] != DBNull.Value)
                            {
                                e.Item.SubItems.Add(tmp[0][6].ToString());
                            }
                            else
                            {
                                e.Item.SubItems.Add("");
                            }

                            // Enum.GetName returns null when the stored number isn't defined in
                            // the enum type returned by the TypeMaker.
                            e.Item.SubItems.Add(System.Enum.GetName(mTypeMaker.GetDefType("EventType"), eventid));
                            e.Item.SubItems.Add(System.Enum.GetName(mTypeMaker.GetDefType("EventSources"), Convert.ToInt32(tmp[0][2].ToString())));

                            string srcName = string.Empty;
                            if (mCurrentPanel != null)
                            {
                                // Looks up the configured name using the panel ID, the source type
                                // (SRC_OBJECT) and the source index (SRC_ID).
                                srcName = GetDeviceDescription(mCurrentPanel.Id, Convert.ToInt32(tmp[0][2]), Convert.ToInt32(tmp[0][3]));
                                // An empty device name falls back to the stored EVENT_TEXT column.
                                if (srcName == "")
                                {
                                    srcName = tmp[0][7].ToString();
                                }
                            }

                            e.Item.SubItems.Add(tmp[0][3].ToString());
                            
                            e.Item.SubItems.Add(srcName);
                            e.Item.SubItems.Add(System.Enum.GetName(mTypeMaker.GetDefType("PanelEventCategory"), Convert.ToInt32(tmp[0][4].ToString())));
                            string extraDataStr = null;

                            // A NULL EXTRA_DATA leaves the details column null. Otherwise
                            // EventLogUtils.GetName interprets the 64-bit value according to the
                            // event ID and the enum types held in enumTypes.
                            if (tmp[0][5] != DBNull.Value)
                            {
                                extraDataStr = EventLogUtils.GetName(eventid, Convert.ToInt64(tmp[0][5]), enumTypes);  
                            }

                            e.Item.SubItems.Add(extraDataStr);
                            // Cache this item for the repeated requests the ListView makes for the
                            // same index.
                            mCashItem = e.Item;
                            mCashItemIndex = e.ItemIndex;
                        }
                        else
                        {
                            // If the row is gone (for example after a delete), the list is reset
                            // to empty rather than showing a blank item.
                            mEventLogList.Clear();
                            mListView.VirtualListSize = 0; 
                            mCashItem = null;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Any failure while building the row is shown to the user. e.Item keeps whatever
                // was assigned before the exception.
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Looks up the configured name of the event's source device. The result is empty for
        /// source types not listed in mDeviceList or when no row matches.
        /// </summary>
        private string GetDeviceDescription(int panelId, int deviceType, int deviceIndex)
        {
            string desc = string.Empty;
            if (mDeviceList.ContainsKey(deviceType))
            {
                DeviceData devData = mDeviceList[deviceType];
                // The name column and table come from mDeviceList. For a ZONE source with index 5
                // on panel 3 this gives "select zna_name from zones where id_index = 5 and
                // id_panel = 3".
                string sqlString = string.Format("select {0} from {1} where id_index = {2} and id_panel = {3}", devData.DescriptionName, devData.TableName, deviceIndex, panelId);     
                ArrayList nameList;
                lock (mSystemExplorer.mDbCommand)
                {
                    nameList = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, sqlString);
                }
                // Only the first returned value is used. A null or empty result leaves desc as the
                // empty string.
                if (nameList != null && nameList.Count > 0)
                {
                    return nameList[0].ToString();
                }
            }
            return desc;
        }


        /// <summary>
        /// Builds the list view once. The columns are created first, the row callback is attached,
        /// the list is filled and then the context menu is built.
        /// </summary>
        public ListView CreateEventLogView()
        {
            mListView = new LogListView(this);
            mListView.VirtualMode = true;
            mListView.View = View.Details;
            mListView.FullRowSelect = true;
            mListView.MultiSelect = false;
            mListView.GridLines = true;
            // The same font object settings are used for the date pickers in AddControls.
            mListView.Font = new Font(new FontFamily(GenericFontFamilies.SansSerif), (float)8.25, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));

            // Fixed widths: mono's ListView cannot auto-size (-2) the columns of an empty virtual list.
            mListView.Columns.Add(CultureResources.GetString("s_dateTime"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("AREA_NAME"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("s_eventType"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("s_eventSrc"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("s_eventSrcId"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("EVENT_SRC_NAME"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("s_evCategory"), 100, HorizontalAlignment.Left);
            mListView.Columns.Add(CultureResources.GetString("s_eventDetails"), 100, HorizontalAlignment.Center);

            // The handler is attached before FilterEvents sets VirtualListSize, so the first paint
            // can already request rows.
            mListView.RetrieveVirtualItem += mListView_RetrieveVirtualItem;
            FilterEvents();

            // This menu is replaced straight away: BuildContextMenu makes a new one and attaches
            // the Opening handler.
            mListView.ContextMenuStrip = new ContextMenuStrip();
            BuildContextMenu();

            return mListView;
        }

        /// <summary>
        /// Replaces mEventLogList with event IDs, newest first by COUNTER. Parameters added by
        /// BuildSQL are cleared afterwards so they don't leak into later commands.
        /// </summary>
        private void GetEventList(string whereConditions)
        {
            // Only the old object is cleared. The assignments below put a new ArrayList from DBMgr
            // in its place.
            mEventLogList.Clear();
            if (whereConditions == null)
            {
                // With no condition the IDs of every panel are listed. With " WHERE ID_PANEL = 3 "
                // the query becomes "SELECT ID_EVENTLOG FROM EVENT_LOG  WHERE ID_PANEL = 3  ORDER
                // BY COUNTER DESC".
                mEventLogList = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, ID_EVENT_LOG_LIST_SQL1 + " " + ID_EVENT_LOG_LIST_SQL2);
            }
            else
            {
                mEventLogList = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, ID_EVENT_LOG_LIST_SQL1 + " " + whereConditions + " " + ID_EVENT_LOG_LIST_SQL2);
            }
            mSystemExplorer.mDbCommand.Parameters.Clear();
            // The cached row belongs to an index of the old list, so it is dropped.
            mCashItem = null;
        }

        /// <summary>
        /// Fills the three enum combos from the TypeMaker and stores each enum Type in the combo's
        /// Tag. BuildSQL treats a combo with a Tag as an enum filter. With a null TypeMaker the
        /// combos are left untouched.
        /// </summary>
        public void SetFilterEnums(TypeMaker typeMaker)
        {
            mTypeMaker = typeMaker;
            if (mTypeMaker != null)
            {                
                Type typeOfEnum;

                typeOfEnum = mTypeMaker.GetDefType("EventType");
                eventType.Tag = typeOfEnum;
                string[] tmpStr = Enum.GetNames(typeOfEnum);

                // Removes the single placeholder entry that AddControls put in before the enum
                // types were known.
                eventType.Items.Clear();
                eventType.Items.AddRange(tmpStr);
                // The leading space sorts this entry before every enum name in the sorted combo,
                // so it lands at index 0, which BuildSQL reads as "no filter".
                eventType.Items.Add(" " + CultureResources.GetString("s_allEvTypes"));
                eventType.ToolTipText = CultureResources.GetString("a_selEvTypes");
                // Index 0 is the "all" entry after sorting, so the combos start with no filter.
                eventType.SelectedIndex = 0;

                typeOfEnum = mTypeMaker.GetDefType("EventSources");
                eventSrc.Tag = typeOfEnum;
                tmpStr = Enum.GetNames(typeOfEnum);
                eventSrc.Items.Clear();
                eventSrc.Items.AddRange(tmpStr);
                eventSrc.Items.Add(" " + CultureResources.GetString("ALL_EVENT_SRC"));
                eventSrc.ToolTipText = CultureResources.GetString("s_selEvSrc");
                eventSrc.SelectedIndex = 0;

                typeOfEnum = mTypeMaker.GetDefType("PanelEventCategory");
                eventCategory.Tag = typeOfEnum;
                tmpStr = Enum.GetNames(typeOfEnum);
                eventCategory.Items.Clear();
                eventCategory.Items.AddRange(tmpStr);
                eventCategory.Items.Add(" " + CultureResources.GetString("s_allEvCat"));
                eventCategory.ToolTipText = CultureResources.GetString("s_selEvCat");
                eventCategory.SelectedIndex = 0; 
            }
        }

        private ToolStrip[] AddControls()
        {            
            // The button handlers are wired to Click despite their MouseDown names.
            filterEventBtn = new ToolStripButton();
            filterEventBtn.Tag = "C+F";
            filterEventBtn.Image = GlobalData.imageList.Images["filter_color"];
            filterEventBtn.ToolTipText = CultureResources.GetString("s_performFiltering");
            filterEventBtn.Click += filterEventBtn_MouseDown;

            clearFilterEventBtn = new ToolStripButton();
            clearFilterEventBtn.Tag = "C+L";
            clearFilterEventBtn.Image = GlobalData.imageList.Images["no_filter_color"];
            clearFilterEventBtn.ToolTipText = CultureResources.GetString("s_clearFilterTip");
            clearFilterEventBtn.Click += clearFilterEventBtn_MouseDown;

            dtStart = new DateTimePicker();
            dtStart.Name = "dtStart";
            dtStart.Format = DateTimePickerFormat.Short;
            dtStart.Font = new Font(new FontFamily(GenericFontFamilies.SansSerif), (float)8.25, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));

            // The start picker and mStartDate begin at a fixed early date, so the default filter
            // reaches back over the whole log. clearFilterEventBtn_MouseDown resets them to the
            // same value.
            DateTime clearDate = new DateTime(2000, 1, 1, 0, 0, 0);
            mStartDate = clearDate;
            dtStart.Value = clearDate;
            dtStart.Width = 86;

            // The end bound starts at the current time. The picker's own initial value is also the
            // current date.
            mEndDate = DateTime.Now;
            dtEnd = new DateTimePicker();
            dtEnd.Name = "dtEnd";
            dtEnd.Format = DateTimePickerFormat.Short;
            dtEnd.Font = new Font(new FontFamily(GenericFontFamilies.SansSerif), (float)8.25, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            dtEnd.Width = 86;

            // The hosts carry the names used as namefieldList keys. BuildSQL reaches each picker
            // through its host and tells start from end by the picker's Name "dtStart".
            compHost1 = new ToolStripControlHost(dtStart);
            compHost1.Name = "compHost1";
            compHost1.ToolTipText = CultureResources.GetString("s_selStartDate");

            compHost2 = new ToolStripControlHost(dtEnd);
            compHost2.Name = "compHost2";
            compHost2.ToolTipText = CultureResources.GetString("s_selEndDate");

            eventType = new ToolStripComboBox();
            eventType.Name = "eventType";
            eventType.FlatStyle = FlatStyle.System;
            eventType.DropDown += eventType_DropDown;
            eventType.DropDownStyle = ComboBoxStyle.DropDownList;
            eventType.Sorted = true;
            // A placeholder until SetFilterEnums replaces the items. It has no Tag, which changes
            // how BuildSQL treats the combo.
            eventType.Items.Add(CultureResources.GetString("s_allEvTypes"));
            eventType.ToolTipText = CultureResources.GetString("a_selEvTypes");
            eventType.SelectedIndex = 0;

            eventSrc = new ToolStripComboBox();
            eventSrc.Name = "eventSrc";
            eventSrc.FlatStyle = FlatStyle.System;
            eventSrc.DropDownStyle = ComboBoxStyle.DropDownList;
            eventSrc.Sorted = true;
            eventSrc.Items.Add(CultureResources.GetString("ALL_EVENT_SRC"));
            eventSrc.ToolTipText = CultureResources.GetString("s_selEvSrc");
            eventSrc.SelectedIndex = 0;

            eventId = new ToolStripTextBox();
            eventId.Name = "eventId";
            eventId.AutoSize = false;
            eventId.Width = 60;
            eventId.Control.MinimumSize = new Size(60, 0);
            eventId.ToolTipText = CultureResources.GetString("s_selEvSrcIndex");
            // At most three digits are accepted for the source index, and at most one digit for
            // the area below.
            eventId.MaxLength = 3;
            eventId.KeyPress += eventId_KeyPress;
            eventId.TextChanged += eventId_TextChanged;
            
            areaId = new ToolStripTextBox();
            areaId.Name = "areaId";
            areaId.ToolTipText = CultureResources.GetString("DL_SEL_AREA");
            areaId.MaxLength = 1;
            areaId.AutoSize = false;
            areaId.Width = 30;
            areaId.Control.MinimumSize = new Size(30, 0);
            // The area box uses the same digit-only key filter and the same parse check as the
            // source index box.
            areaId.KeyPress += eventId_KeyPress;
            areaId.TextChanged += eventId_TextChanged;

            eventCategory = new ToolStripComboBox();
            eventCategory.Name = "eventCategory";
            eventCategory.FlatStyle = FlatStyle.System;
            eventCategory.Items.Add(CultureResources.GetString("s_allEvCat"));
            eventCategory.ToolTipText = CultureResources.GetString("s_selEvCat");
            eventCategory.SelectedIndex = 0;
            eventCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            eventCategory.Sorted = true;

            ToolStripSeparator sepCombos = new ToolStripSeparator();
            ToolStripSeparator sepButtons = new ToolStripSeparator();
            
            // BuildSQL walks these items in this order, so the WHERE clause reads panel, dates,
            // area, type, source, index and category. Separators and buttons have no namefieldList
            // key and are skipped.
            ToolStrip filterStrip = new ToolStrip();
            filterStrip.TabStop = true;
            filterStrip.Items.Add(compHost1);
            filterStrip.Items.Add(compHost2);
            filterStrip.Items.Add(sepCombos);
            filterStrip.Items.Add(areaId);
            filterStrip.Items.Add(eventType);
            filterStrip.Items.Add(eventSrc);
            filterStrip.Items.Add(eventId);
            filterStrip.Items.Add(eventCategory);
            filterStrip.Items.Add(sepButtons);
            filterStrip.Items.Add(filterEventBtn);
            filterStrip.Items.Add(clearFilterEventBtn);

            // mAfterInit is set before SetFilterEnums, but FilterEvents isn't called here; the
            // list is first filled in CreateEventLogView.
            mAfterInit = true;
            mToolStrips = new ToolStrip[] { filterStrip };

            // If mTypeMaker is null the combos keep their untagged placeholders. BuildSQL then
            // finds no DeviceItemData in them and returns null, so the list stays empty.
            SetFilterEnums(mTypeMaker);

            return mToolStrips;
        }

        /// <summary>
        /// Widens only the event type drop-down so that its longest name fits. The width starts
        /// from the current DropDownWidth and only grows: items measuring 120 and 180 pixels, plus
        /// a 17-pixel scroll bar, give 197.
        /// </summary>
        private void eventType_DropDown(object sender, EventArgs e)
        {
            ToolStripComboBox comboBox = (ToolStripComboBox)sender;

            // Variable to hold the calculated width of the ToolStripComboBox drop-down
            int width = comboBox.DropDownWidth;

            // Holds value for the width of the longest item currently in the list
            int newWidth;

            // Creates a graphics object to find the current text length
            Graphics g = comboBox.ComboBox.CreateGraphics();

            // Uses the ToolStripComboBox font in case the font has previously been changed
            Font font = comboBox.Font;

            // Checks to see if a vertical scroll bar will be needed
            int vertScrollBarWidth = (comboBox.Items.Count > comboBox.MaxDropDownItems)
                                     ? SystemInformation.VerticalScrollBarWidth : 0;


            // Calculating new drop-down width based on current items in list
            foreach (string s in ((ToolStripComboBox)sender).Items)
            {
                newWidth = (int)g.MeasureString(s, font).Width + vertScrollBarWidth;
                if (width < newWidth)
                {
                    width = newWidth;
                }
            }

            // The drop-down width is set once width has been determined.
            comboBox.DropDownWidth = width;
        }


        /// <summary>
        /// Context menu handler. It asks for a cut-off day, optionally saves a report of every
        /// event up to that day, and then deletes the current panel's events up to it.
        /// </summary>
        private void DeleteEvents(object s, EventArgs e)
        {
            // With an empty filtered list the command does nothing, even if older rows exist
            // outside the filter.
            if (mEventLogList.Count == 0)
            {
                return;
            }

            try
            {
               
                 EventTimeDlg setTime = new EventTimeDlg(DateTime.Now);
                 setTime.StartPosition = FormStartPosition.CenterParent;
                if (setTime.ShowDialog() == DialogResult.OK)
                {
                    mDeleteEvents.Clear();
                    // Deletion covers the whole chosen day up to 23:59:59.
                    DateTime date = new DateTime(setTime.Date.Year, setTime.Date.Month, setTime.Date.Day, 23, 59, 59).ToUniversalTime();
                    DbParameter par = mSystemExplorer.mDbCommand.CreateParameter();
                    par.ParameterName = "@TIMESTAMP";
                    par.DbType = DbType.DateTime;
                    par.Value = date;
                    mSystemExplorer.mDbCommand.Parameters.Add(par);
                    // This selection isn't limited to the current panel, while
                    // DeleteEvents(DateTime) deletes only the current panel's rows.
                    string getStr = string.Format("{0} WHERE TIMESTAMP <= @TIMESTAMP {1}", ID_EVENT_LOG_LIST_SQL1, ID_EVENT_LOG_LIST_SQL2);
                    // IDs of the rows at or before the cut-off, newest first. They are only used
                    // for the optional report.
                    mDeleteEvents = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, getStr);
                    
                    if (mDeleteEvents.Count > 0)
                    {
                        // Answering No skips the report, but the delete below still runs.
                        if (MessageBox.Show(CultureResources.GetString("s_storeEvents"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // The report runs while the progress dialog is open, so it finishes
                            // before the rows are deleted.
                            string saveRes = SaveReportAs(mDeleteEvents);
                            if (saveRes != null)
                            {
                                // No program may open the report; it stays written all the same.
                                try
                                {
                                    System.Diagnostics.Process.Start(saveRes);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // The same UTC cut-off is passed on. DeleteEvents(DateTime) adds its own
                        // parameters and clears the whole parameter collection when it finishes.
                        DeleteEvents(date);
                    }
                    // Clears @TIMESTAMP so it isn't sent with the next command on the shared
                    // mDbCommand.
                    mSystemExplorer.mDbCommand.Parameters.Clear();
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// With silent set, the report is written straight to the Personal folder without asking.
        /// </summary>
        public void RemoveAllEventsFromLog(int panelId, bool silent)
        {
            // The panel ID is formatted straight into the SQL. No ORDER BY is added here, so the
            // report rows come in whatever order the database returns them.
            string cond = string.Format(" WHERE ID_PANEL = {0}", panelId);
            mDeleteEvents = DBMgr.GetSingleValuesArray(mSystemExplorer.mDbCommand, ID_EVENT_LOG_LIST_SQL1 + cond);

            if (mDeleteEvents.Count > 0)
            {
                if (!silent)
                {
                    if (MessageBox.Show(CultureResources.GetString("s_removeAndStoreEvents"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // The interactive report is written on a worker thread behind a progress
                        // form; its returned path isn't used here.
                        SaveReportAs(mDeleteEvents); 
                    }
                }
                else
                {                  
                    string movePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // The generated file name is appended directly to the Personal folder path; no
                    // separator is inserted here.
                    movePath += mSystemExplorer.BuildFileName( CultureResources.GetString("LOG_NAME"), DateTime.Now, GlobalData.rptExt);
                   
                    // Written synchronously with no progress form, since this overload sets dialog
                    // to null.
                    SaveReportAs(mDeleteEvents, movePath);
                }
            }
            // This method issues no DELETE itself. It ends by emptying the in-memory list and the
            // view.
            RemoveAllItems();
        }

        /// <summary>
        /// Builds one ';'-separated row in column order. GeneratHTMLReport splits on ';', so a ';'
        /// inside a field adds an extra cell.
        /// </summary>
        private string GetSingleEvent(int eventIndex, int panelId)
        {
            // Builds the report text for one event from the same query the list view uses. When
            // the ID is no longer found, the result is an empty string.
            StringBuilder rowStr = new StringBuilder();
            string getID = SELECT_SQL;
            getID = string.Format(SELECT_SQL, "ID_EVENTLOG", " = ", eventIndex);
            List<object[]> tmp;
            lock (mSystemExplorer.mDbCommand)
            {
                tmp = DBMgr.GetArray(mSystemExplorer.mDbCommand, getID);
            }

            if (tmp.Count > 0)
            {
                DateTime utc = DateTime.Parse(tmp[0][0].ToString());
                utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
                // Uses the same UTC-to-panel-time conversion as the list view, so the report and
                // the screen show matching times.
                string date = mTimeZoneInfo.ConvertToLocal(utc).ToString();
                rowStr.Append(date);
                rowStr.Append(";");

                if (tmp[0][6] != DBNull.Value)
                {
                    rowStr.Append(tmp[0][6].ToString());
                }
                else
                {
                    // Appending an empty string keeps the area field's slot, so a NULL area gives
                    // "date;;type;..." and the later fields don't move.
                    rowStr.Append("");
                }
                rowStr.Append(";");

                int eventid = Convert.ToInt32(tmp[0][1]);
                rowStr.Append(System.Enum.GetName(mTypeMaker.GetDefType("EventType"), Convert.ToInt32(tmp[0][1])));
                rowStr.Append(";");
                rowStr.Append(System.Enum.GetName(mTypeMaker.GetDefType("EventSources"), Convert.ToInt32(tmp[0][2].ToString())));
                rowStr.Append(";");
                rowStr.Append(tmp[0][3].ToString());
                rowStr.Append(";");
                string devName = string.Empty;
                // Here the stored EVENT_TEXT takes precedence and the device table is the
                // fallback, the reverse of the list view.
                if (tmp[0][7] != DBNull.Value)
                {                    
                    devName = tmp[0][7].ToString();
                   
                }
                else
                {
                    devName = GetDeviceDescription(panelId, Convert.ToInt32(tmp[0][2]), Convert.ToInt32(tmp[0][3]));                   
                }

                rowStr.Append(devName);
                rowStr.Append(";");
                // The category is written as its enum name. As in the list view, an undefined
                // value yields null from Enum.GetName.
                rowStr.Append(System.Enum.GetName(mTypeMaker.GetDefType("PanelEventCategory"), Convert.ToInt32(tmp[0][4].ToString())));
                rowStr.Append(";");
                string extraDataStr = null;
                if (tmp[0][5] != DBNull.Value)
                {
                    extraDataStr = EventLogUtils.GetName(eventid, Convert.ToInt64(tmp[0][5]), enumTypes);
                }
                // A NULL EXTRA_DATA leaves the last field empty. The row then has eight fields,
                // with no trailing separator.
                rowStr.Append(extraDataStr);
                
            }

            return rowStr.ToString();
        }

        /// <summary>
        /// Synchronous variant with no dialog, used for silent export.
        /// </summary>
        private void SaveReportAs(ArrayList eventList, string fullPath)
        {  
            // Report inputs are written into the shared mFilterSettings. The filter display text
            // already in it comes from the last BuildSQL run, so the header shows the last applied
            // filter.
            mFilterSettings.eventList = eventList;
            mFilterSettings.fileName = fullPath;
            if (mCurrentPanel != null)
            {
                mFilterSettings.panelName = mCurrentPanel.ToString();
                // Without a current panel, panelId keeps whatever value the object last held, and
                // that value is used for device name lookups.
                mFilterSettings.panelId = mCurrentPanel.Id;
            }
            else
            {
                mFilterSettings.panelName = string.Empty;
            }
            // The time zone line shows the name that the "timeZone" enum gives to
            // mTimeZoneInfo.Utc. This needs mTimeZoneInfo, which exists only after a panel has
            // been set.
            mFilterSettings.timeZone = System.Enum.GetName(mTypeMaker.GetDefType("timeZone"), mTimeZoneInfo.Utc);
            // A null dialog tells GenerateEventLogReport to skip progress updates and the closing
            // call.
            mFilterSettings.dialog = null;
            GenerateEventLogReport(mFilterSettings);

        }

        /// <summary>
        /// Asks for a file and writes the report on a worker thread while a modal progress form
        /// blocks the UI. It returns the chosen path, or null when the dialog is cancelled.
        /// </summary>
        private string SaveReportAs(ArrayList eventList)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            try
            {
                // The dialog opens with the Personal folder and a generated log file name as its
                // default.
                saveFile.FileName = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                saveFile.FileName += mSystemExplorer.BuildFileName(CultureResources.GetString("LOG_NAME"), DateTime.Now, GlobalData.rptExt);
                
                saveFile.AddExtension = true;
                saveFile.DefaultExt = GlobalData.rptExt; 
                // The chosen extension decides the format: GenerateEventLogReport writes CSV for
                // .csv and HTML for anything else.
                saveFile.Filter = "*.html|*.html|*.csv|*.csv";

                if (saveFile.ShowDialog() == DialogResult.OK)
                {
                    // Lets pending window messages be handled, such as repainting after the file
                    // dialog closes, before the modal progress form opens.
                    Application.DoEvents();
                    Thread thread = new Thread(new ParameterizedThreadStart(GenerateEventLogReport));
                    CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;
                    // Only a specific culture can be set as a thread's UI culture, so the worker
                    // gets it just when the current one isn't neutral.
                    if (!currentCulture.IsNeutralCulture)
                    {
                        thread.CurrentUICulture = currentCulture;
                    }                
                    mFilterSettings.eventList = eventList;
                    mFilterSettings.fileName = saveFile.FileName;
                    if (mCurrentPanel != null)
                    {
                        mFilterSettings.panelName = mCurrentPanel.ToString();
                        mFilterSettings.panelId = mCurrentPanel.Id;
                    }
                    else
                    {
                        mFilterSettings.panelName = string.Empty;  
                    }
                    mFilterSettings.timeZone = System.Enum.GetName(mTypeMaker.GetDefType("timeZone"), mTimeZoneInfo.Utc);

                    SplashForm progressForm = new SplashForm();
                    progressForm.SetText = CultureResources.GetString("s_initMsg");
                    mFilterSettings.dialog = progressForm;
                    // The worker gets the shared mFilterSettings object itself, not a copy.
                    thread.Start(mFilterSettings);
                    // ShowDialog returns when the worker calls CloseDialog in the finally block of
                    // GenerateEventLogReport.
                    progressForm.ShowDialog();
                    // The path is returned even if the worker stopped early or failed, so callers
                    // try to open whatever was written.
                    return saveFile.FileName;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
               // On an exception the dialog's current FileName is still returned when it isn't
               // null, so the caller handles it like a finished report.
               if ( saveFile.FileName != null)
               {
                   return saveFile.FileName;
               }
               else
               {
                   return null; 
               }
            }   
        }

        /// <summary>
        /// Thread entry point, and also called directly. The extension picks the format: ".csv" in
        /// any case writes CSV, anything else writes HTML.
        /// </summary>
        private void GenerateEventLogReport(object threadData)
        {
            // The same ThreadData feeds both formats. The CSV branch writes here, and the HTML
            // branch is handed to GeneratHTMLReport.
            ThreadData inData = (ThreadData)threadData;

            ArrayList eventList = inData.eventList;
            string fileName = inData.fileName;
           
            try
            {               
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Extension.Equals(".csv", StringComparison.InvariantCultureIgnoreCase))
                {

                    // File.CreateText creates or overwrites the file and writes UTF-8.
                    using (StreamWriter sw = File.CreateText(fileName))
                    {
                        sw.WriteLine(CultureResources.GetString("s_eventReport"));
                        sw.WriteLine(string.Format("{0} {1}, {2} {3}", CultureResources.GetString("s_generatedOn"), DateTime.Now, CultureResources.GetString("s_byUser"), mUserName));

                        sw.WriteLine(string.Format("{0}: {1}", CultureResources.GetString("TIME_ZONE_NAME"), inData.timeZone));
                                                                        
                        sw.WriteLine(CultureResources.GetString("s_filterSet"));
                        sw.WriteLine(CultureResources.GetString("PANEL_NAME") + ": " + inData.panelName);
                        
                        // The s_dateRange resource is used as a format string, with the start and
                        // end date text as its two arguments.
                        string dateString = string.Format(CultureResources.GetString("s_dateRange"), inData.startDate, inData.endDate);
                        sw.WriteLine(dateString);
                        sw.WriteLine(CultureResources.GetString("AREA_NAME") + ": " + inData.areaIndex);
                        // Missing filter text is filled with the "all" label. This also writes the
                        // label back into the shared ThreadData.
                        if (inData.eventType == null)
                        {
                            inData.eventType = CultureResources.GetString("s_allEvTypes"); ;
                        }
                        
                        sw.WriteLine(CultureResources.GetString("s_eventType") + ": " + inData.eventType);
                        if (inData.eventSrc == null)
                        {
                            inData.eventSrc = CultureResources.GetString("ALL_EVENT_SRC");
                        }
                        sw.WriteLine(CultureResources.GetString("s_eventSrc") + ": " + inData.eventSrc);

                        // eventSrcId stays null when no source index was filtered, which leaves
                        // the value after the label blank.
                        sw.WriteLine(CultureResources.GetString("s_eventSrcId") + ": " + inData.eventSrcId);
                        if (inData.eventCat == null)
                        {
                            inData.eventCat = CultureResources.GetString("s_allEvCat"); ;
                        }
                        sw.WriteLine(CultureResources.GetString("s_evCategory") + ": " + inData.eventCat);
                        

                        //set header record:
                        string headerRec = string.Format("{0};{1};{2};{3};{4};{5};{6};{7}",
                                 CultureResources.GetString("s_dateTime"),
                                 CultureResources.GetString("AREA_NAME"),
                                 CultureResources.GetString("s_eventType"),
                                 CultureResources.GetString("s_eventSrc"),
                                 CultureResources.GetString("s_eventSrcId"),
                                 CultureResources.GetString("EVENT_SRC_NAME"),
                                 CultureResources.GetString("s_evCategory"),
                                 CultureResources.GetString("s_eventDetails"));

                        sw.WriteLine(headerRec);

                       
                        
                        // Returning here still disposes the writer, and the finally block still
                        // closes the progress form.
                        if (inData.eventList.Count == 0)
                        {
                            return;
                        }
                        // Progress goes up by 1/count per row. For 4 events it reads 0.25, 0.5,
                        // 0.75, 1.0.
                        double step = (double)(1.0 / eventList.Count);
                        double runValue = 0.0;
                        // Each ID is unboxed as int, so eventList must hold boxed Int32 values.
                        foreach (int rec in eventList)
                        {
                            sw.WriteLine(GetSingleEvent(rec, inData.panelId));
                            runValue += step;

                            if (inData.dialog != null)
                            {
                                inData.dialog.ProgressValue = runValue;
                                // A stop requested from the progress form ends the loop and leaves
                                // a partial file.
                                if (inData.dialog.ProcessStopped)
                                {
                                    break;
                                }
                            }

                        }
                    }
                }
                else
                {
                    GeneratHTMLReport(inData);
                }
            }
            catch (Exception er)
            {
                // Errors are shown in a message box. The finally block then closes the progress
                // form, which is what lets the blocked ShowDialog in SaveReportAs return.
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (inData.dialog != null)
                {
                    inData.dialog.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Writes the report as HTML through an XmlWriter. The order is a head with an inline
        /// stylesheet, the same header lines as the CSV, and then a table with one numbered row per
        /// event.
        /// </summary>
        private void GeneratHTMLReport(ThreadData data)
        {
            
            // CloseOutput is false so that the using block, not the XmlWriter, disposes the
            // stream.
            using (StreamWriter sw = new StreamWriter(data.fileName))
            {
                XmlWriterSettings ws = new XmlWriterSettings();
                ws.Indent = true;
                ws.IndentChars = "\t";
                ws.CloseOutput = false;

                XmlWriter writer = XmlWriter.Create(sw, ws);
                // WriteStartDocument(true) writes an XML declaration marked standalone before the
                // html element.
                writer.WriteStartDocument(true);
                writer.WriteStartElement("html");

                // The head is written as the first child of html, before body is opened.
                MakeReportHeader(writer, CultureResources.GetString("s_eventReport"));


                writer.WriteStartElement("body");

                writer.WriteElementString("h1", CultureResources.GetString("s_eventReport")); 

                writer.WriteElementString("p", string.Format("{0} {1}, {2} {3}",
                        CultureResources.GetString("s_generatedOn"), DateTime.Now, CultureResources.GetString("s_byUser"), mUserName));
                writer.WriteElementString("p", string.Format("{0}: {1}", CultureResources.GetString("TIME_ZONE_NAME"), data.timeZone));
                writer.WriteElementString("p", CultureResources.GetString("s_filterSet"));
                writer.WriteElementString("p", CultureResources.GetString("PANEL_NAME") + ": " + data.panelName);
                                                                               
                string dateString = string.Format(CultureResources.GetString("s_dateRange"), data.startDate, data.endDate);
                writer.WriteElementString("p", dateString);
                writer.WriteElementString("p", CultureResources.GetString("AREA_NAME") + ": " + data.areaIndex);
                if (data.eventType == null)
                {
                    data.eventType = CultureResources.GetString("s_allEvTypes"); ;
                }
                writer.WriteElementString("p", CultureResources.GetString("s_eventType") + ": " + data.eventType);
                if (data.eventSrc == null)
                {
                    data.eventSrc = CultureResources.GetString("ALL_EVENT_SRC");
                }
                writer.WriteElementString("p", CultureResources.GetString("s_eventSrc") + ": " + data.eventSrc);
                writer.WriteElementString("p", CultureResources.GetString("s_eventSrcId") + ": " + data.eventSrcId);
                if (data.eventCat == null)
                {
                    data.eventCat = CultureResources.GetString("s_allEvCat"); ;
                }
                writer.WriteElementString("p", CultureResources.GetString("s_evCategory") + ": " + data.eventCat);

                writer.WriteStartElement("table");
                writer.WriteAttributeString("border", "0");
                

                char[] delimiters = new char[] { ';' };
                int id = 0;
                writer.WriteStartElement("thead");
                writer.WriteStartElement("tr");
                // The empty first header cell sits above the row number column that each data row
                // starts with.
                writer.WriteElementString("th","\u00A0");    
                writer.WriteElementString("th", CultureResources.GetString("s_dateTime"));
                writer.WriteElementString("th", CultureResources.GetString("AREA_NAME"));
                writer.WriteElementString("th", CultureResources.GetString("s_eventType"));
                writer.WriteElementString("th", CultureResources.GetString("s_eventSrc"));
                writer.WriteElementString("th", CultureResources.GetString("s_eventSrcId"));
                writer.WriteElementString("th", CultureResources.GetString("EVENT_SRC_NAME"));
                writer.WriteElementString("th", CultureResources.GetString("s_evCategory"));
                writer.WriteElementString("th", CultureResources.GetString("s_eventDetails"));
                writer.WriteEndElement(); 
                writer.WriteEndElement(); 
                writer.WriteStartElement("tbody");
                // With no events the method returns before the closing tags are written.
                if (data.eventList.Count == 0)
                {
                    return;
                }
                // Progress is stepped the same way as in the CSV branch.
                double step = (double)(1.0 / data.eventList.Count);
                double runValue = 0.0;
                foreach (int rec in data.eventList)
                {
                    id++;
                    string dataStr = GetSingleEvent(rec, data.panelId);
                    // Row number column plus up to 10 split fields. Empty cells get a non-breaking
                    // space so the table cell still renders.
                    string[] fields = dataStr.Split(delimiters, 10);

                    writer.WriteStartElement("tr");
                    // Row numbers start at 1 because id is incremented before it is written.
                    writer.WriteElementString("td", id.ToString());
                    foreach (string s in fields)
                    {
                        string tmp = s;
                        if (s == string.Empty)
                        {
                            tmp = Convert.ToString('\u00A0');
                        }
                        writer.WriteElementString("td", tmp);
                    }
                    writer.WriteEndElement();

                    runValue += step;

                    if (data.dialog != null)
                    {
                        data.dialog.ProgressValue = runValue;
                        if (data.dialog.ProcessStopped)
                        {
                            break;
                        }
                    }
                }
                
                // These close tbody, table, body and html in that order; thead and its row were
                // closed above.
                writer.WriteEndElement(); 
                writer.WriteEndElement(); 
                writer.WriteEndElement(); 
               
                writer.WriteEndElement(); 
                writer.WriteEndDocument();

                // The writer is flushed and closed here. Because CloseOutput is false, the
                // StreamWriter stays open until the using block disposes it.
                writer.Flush();
                writer.Close();
            }
        }
        /// <summary>
        /// Writes the head element: the stylesheet resource inlined in a style element, a UTF-8
        /// content type, and the title. Inlining means the report file needs no separate CSS file.
        /// </summary>
        private void MakeReportHeader(XmlWriter writer, string title)
        {
            writer.WriteStartElement("head");

            writer.WriteStartElement("style");
            writer.WriteAttributeString("type", "text/css");
            writer.WriteAttributeString("media", "screen, print");
            InsertText("ATS1000A_ReportStyle.css", writer);
            writer.WriteEndElement(); 
                     
            writer.WriteStartElement("meta");
            writer.WriteAttributeString("http-equiv", "Content-Type");
            // The declared charset matches the StreamWriter, which writes UTF-8 by default.
            writer.WriteAttributeString("content", "text/html; charset=UTF-8");
            writer.WriteEndElement(); 
 
           
            writer.WriteElementString("title", title);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Copies the stylesheet resource into the style element in 1000-byte chunks, decoded as
        /// ASCII. WriteValue escapes the text.
        /// </summary>
        private void InsertText(string resFileName, XmlWriter writer)
        {
            // Each chunk is decoded on its own. That is safe for ASCII, where every byte is one
            // character, and any byte above 127 becomes '?'.
            using (LoaderStream rp = new LoaderStream(resFileName))
            {
                byte[] b = new byte[1000];
                int r;
                ASCIIEncoding encoding = new ASCIIEncoding();
                while (true)
                {
                    r = rp.Read(b, 0, b.Length);
                    // Read returns 0 only at the end of the stream, which ends the loop.
                    if (r == 0) break;
                    string str=encoding.GetString(b, 0, r);
                    writer.WriteValue(str);
                }
            }
        }

        /// <summary>
        /// Does nothing without a current panel. Afterwards the list is refreshed even if the
        /// delete throws.
        /// </summary>
        private void DeleteEvents(DateTime date)
        {
            int panelId = -1;
            if (mCurrentPanel != null)
            {
                panelId = mCurrentPanel.Id;
            }
            else
            {
                return;
            }
            // The parameter names have to match @enddt and @panelid in the DELETE text below.
            DbParameter accPar = mSystemExplorer.mDbCommand.CreateParameter();
            accPar.DbType = DbType.DateTime;
            accPar.ParameterName = "@enddt";
            accPar.Value = date;
            mSystemExplorer.mDbCommand.Parameters.Add(accPar);

            DbParameter panelIDPar = mSystemExplorer.mDbCommand.CreateParameter();
            panelIDPar.DbType = DbType.Int32;
            panelIDPar.ParameterName = "@panelid";
            panelIDPar.Value = panelId;
            mSystemExplorer.mDbCommand.Parameters.Add(panelIDPar);
            // Deletes only rows of the current panel at or before the UTC cut-off. The count of
            // deleted rows isn't used.
            string getStr = "DELETE FROM EVENT_LOG WHERE ID_PANEL = @panelid AND TIMESTAMP <= @enddt";
            try
            {
                DBMgr.ModifyData(mSystemExplorer.mDbCommand, getStr);
            }
            finally
            {
                mSystemExplorer.mDbCommand.Parameters.Clear();
                // FilterEvents re-runs the current filter. It adds its own date parameters, and
                // GetEventList clears them.
                FilterEvents();

                mListView.BeginUpdate();
                // The size is set again from the refreshed list and the cached row is dropped, so
                // no removed row can be shown from the cache.
                int count = mEventLogList.Count;
                mListView.VirtualListSize = count;
                mCashItem = null;
                mListView.EndUpdate();
                mListView.Invalidate();
                mListView.Refresh();
            }

        }

        /// <summary>
        /// Exports the events of the current filter, in list order, and then opens the saved file
        /// with its associated program.
        /// </summary>
        private void ViewReport(object s, EventArgs e)
        {
            if (mEventLogList.Count == 0)
            {
                return;
            }

            // The live mEventLogList object is passed to the report, not a copy.
            string saveRes = SaveReportAs(mEventLogList);
            if (saveRes != null)
            {
                // No program may open the report; it stays written all the same.
                try
                {
                    System.Diagnostics.Process.Start(saveRes);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Resets the controls and stored filter text, then lists every event of the panel
        /// directly. BuildSQL is not used, so no date parameters are added.
        /// </summary>
        private void clearFilterEventBtn_MouseDown(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            DateTime defDate = new DateTime(2000, 1, 1, 0, 0, 0);
            dtStart.Value = defDate;
            dtEnd.Value = DateTime.Now;
            eventType.SelectedIndex = 0;
            eventSrc.SelectedIndex = 0;
            eventId.Text = "";
            eventCategory.SelectedIndex = 0;
            areaId.Text = "";

            // The reset dates are stored as display text so the next report header shows the full
            // range.
            mFilterSettings.startDate = dtStart.Value.ToShortDateString();
            mFilterSettings.endDate = dtEnd.Value.ToShortDateString();
            // Clearing these makes the report header fall back to the "all" labels.
            mFilterSettings.eventCat = null;
            mFilterSettings.eventSrc = null;
            mFilterSettings.eventSrcId = null;
            mFilterSettings.eventType = null;
            mFilterSettings.areaIndex = null;

            string condString = null;
            if (mCurrentPanel != null)
            {
                // Only the panel condition is used. With no panel selected the list is left as it
                // was.
                condString = string.Format("WHERE ID_PANEL = {0}", mCurrentPanel.Id);
                GetEventList(condString);
                mListView.VirtualListSize = mEventLogList.Count;
            }
           
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Applies the current filter, selects the first row, and forces a repaint.
        /// </summary>
        private void filterEventBtn_MouseDown(object sender, EventArgs e)
        {
            FilterEvents();
            
            if (mListView.Items.Count > 0)
            {
                // SelectedIndices is copied first, because clearing Selected changes the
                // collection while it is being enumerated.
                foreach (int index in new ArrayList(mListView.SelectedIndices))
                {
                    mListView.Items[index].Selected = false;
                }


                // Reading Items[0] in virtual mode calls mListView_RetrieveVirtualItem for that
                // index.
                mListView.Items[0].Selected = true;
            }
            mListView.Invalidate();
            mListView.Refresh();
        }

        /// <summary>
        /// Enum.Parse here only checks that the text is a valid name; the value is discarded.
        /// </summary>
        private void ModifyEventSelection(object sender)
        {
            ToolStripItem itemSrc = sender as ToolStripItem;
            if (itemSrc != null && itemSrc.Tag != null)
            {
                // Enum.Parse throws ArgumentException when the text isn't a name of the enum type
                // held in Tag.
                Enum.Parse((Type)itemSrc.Tag, itemSrc.Text);
            }
        }

        public void FilterEvents()
        {

            // mAfterInit is set at the end of AddControls, so filtering before the tool strip
            // exists does nothing.
            if (mAfterInit)
            {
                // BuildSQL returns null when no panel is selected. The list is then emptied
                // instead of showing events from every panel.
                string cond = BuildSQL();
                if (cond != null && cond.Length > 0)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // A result of "ID_PANEL = 3 AND AREA_INDEX = 2" becomes " WHERE ID_PANEL = 3
                    // AND AREA_INDEX = 2 ".
                    cond = string.Format(" WHERE {0} ", cond);
                    // BeginUpdate and EndUpdate bracket the requery and the resize, so the view
                    // repaints once.
                    mListView.BeginUpdate();
                    GetEventList(cond);
                    // The ArgumentOutOfRangeException from setting VirtualListSize is swallowed,
                    // leaving the earlier size in place.
                    try
                    {
                        mListView.VirtualListSize = mEventLogList.Count;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                    mListView.EndUpdate();
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    // This path is taken when BuildSQL returns null or empty. The view is emptied
                    // without BeginUpdate, and the cached row is dropped.
                    mEventLogList.Clear();
                    mListView.VirtualListSize = 0;
                    mCashItem = null;
                }
            }
        }

        /// <summary>
        /// Returns the WHERE condition without the WHERE keyword. It always starts with the current
        /// panel, and each non-empty filter control adds an AND condition. As a side effect, date
        /// parameters are added to mDbCommand and the display text is stored in mFilterSettings.
        /// </summary>
        private string BuildSQL()
        {
            StringBuilder tempSQL = new StringBuilder();
            if (mCurrentPanel != null)
            {
                // The panel ID comes first, so a selected panel always produces at least "ID_PANEL
                // = n".
                tempSQL.Append(string.Format("ID_PANEL = {0}",mCurrentPanel.Id));
                tempSQL.Append(" AND ");
            }
            else
            {
                return null;
            }
            // A fresh ThreadData is made on every filter so values from an earlier filter don't
            // carry into the report header. Any report settings held in the old object are dropped
            // too.
            mFilterSettings = null;
            mFilterSettings = new ThreadData();
            foreach (ToolStrip ts in mToolStrips)
            {
                foreach (ToolStripItem tsItem in ts.Items)
                {
                    // Only items whose Name is a namefieldList key are turned into conditions.
                    if (namefieldList.ContainsKey(tsItem.Name))
                    {
                        string getField = namefieldList[tsItem.Name];
                        if (getField != null)
                        {
                            string tmpField = "";
                            if (tsItem is ToolStripComboBox)
                            {
                                ToolStripComboBox combo = tsItem as ToolStripComboBox;
                                // A Tag means an enum combo filled by SetFilterEnums.
                                if (tsItem.Tag != null)
                                {
                                    // Index 0 skips the filter. The "all" entry added in
                                    // SetFilterEnums starts with a space, so with Sorted set it
                                    // sorts ahead of the enum names.
                                    if (combo.SelectedIndex == 0)
                                    {
                                        continue;
                                    }
                                    // Enum.Parse turns the displayed name back into its numeric
                                    // value; the SQL filter compares against that number, never
                                    // the name.
                                    tmpField = Convert.ToInt32(Enum.Parse((Type)tsItem.Tag, tsItem.Text)).ToString();
                                    // The display name, not the number, is stored for the report
                                    // header.
                                    StoreFilterSettings(tsItem.Name, tsItem.Text);
                                }
                                else
                                {
                                    // A combo without a Tag is read as a device list whose
                                    // selected item carries an Id.
                                    DeviceItemData itemData = combo.SelectedItem as DeviceItemData;
                                    if (itemData != null)
                                    {
                                        tmpField = ((DeviceItemData)combo.SelectedItem).Id.ToString();
                                    }
                                    else
                                    {
                                        // A combo with no enum Tag must hold a DeviceItemData.
                                        // Without one, the whole filter is dropped and
                                        // FilterEvents empties the list.
                                        return null;
                                    }
                                }

                                
                            }
                            else if (tsItem is ToolStripControlHost)
                            {
                                ToolStripControlHost compHost = tsItem as ToolStripControlHost;
                                DateTimePicker dt = compHost.Control as DateTimePicker;
                                if (dt != null)
                                    {
                                        if (dt.Name.Equals("dtStart", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            DateTime localDate = dt.Value;
                                            // The start bound is midnight of the chosen local day.
                                            // In a zone two hours ahead of UTC, that midnight
                                            // becomes 22:00 UTC of the previous day.
                                            DateTime date = new DateTime(localDate.Year, dt.Value.Month, dt.Value.Day, 0, 0, 0);
                                            mStartDate = date;
                                            DbParameter accPar = mSystemExplorer.mDbCommand.CreateParameter();

                                            accPar.DbType = DbType.DateTime;
                                            accPar.ParameterName = "@startdt";
                                            // The picker gives a local date while TIMESTAMP is
                                            // compared as UTC, so the bound is converted before it
                                            // is bound.
                                            accPar.Value = date.ToUniversalTime();
                                            mSystemExplorer.mDbCommand.Parameters.Add(accPar);
                                            StoreFilterSettings(tsItem.Name, mStartDate.ToShortDateString());
                                        }
                                        else
                                        {
                                            DateTime localDate = dt.Value;
                                            // The end bound is pushed to 23:59:59 so events on the
                                            // chosen end day are included.
                                            DateTime date = new DateTime(localDate.Year, dt.Value.Month, dt.Value.Day, 23, 59, 59);
                                            mEndDate = date;
                                            DbParameter rfidPar = mSystemExplorer.mDbCommand.CreateParameter();
                                            rfidPar.DbType = DbType.DateTime;
                                            rfidPar.ParameterName = "@enddt";
                                            rfidPar.Value = date.ToUniversalTime();
                                            mSystemExplorer.mDbCommand.Parameters.Add(rfidPar);
                                            StoreFilterSettings(tsItem.Name, mEndDate.ToShortDateString());
                                        }
                                        // The date conditions use @startdt and @enddt rather than
                                        // {0} placeholders. The values were added to
                                        // mDbCommand.Parameters above, and GetEventList clears
                                        // them after the query.
                                        tempSQL.Append(getField);
                                        tempSQL.Append(" AND ");
                                        continue;
                                }
                                else if (tsItem is ToolStripTextBox)
                                {
                                    // The text is used as typed. The key filter and
                                    // eventId_TextChanged keep it to digits or empty.
                                    tmpField = tsItem.Text;
                                    StoreFilterSettings(tsItem.Name, tsItem.Text);

                                }

                            }
                            // An empty text box or an unset combo adds no condition.
                            if (tmpField.Length > 0)
                            {
                                string condition = string.Format(getField, tmpField);
                                tempSQL.Append(condition);
                                tempSQL.Append(" AND ");
                            }
                        }
                    }
                }
            }

            // Each condition ends with " AND " (5 characters), so this strips the trailing
            // connector. For example "ID_PANEL = 3 AND AREA_INDEX = 2 AND " becomes "ID_PANEL = 3
            // AND AREA_INDEX = 2".
            if (tempSQL.Length > 5)
            {
                tempSQL.Remove(tempSQL.Length - 5, 5);
            }

            return tempSQL.ToString();
        }

        /// <summary>
        /// Keeps the human-readable filter values for the report header, keyed by control Name. An
        /// empty type, source or category text is replaced by its "all" label.
        /// </summary>
        private void StoreFilterSettings(string field, string data)
        {
            switch (field)
            {
                case "compHost1":
                    mFilterSettings.startDate = data;
                    break;
                case "compHost2":
                    mFilterSettings.endDate = data;
                    break;
                case "eventSrc":
                    if (data == string.Empty)
                    {
                        data = CultureResources.GetString("ALL_EVENT_SRC");
                    }
                    mFilterSettings.eventSrc = data;
                    break; 
                case "eventId":
                    mFilterSettings.eventSrcId = data;
                    break;
                case "eventType":
                    if (data == string.Empty)
                    {
                        data = CultureResources.GetString("s_allEvTypes");
                    }

                    mFilterSettings.eventType = data;
                    break;                  
                case "eventCategory":
                    if (data == string.Empty)
                    {
                        data = CultureResources.GetString("s_allEvCat");
                    }

                    mFilterSettings.eventCat = data;
                    break;                   
                case "panelID":
                    mFilterSettings.panelName = data;
                    break;
                case "areaId":
                    mFilterSettings.areaIndex = data;
                    break;
            }
        }

        /// <summary>
        /// Only digits and backspace are accepted. Pasted text is checked by TextChanged instead.
        /// </summary>
        private void eventId_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the key, so only digits and backspace reach the box.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
                e.Handled = true;
        }
        /// <summary>
        /// Clears the text when it can't be parsed as an Int32, which includes the text becoming
        /// empty. Used by both numeric boxes.
        /// </summary>
        private void eventId_TextChanged(object sender, EventArgs e)
        {
            ToolStripTextBox num = sender as ToolStripTextBox;
            try
            {
                // Convert.ToInt32 throws on text that isn't a valid integer, including empty text,
                // and the catch then empties the box.
                Convert.ToInt32(num.Text);
            }
            catch (Exception)
            {
                num.Text = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the context menu from the user's security rights. Get events, delete and report
        /// are added only when the right is granted; copy is always added. Each Tag is the key that
        /// mContextMenu_Opening switches on.
        /// </summary>
        public void BuildContextMenu()
        {
            mListView.ContextMenuStrip = null;           	    
            mListView.ContextMenuStrip = new ContextMenuStrip();
            // The Opening handler goes on the new menu, so it re-evaluates each item every time
            // the menu opens.
            mListView.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(mContextMenu_Opening);

            ToolStripMenuItem newMenu;

            if (GlobalData.mSecurityRights.GetStatus(GlobalData.logDevice, "cmiGetEvents"))
            {
                newMenu = (ToolStripMenuItem)mListView.ContextMenuStrip.Items.Add(CultureResources.GetString("s_cmiGetEvents"), null, getEvents_ContextMenu);
                newMenu.Tag = "cmiGetEvents";
                newMenu.ShortcutKeys = ((Keys)(Keys.Control | Keys.G));
            }

            if (GlobalData.mSecurityRights.GetStatus(GlobalData.logDevice, "cmiDelete"))
            {
                newMenu = (ToolStripMenuItem)mListView.ContextMenuStrip.Items.Add(CultureResources.GetString("s_cmiDelete"), null, DeleteEvents);
                newMenu.Tag = "cmiDelete";
                newMenu.ShortcutKeys = ((Keys)(Keys.Delete));
            }

            if (GlobalData.mSecurityRights.GetStatus(GlobalData.logDevice, "cmiReport"))
            {
                newMenu = (ToolStripMenuItem)mListView.ContextMenuStrip.Items.Add(CultureResources.GetString("s_cmiReport"), null, ViewReport);
                newMenu.Tag = "cmiReport";
                newMenu.ShortcutKeys = ((Keys)(Keys.R | Keys.Control));
            }

            newMenu = (ToolStripMenuItem)mListView.ContextMenuStrip.Items.Add(CultureResources.GetString("COPY_TO_CLIPBOARD_NAME"), null, CopyToClipboard);
            newMenu.Tag = "cmiCopy";
            newMenu.ShortcutKeys = ((Keys)(Keys.C | Keys.Control));
        }

        private void CopyToClipboard(object s, EventArgs e)
        {
            // For each selected row (at most one), the source name column is put on the clipboard.
            foreach (int index in mListView.SelectedIndices)
            {
                ListViewItem row = mListView.Items[index];
                // Copies the source name column (sub-item 5). With MultiSelect off this runs for
                // at most one row.
                Clipboard.SetDataObject(row.SubItems[5].Text, true);
            }
        }
        
        private void mContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip cms = sender as ContextMenuStrip;
            foreach (ToolStripItem item in cms.Items)
            {
                // Every menu item built in BuildContextMenu carries a string Tag, and this code
                // relies on that.
                string tag = item.Tag.ToString();
                // Apart from get events, every item is enabled just when a panel is selected.
                switch (tag)
                {
                    case "cmiGetEvents" :
                        // Reading events needs both an active system and a selected panel.
                        if (!mSystemExplorer.IsSystemActive() ||  mCurrentPanel == null)
                        {
                            item.Enabled = false;
                        }
                        else
                        {
                            item.Enabled = true;
                        }
                        break;
                    default :
                        if (mCurrentPanel == null)
                        {
                            item.Enabled = false;
                        }
                        else
                        {
                            item.Enabled = true;
                        }
                        break;
                }
            }
        }

        private void getEvents_ContextMenu(object s, EventArgs e)
        {
            // Assumes a panel is selected; the Opening handler disables this item when none is.
            mSystemExplorer.ReadLogEvents(mCurrentPanel.Index);
            // Re-applying the filter makes newly read events show up in the list.
            FilterEvents();
        }

        /// <summary>
        /// Holds the siren, fuse and tamper enum types set by SetTypes. EventLogUtils.GetName reads
        /// them when decoding EXTRA_DATA.
        /// </summary>
        private EventDetailsEnumTypes enumTypes;

        /// <summary>
        /// Holds the report inputs passed to the worker thread. The filter strings are display text
        /// for the report header, not SQL.
        /// </summary>
        class ThreadData
        {
            /// <summary>
            /// The IDs to export in order. The worker unboxes each one as int.
            /// </summary>
            public ArrayList eventList;
            public string fileName;
            public string startDate;
            public string endDate;
            public string eventType;
            public string eventSrc;
            public string eventSrcId;
            public string eventCat;
            public string panelName;
            public string areaIndex;
            /// <summary>
            /// Used by GetSingleEvent for device name lookups when a row has no EVENT_TEXT.
            /// </summary>
            public int panelId;
            /// <summary>
            /// The progress form for the threaded export, or null for the synchronous one. When it
            /// is set, the worker updates its progress, checks it for a stop request and closes it
            /// at the end.
            /// </summary>
            public SplashForm dialog;
            /// <summary>
            /// The time zone name shown in the report header. It is set by both SaveReportAs
            /// overloads from mTimeZoneInfo.Utc.
            /// </summary>
            public string timeZone;
        };
    }
}
