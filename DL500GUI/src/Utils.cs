/*
 * Holds static helpers for the GUI. They check per-device menu exceptions from GlobalData and
 * build a DGP item grid. They also format text for SQL literals and update or read columns of the
 * PANELS table. GetDBVer pulls the number between the first underscore and the next dot of a
 * firmware version string, and returns -1 for anything it cannot parse.
 */
using System;
using System.Text;
using DL500GUI.Reflection;
using System.Data.Common;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500.DB;
using DL500.Config;

namespace DL500GUI
{
    class Utils
    {
        /// <summary>
        /// The result is true only if an exception entry matches both the device type and the menu
        /// item, ignoring case, and lists deviceIndex. An entry with an empty indexList never
        /// matches.
        /// </summary>
        public static bool IsMenuItemExceptional(string deviceType, int deviceIndex, string menuItem)
        {
            foreach (MenuItemExcption excp in GlobalData.menuItemsExc)
            {
                if (excp.deviceType.Equals(deviceType, StringComparison.InvariantCultureIgnoreCase) &&
                    excp.meniItem.Equals(menuItem, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (int index in excp.indexList)
                    {
                        if (index == deviceIndex)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static DGPItemList GetDGPDetailsPropBuilder(DGPType dgpType, DGPDeviceType DGPSubType, int dgpId, DbCommand dbComm, XmlPropertyParser mPropParser, SystemExplorer sysExplorer)
        {
            return GetDGPItemsBuilder(dgpType, DGPSubType, dgpId, dbComm, mPropParser, sysExplorer);
        }

        private static DGPItemList GetDGPItemsBuilder(DGPType dgpType, DGPDeviceType DGPSubType, int dgpId, DbCommand dbComm, 
                                       XmlPropertyParser mPropParser, SystemExplorer sysExplorer)
        {
            // The default of 16 applies to every subtype other than DGPZone, and DGPZone switches
            // it to 32. This value, rather than the subtype, is passed into DGPItemList.
            int qDevType = 16;

            string sCol1 = CultureResources.GetString("FOBS_NAME");
            if (DGPSubType == DGPDeviceType.DGPZone)
            {
                qDevType = 32;
                sCol1 = CultureResources.GetString("ZONES_NAME");
            }

            DGPItemList mDGPInterface = new DGPItemList(dgpType, DGPSubType, dgpId, qDevType, sysExplorer);
            // InitDataGrid is called before the list is returned, so callers receive a populated
            // grid.
            mDGPInterface.InitDataGrid();
            return mDGPInterface;
        }

        /// <summary>
        /// For example, "O'Brien" becomes "'O''Brien'". Null or empty input becomes the unquoted
        /// NULL keyword, so the result is placed into SQL without adding quotes.
        /// </summary>
        public static string ModifyStringValueToDB(string resValue) //to avoid error while saving text values containing "'" symbols
        {
            if (resValue == null || resValue.Length == 0)
            {
                resValue = "NULL"; //not enough data
            }
            else
            {
                resValue = resValue.Replace("'", "''");
                resValue = string.Format("'{0}'", resValue);
            }
            return resValue;
        }

        public static void SetPanelSerialNumber(int panelId, string serialNo, DbCommand dbComm)
        {
            // A null serial number is stored as an empty string, and single quotes are doubled so
            // they survive inside the literal.
            string sql = string.Format("UPDATE PANELS SET ID_SERIALNO = '{0}' WHERE ID_PANEL = {1}", (serialNo ?? string.Empty).Replace("'", "''"), panelId);
            DBMgr.ModifyData(dbComm, sql);
        }

        public static void SetPanelFirmwareVer(int systemId, int panelIndex, string firmwareVer, DbCommand dbComm)
        {
            #region CODE CHANGED TO USE PANEL ID INDEX INSTEAD OF PANEL ID

            // The row is found by system id and panel index, not by ID_PANEL.
            string sql = string.Format("UPDATE PANELS SET ID_FIRMWARE = '{0}' WHERE ID_SYS = {1} AND ID_INDEX = {2}", (firmwareVer ?? string.Empty).Replace("'", "''"), systemId, panelIndex);

            #endregion

            DBMgr.ModifyData(dbComm, sql);
        }

        public static void SetPanelLang(int systemId, int panelIndex, int lang, DbCommand dbComm)
        {
            #region CODE CHANGED TO USE PANEL ID INDEX INSTEAD OF PANEL ID

            // The integer language code is written as a quoted literal.
            string sql = string.Format("UPDATE PANELS SET SYO_LANG = '{0}' WHERE ID_SYS = {1} AND ID_INDEX = {2}", lang, systemId, panelIndex);

            #endregion

            DBMgr.ModifyData(dbComm, sql);
        }

        /// <summary>
        /// For example, "V1_23.4" finds the underscore at 2 and the dot at 5, so it reads "23" and
        /// returns 23. Fewer than two characters after the underscore, no dot after it, non-numeric
        /// text, overflow or a value of zero or below all give -1.
        /// </summary>
        public static int GetDBVer(string firmwareVerStr)
        {
            int retVal = -1;
            int beginIndex = firmwareVerStr.IndexOf('_');
            if (beginIndex == -1)
            {
                return -1;
            }

            string firmwareVer = string.Empty;
            if (beginIndex + 3 > firmwareVerStr.Length)
            {
                return -1;
            }
            int endIndex = firmwareVerStr.IndexOf('.', beginIndex);
            if (endIndex == -1)
            {
                return -1;
            }
            firmwareVer = firmwareVerStr.Substring(beginIndex + 1, endIndex - beginIndex - 1);
            try
            {
                retVal = Convert.ToInt32(firmwareVer);
                if(retVal <= 0)
                {
                    retVal = -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return retVal;
        }

        public static object GetPanelTableValue(System.Data.Common.DbCommand dbCommand, int panelId, string fieldName)
        {
            // fieldName is placed directly into the query as the column name. The first value is
            // returned, or null when the panel has no row.
            string cmd = string.Format("SELECT {0} FROM PANELS WHERE ID_PANEL = {1}", fieldName, panelId);
            System.Collections.ArrayList arr = DBMgr.GetSingleValuesArray(dbCommand, cmd);
            if (arr.Count > 0)
            {
                return arr[0];
            }
            return null;
        }
    }
}
