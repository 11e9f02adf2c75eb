/*
 * Keeps an in-memory list of condition filters and checks each one against the panel's device
 * tables. Each filter has a panel ID, a filter ID and two parallel arrays: one holds source
 * classes and one holds object numbers. The list is filled by Refresh from CONDITION_FILTERS or by
 * Add, and every query runs through the one DbCommand passed to the constructor. The parameterless
 * Validate reports filters that point at objects with no row in their table. The other Validate
 * reports filters that reference one given device.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace DL500GUI
{
    /// <summary>
    /// Read filters and validate
    /// </summary>
    class CndFilterVal
    {
        /// <summary>
        /// Columns come back in this order: panel, index, four source classes, four object numbers.
        /// StoreRecord reads them by position, so reordering this list breaks it.
        /// </summary>
        public const string filterReadSQL = "SELECT ID_PANEL, ID_INDEX, FLT_EV_SRC_CLASS1, FLT_EV_SRC_CLASS2, FLT_EV_SRC_CLASS3, FLT_EV_SRC_CLASS4, FLT_EV_OBJ_NO1, FLT_EV_OBJ_NO2, FLT_EV_OBJ_NO3, FLT_EV_OBJ_NO4 FROM CONDITION_FILTERS WHERE ID_PANEL = {0}";

        /// <summary>
        /// Each lookup query takes the panel ID as {0} and the object number as {1}. A lookup that
        /// returns any row means the referenced object exists.
        /// </summary>
        private const string inputSql = "SELECT ID_INDEX FROM ZONES WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string areaSql = "SELECT ID_INDEX FROM AREAS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string usereSql = "SELECT ID_INDEX FROM PANELUSERS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string dgpSql = "SELECT ID_INDEX FROM DGPS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string rasSql = "SELECT ID_INDEX FROM RASES WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string filterSql = "SELECT ID_INDEX FROM CONDITION_FILTERS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string userGrpSql = "SELECT ID_INDEX FROM USER_GROUPS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";
        const string outputSql = "SELECT ID_INDEX FROM OUTPUTS WHERE ID_PANEL = {0} AND ID_INDEX = {1}";


        /// <summary>
        /// Maps a source name to its lookup query. The keys must equal the member names of
        /// Reflection.EventSrcDevice, because Validate indexes this map with Enum.GetName.
        /// </summary>
        Dictionary<string, string> mSqlValidRules;
        List<FilterData> mFilterList;
        DbCommand mDbCommand;
        int mCurrentSysNo;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentSysNo"></param>
        /// <param name="dbCommand"></param>
        public CndFilterVal(int currentSysNo, DbCommand dbCommand)
        {
            mFilterList = new List<FilterData>();
            mDbCommand = dbCommand;
            mCurrentSysNo = currentSysNo;
            mSqlValidRules = new Dictionary<string, string>();
            InitValidRuleList();
        }

        /// <summary>
        /// Returns the text before the first "AND". For inputSql that is "SELECT ID_INDEX FROM
        /// ZONES WHERE ID_PANEL = {0} ", which leaves only the panel placeholder.
        /// </summary>
        string ModifySqlString(string sql)
        {
            string[] TkSpace = new string[] {"AND"};
            int ii = 5;
            string[] TxtArray = sql.Split(TkSpace, ii, StringSplitOptions.None);
            return TxtArray[0];
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this may run only once per instance, which
        /// is why the constructor calls it.
        /// </summary>
        void InitValidRuleList()
        {
            mSqlValidRules.Add("ZonesDev", inputSql);
            mSqlValidRules.Add("AreasDev", areaSql);
            mSqlValidRules.Add("UserDev", usereSql);
            mSqlValidRules.Add("DgpDev", dgpSql);
            mSqlValidRules.Add("RasDev", rasSql);
            mSqlValidRules.Add("FilterDev", filterSql);
            mSqlValidRules.Add("UserGrpDev", userGrpSql);
            mSqlValidRules.Add("OutputDev", outputSql);
        }

        /// <summary>
        /// Reset
        /// </summary>
        /// <param name="panelId">the one to edit </param>
        public void Refresh(int panelId)
        {
            // Any filters added in memory are dropped before the reload, not merged.
            mFilterList.Clear();
            string sql = string.Format(filterReadSQL, panelId);
            List<object[]> objs = DBMgr.GetArray(mDbCommand, sql);

            for (int ii = 0; ii < objs.Count; ii++)
            {
                StoreRecord(objs[ii]);
            }
        }

        /// <summary>
        /// Store filters
        /// </summary>
        /// <param name="rec"></param>
        void StoreRecord(object[] rec)
        {
            // Columns that hold DBNull are skipped, so their array slot stays 0. Validate treats
            // an object number of 0 as an unused slot.
            FilterData filter = new FilterData();
            byte[] sources = new byte[FilterData.COUNT];
            ushort[] devices = new ushort[FilterData.COUNT];

            for (int ii = 0; ii < rec.Length; ii++)
            {
                if (rec[ii] != System.DBNull.Value)
                {
                    switch (ii)
                    {
                        case 0:
                            filter.PanelId = Convert.ToInt32(rec[0]);
                            break;
                        case 1:
                            filter.FilterId = Convert.ToInt32(rec[1]);
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            // Columns 2 to 5 go to slots 0 to 3; for example, column 4 goes to
                            // sources[2].
                            sources[ii-2] = Convert.ToByte(rec[ii]);
                            break;
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                            // Columns 6 to 9 go to slots 0 to 3, so devices[k] pairs with
                            // sources[k].
                            devices[ii-6] = Convert.ToUInt16(rec[ii]);
                            break;
                    }
                }
         
            }
            filter.Source = sources;
            filter.Device = devices;
            mFilterList.Add(filter);
        }

        /// <summary>
        /// Add a filter
        /// </summary>
        /// <param name="item"></param>
        public void Add(FilterData item)
        {
            mFilterList.Add(item);
        }

        /// <summary>
        /// Add a filter
        /// </summary>
        /// <param name="panelId"></param>
        /// <param name="filterId"></param>
        /// <param name="sources"></param>
        /// <param name="devices"></param>
        public void Add(int panelId,
                                    int filterId,
                                    byte[] sources,
                                    ushort[] devices)
        {
            FilterData filter = new FilterData();
            filter.PanelId = panelId;
            filter.FilterId = filterId;
            filter.Source = sources;
            filter.Device = devices;
            mFilterList.Add(filter);
        }

        /// <summary>
        /// Remove a filter by givenIndex
        /// </summary>
        /// <param name="panelId"></param>
        /// <param name="filterId"></param>
        public void RemoveAt(int panelId,
                                    int filterId)
        {
            // The break matters because removing an item and then continuing the foreach makes
            // List throw InvalidOperationException. Only the first filter that matches is removed.
            foreach (FilterData filter in mFilterList)
            {
                if (filter.PanelId == panelId && filter.FilterId == filterId)
                {
                    mFilterList.Remove(filter);
                    break;
                }
            }
        }

        /// <summary>
        /// Clear filters
        /// </summary>
        public void Clear()
        {
            mFilterList.Clear();
        }

        /// <summary>
        /// Returns one FilterRecord for each filter that has a slot whose lookup finds no row. The
        /// devices array must be at least as long as the sources array.
        /// </summary>
        public List<FilterRecord> Validate()
        {
            List<FilterRecord> errFilters = new List<FilterRecord>();
            foreach (FilterData filter in mFilterList)
            {
                byte[] sources = filter.Source;
                // ii follows the position inside sources so that the same slot is read in devices.
                int ii = 0; 
                foreach (byte source in sources)
                {
                    // A source class that is not an EventSrcDevice value is skipped without a
                    // check, but ii still moves on at the bottom of the loop.
                    if (Enum.IsDefined(typeof(Reflection.EventSrcDevice), (int)source) == true)
                    {
                        string sourceName = Enum.GetName(typeof(Reflection.EventSrcDevice), source);
                        object[] parms = new object[2];
                        parms[0] = filter.PanelId;
                        ushort[] devices = filter.Device;

                        // An object number of 0 means the slot is empty. ii is increased here
                        // because continue skips the ii++ at the end of the loop.
                        if (devices[ii] == 0)
                        {
                            ii++;
                            continue; 
                        }

                        parms[1] = devices[ii]; 
                        // If the enum name has no entry in mSqlValidRules, the indexer throws
                        // KeyNotFoundException.
                        string sql = mSqlValidRules[sourceName];
                        SqlCommandBuilder.SetParams(ref sql, parms);
                        ArrayList objs = DBMgr.GetSingleValuesArray(mDbCommand, sql);
                        if (objs.Count == 0)
                        {
                            FilterRecord newRecord = new FilterRecord(filter.PanelId, filter.FilterId);
                            errFilters.Add(newRecord);
                            // Leaves this filter after its first failed slot, so each filter
                            // appears in the result at most once.
                            break;
                        }
                    }
                    ii++;
                }
            }
            return errFilters;
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <param name="devName"></param>
        /// <param name="panelId"></param>
        /// <param name="deviceIndex"></param>
        /// <returns></returns>
        public List<FilterRecord> Validate(string devName, int panelId, int deviceIndex)
        {
            // Returns the filters on panelId that contain a slot pairing devName's source number
            // with deviceIndex. If devName is not an EventSrcDevice member name, the result is
            // empty. Enum.IsDefined compares the string case-sensitively.
            List<FilterRecord> errFilters = new List<FilterRecord>();

            if (Enum.IsDefined(typeof(Reflection.EventSrcDevice), devName) == true)
            {
                // Turns the member name into its numeric value, which is the form stored in
                // FilterData.Source.
                int sourceNo = (int)Enum.Parse(typeof(Reflection.EventSrcDevice), devName);

                foreach (FilterData filter in mFilterList)
                {
                    if (filter.PanelId == panelId)
                    {
                        byte[] sources = filter.Source;
                        ushort[] devices = filter.Device;

                        bool invalid = false; 

                        for (int ii = 0; ii < sources.Length; ii++)
                        {
                            // Example: if sourceNo is 3 and deviceIndex is 12, a filter with
                            // sources[2] == 3 and devices[2] == 12 matches. The break means the
                            // filter is added only once, even if several slots match.
                            if (sources[ii] == sourceNo && devices[ii] == deviceIndex)
                            {
                                invalid = true;
                                break;
                            }
                        }

                        if (invalid == true)
                        {
                            FilterRecord newRecord = new FilterRecord(panelId, filter.FilterId);
                            errFilters.Add(newRecord); 
                        }
                    }
                }
            }
            return errFilters;
        }
    }

}
