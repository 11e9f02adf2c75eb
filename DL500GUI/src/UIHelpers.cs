using System;
using System.Collections.Generic;
using System.Collections;

using DL500.Api;
using DL500.Config;
using DL500.DB;
using DL500.Panel.Connection;
using DL500GUI.Reflection;
using Template = DL500.Panel.Template;
using DL500GUI.Api;

namespace DL500GUI
{
    #region delegates definitions

    /// <param name="panelId"></param>
    internal delegate void DeviceCountChanged(int panelId);
    /// <summary>
    /// delegate for perform any tree node action
    /// </summary>
    /// <param name="actionType">action type</param>
    /// <param name="param">parameter can be null</param>
    /// <param name="sender">it is mean modal form</param>
    /// <returns>true if action success<br>false if in another case</returns>
    internal delegate bool PreformDeviceAction(EContextMenuItems actionType, object param, object sender);
    /// <summary>
    /// The threadIndex value is the same as ThreadData.threadId.
    /// </summary>
    internal delegate void UpdateThreadListDelegate(int threadIndex);
    internal delegate void OnAddNew();
    /// <summary>
    /// type of displayng events in table
    /// </summary>
    internal enum TaskViewType : int
    {
        /// <summary>
        /// The values are explicit because the view type may be kept as an int.
        /// </summary>
        None = 0,
        Regular = 1,
        Exceptional = 2,
        Mixed = 3,
    }
    /// <summary>
    /// return current selected panel and id of this panel
    /// </summary>
    /// <returns>panel name</returns>
    internal delegate string SelectedPanel(out int panelId);
    internal delegate List<string> OnGetFilterData();
    /// <summary>
    /// The result is keyed by an int, with the task list for that key.
    /// </summary>
    internal delegate Dictionary<int, List<CalendarTaskData>> OnDateChaged(DateTime dateTime, int scheduleIndex, TaskSchedulMode mode);
    internal delegate void ProgressStartDelegate(IProgressIndicator progressIndicator);
    #endregion

    #region Public data types

    /// <summary>
    /// these structure is used for transport speciific data to preform method
    /// </summary>
    internal struct AdditionalDeviceData
    {
        /// <summary>
        /// this member will be used as temporary storage for additional data to preform method for specific device
        /// </summary>
        public object paramValue;
        /// <summary>
        /// type name of device
        /// users defined device by value - "UserDev"
        /// </summary>
        public string deviceType;
        /// <summary>
        /// table name for select, update and delete actions
        /// </summary>
        public string tableName;
    }
    /// <summary>
    /// Additional data for create users report
    /// </summary>
    internal struct ReportData
    {
        /// <summary>
        /// file path where create user report
        /// </summary>
        public string filePath;
        /// <summary>
        /// title for report e.g. drivers for users group
        /// </summary>
        public string reportTitle;
        /// <summary>
        /// subtitle excel sheet for group e.g. users
        /// </summary>
        public List<string> reportSubTitle;
        /// <summary>
        /// tree node to info about device in that node        
        /// </summary>
        public TNodeData itemData;
        /// <summary>
        /// should be null
        /// </summary>
        public ArrayList itemList;
        /// <summary>
        /// splash form
        /// </summary>
        public SplashForm form;
    }
    #region threads

    /// <summary>
    /// Everything a panel upload or download thread needs, handed to it as one value.
    /// </summary>
    internal struct ThreadData
    {
        /// <summary>
        /// start function for thread action
        /// </summary>
        public ProgressStartDelegate startProcess;
        /// <summary>
        /// function for update status in UI
        /// </summary>
        public IProgressIndicator progressIndicator;
        /// <summary>
        /// dialog form - panel upload/download
        /// </summary>
        public MultiPanelProgressDlg dialogForm;
        /// <summary>
        /// thread index
        /// </summary>
        public int threadId;
        /// <summary>
        /// add running thread to queue
        /// </summary>
        public UpdateThreadListDelegate updateThreadListFun;
        /// <summary>
        /// indicate of panel which is in state syncronize
        /// </summary>
        public int panelIndex;
        /// <summary>
        /// ignore language db syncronize of panel
        /// </summary>
        public bool ignoreLanguage;
        /// <summary>
        /// update UI with new panel language
        /// </summary>
        public UpdatePanelLanguage updatePanelLanguageFun;
    }
    #endregion

    #endregion
}

namespace DL500GUI.Reflection
{
    #region Public data types

    /// <summary>
    /// this structure is used when system task is validated for limitation
    /// </summary>
    internal struct TTableData
    {
        /// <summary>
        /// type of record table
        /// </summary>
        public string tableName;
        /// <summary>
        /// key name e.g. for table zone key is ZoneSeq
        /// </summary>
        public string keyFieldName;
        /// <summary>
        /// array of values for key e.g. all zones (enabled and disabled)
        /// </summary>
        public ArrayList keyValuesList;
        /// <summary>
        /// field name for record e.g for table Zone select static mode (field name is Input_mode)
        /// </summary>
        public string selectedFieldName;
    }

    /// <summary>
    /// this structure is used when system task is executed for any devices (e.g. zones, outputs)
    /// </summary>
    internal struct TUIEditorData
    {
        /// <summary>
        /// count of key ids e.g. 10 selected zones     
        /// </summary>
        public int SelectCount;      
        /// <summary>
        /// holds data for disp sql for editboxes and comboboxes        
        /// </summary>
        public TEditorSQLData2 EditDispSQL;  
        /// <summary>
        /// colection of write sql data
        /// </summary>
        public List<TWriteSQLData> EditWriteSQL;
        /// <summary>
        /// holds selected valued index (zones)
        /// zones 1/2 e.g
        /// </summary>
        public List<int> selectedValues;
        /// <summary>
        /// holds all device values (zones) from table
        /// </summary>
        public List<UIDeviceData> AllValues;                       
    }
    /// <summary>
    /// holds sql to values and items for limitation
    /// </summary>
    internal struct SqlValues
    {
        public string Sql;
        public Dictionary<int, LimitItem> ValueItems;
    }
    /// <summary>
    /// this structure is used for create filters
    /// </summary>
    internal struct ConditionFilterData
    {
        public Type firstType;
        public Type[] secondTypeList;
        /// <summary>
        /// if first type is us placed system - fourthType is existing
        /// </summary>
        public Type fourthType;
        public List<List<ItemData2>> itemsList;
    }
    /// <summary>
    /// structure for limitations
    /// </summary>
    internal struct ValidationRule
    {
        /// <summary>
        /// The result of this query is compared with result using the relation.
        /// </summary>
        public string sql;
        public CompSign relation;
        /// <summary>
        /// nullable result value
        /// </summary>
        public int? result;
        public string text;
    }
    /// <summary>
    /// The member spellings are used as they stand, since renaming would break any code that refers
    /// to them by name.
    /// </summary>
    internal enum CompSign
    {
        smaller,
        equal,
        grater,
        compare
    }
    internal struct TPair
    {
        public int first;
        public int second;
    }
    internal struct ReportItem
    {
        public int sortOrder;
        public string description;
        public string value;
        public bool propHeader;
        public bool hide;
    }
    internal struct LimitItem
    {
        public string Field;
        public object Default;
    }

    internal enum DeviceMenuControlType
    {
        TreeView,
        ListView,
        CommandControl
    }

    #endregion
}

namespace DL500GUI
{
    /// <summary>
    /// Custom ui editor form type
    /// </summary>
    internal enum ButtonType
    {
        OK,
        Cancel,
        Convert
    }
    /// <summary>
    /// schduler mode
    /// </summary>
    internal enum TaskSchedulMode
    {
        Week,
        Month,
    }
    /// <summary>
    /// type of DGP1235 - fob keypad
    /// </summary>
    internal enum DGPDeviceType
    {
        DGPZone,
        DGPFob
    }
    /// <summary>
    /// DGP Type
    /// </summary>
    internal enum DGPType
    {
        DGP1230,
        DGP1234,
        DGP1235
    }
    /// <summary>
    /// i.e Relay, Logical, Pulse
    /// </summary>
    internal enum SpecType
    {
        value,
        hide
    }
    /// <summary>
    /// property type in table
    /// </summary>
    internal enum PropertyType
    {
        propType,
        propMin,
        propMax
    }
    /// <summary>
    /// types of alarm/trouble reporting
    /// </summary>
    internal enum ProtocolCIDTypes : int
    {
        /// <summary>
        /// The numbers are protocol codes kept in panel data, so they must not be renumbered.
        /// </summary>
        CID = 1,
        OH_CID = 9,
        SMS_CID = 14
    }
    /// <summary>
    /// types of VDS alarm
    /// </summary>
    internal enum ProtocolVDSTypes : int
    {
        /// <summary>
        /// The number is a protocol code kept in panel data and must not change.
        /// </summary>
        VDS = 22
    }
    /// <summary>
    /// interface between ViewMgr and right click
    /// solve cyclic reference between ViewMgr and TreeClickHandlers and save assembly
    /// </summary>
    internal interface IViewMgr
    {
        /// <summary>
        /// solve right click on grey object
        /// </summary>
        void RemoveSelction();
        /// <summary>
        /// build all records in context menu
        /// </summary>
        void BuildContextMenu();
        /// <summary>
        /// select panel in all UI locations (panel combobox, help search TV)
        /// </summary>
        /// <param name="currentPanel">panel item</param>
        void SelectedPanelChanged(DeviceItemData currentPanel);
    }
}

namespace DL500GUI.Api
{
    /// <summary>
    /// asks whether the panel has to be migrated
    /// </summary>
    internal delegate bool MigrationRequiredDelegate(IncorrectPanelException reason, int panelIndex, out string panelFwVer);
}
