using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DL500GUI.Reflection
{
    #region utils managed code data
    /// <summary>
    /// describes new record modes
    /// </summary>
    internal enum ENewRec
    {
        nrFirst,
        nrAtPos,
        nrRange,
    }
    /// <summary>
    /// describes selected item for test numbering
    /// </summary>
    internal enum ELocation
    {
        /// <summary>
        /// Each location type has its own way of numbering positions in the zone and output
        /// mapping.
        /// </summary>
        liPanel,
        liExpander,
        liDGP,
        liRAS
    }
    /// <summary>
    /// describes fields type in controls (e,g. combo box)
    /// fields type in db table
    /// </summary>
    internal enum EFieldsTypeTurn
    {
        ftKey,
        ftSort,
        ftDescription
    }
    internal enum ERangeChecking : int
    {
        /// <summary>
        /// The order sets the int values, so new members belong at the end.
        /// </summary>
        rcNotDef,
        rcOutOf,
        rcInUse,
        rcIsFull,
        rcOK,
    }
    /// <summary>
    /// type of select/unselect all devices
    /// </summary>
    internal enum RelatedItemService
    {
        /// <summary>
        /// search related items in context menu - not found items
        /// </summary>
        notFound,
        /// <summary>
        /// search related items in context menu - found items
        /// </summary>
        deleted,
        /// <summary>
        /// search related items in context menu - action cancel
        /// </summary>
        canceled 
    }
    /// <summary>
    /// Panel sync states
    /// </summary>
    internal enum PanelSyncType
    {
        None,
        PanelMaster,
        DLMaster,
        Upload,
        Download  
    }
    /// <summary>
    /// new record mode with its range and file
    /// </summary>
    internal struct TAddType
    {
        public ENewRec addType;
        public int fromRange;
        public int toRange;
        public string fileName;
    }
    /// <summary>
    /// select sql with its fields for editor
    /// </summary>
    internal struct TEditorSQLData2
    {
        public string selectSQL;
        public List<TFieldData> fieldsList;
    }
    /// <summary>
    /// field name and display flag
    /// </summary>
    internal struct TFieldData
    {
        public string name;
        public bool disp;
    }
    /// <summary>
    /// write sql for editor
    /// </summary>
    internal struct TWriteSQLData
    {
        public string editWriteSQL;
        public bool forEachSelected;
    }
    #endregion

    #region Tree Menu

    internal enum EventSrcDevice
    {
        /// <summary>
        /// The numbers are explicit and leave out 5, so members must not be renumbered.
        /// </summary>
        ZonesDev = 1,
        AreasDev = 2,
        RasDev = 3,
        DgpDev = 4,
        UserDev = 6,
        OutputDev = 7,
        FilterDev = 8
    }

    internal delegate void UpdatePanelLanguage(int panelIndex, int? language);

    /// <summary>
    /// TabPage Name, for Description lable measures
    /// </summary>
    internal enum TabPageType : int
    {
        programmingTree,
        userTree,
        eventLog,
        commandControl
    }

    /// <summary>
    /// use to SearchForRelatedItemService
    /// </summary>
    internal enum EContextMenuItems : int // build-in context menu
    {
        /// <summary>
        /// The values are explicit because menu items are looked up by these numbers.
        /// </summary>
        cmiNew = 0,
        cmiDelete = 1,
        cmiArm = 2,
        cmiDisarm = 3,
        cmiInhibit = 4,
        cmiUninhibit = 5,
        cmiArmAll = 6,
        cmiDisArmAll = 7,
        cmiStatus = 8,
        cmiReport = 9,
        cmiNewAtLocation = 10,
        cmiPanelDelete = 11,
        cmiUserReport = 12,
        cmiTemplate = 13,
        cmiSetTime = 14,
        cmiSyncPanelMaster = 15,
        cmiSyncDWMaster = 16,
        cmiSyncReport = 17,
        cmiFilter = 18,
        cmiCopy = 19,
        cmiCut = 20,
        cmiPaste = 21,
        cmiUpload = 22,
        cmiDownload = 23,
        cmiChangeKey = 24,
        cmiClear = 25,
        cmiSchedulerView = 26
    }

    /// <summary>
    /// internal use to ViewMgr class
    /// </summary>
    internal enum ControlDevice
    {
        System,
        Panel,
        ZoneDev,
        AreaDev,
        OutputDev,
        RasDev,
        DgpDev
    }
    #endregion
}
