/*
 * Maintains the SYNC_FLAG and SYNC_STAMP tables for each panel. A device counts as synchronized
 * while a SYNC_FLAG row exists for its panel, ATSDevices type value and index. The RemoveSynchFlag
 * overloads delete that row when a record is created or modified, and ClearAll drops every row of
 * both tables for one panel. Device type names are turned into the numeric ID_TYPE through the
 * ATSDevices enum, and names that enum does not define are skipped.
 */
using DL500.Utilities.Configuration;
using DL500GUI.Reflection;
using System.Data.Common;
using System;
using DL500.Utilities; //ATSDevices

namespace DL500GUI
{
    internal class SyncTableMgr
    {
        /// <summary>
        /// The private constructor prevents instances, since every member is static.
        /// </summary>
        private SyncTableMgr()
        {

        }

        //removes the panel's rows from the "SYNC_FLAG" and "SYNC_STAMP" tables
        public static void ClearAll(int PanelId, DbCommand dbComm)
        {
            string condStr = string.Format("ID_PANEL = {0}", PanelId);

            string cmd = SqlCommandBuilder.BuildDeleteSQLCommand("SYNC_FLAG", condStr);
            DBMgr.ModifyData(dbComm, cmd);

            cmd = SqlCommandBuilder.BuildDeleteSQLCommand("SYNC_STAMP", condStr);
            DBMgr.ModifyData(dbComm, cmd);
        }
        
        //called when a new record for any device is created
        public static void RemoveSynchFlag(TMenuNodeData nodeData, string deviceType, DbCommand dbComm)
        {
            string devType = "";
            if (deviceType != null)
            {
                devType = deviceType;
            }
            // The three wireless DGP variants share one sync type. For any other device the
            // deviceType argument is ignored and the type comes from the node's menu template.
            if (devType.Equals("WirelessDGP", StringComparison.InvariantCultureIgnoreCase) || devType.Equals("WirelessDGP_1230", StringComparison.InvariantCultureIgnoreCase) || devType.Equals("WirelessDGP_1235", StringComparison.InvariantCultureIgnoreCase))
            {
                devType = "DgpDev";
            }
            else
            {
                devType = nodeData.menuTemplate.devType;
            }

            // Enum.IsDefined matches names case-sensitively, so a type not spelled exactly as an
            // ATSDevices member leaves SYNC_FLAG untouched.
            if (Enum.IsDefined(typeof(ATSDevices), devType))
            {
                string condStr = "";
                int curDevType = (int)Enum.Parse(typeof(ATSDevices), devType);
                if (devType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase)) //special case. there can be only one panel with index = 1
                {
                    // For the panel node, devKeyValue is used as the panel id. Other nodes use
                    // filterParam as the panel id and sortFieldValue as the device index.
                    condStr = string.Format("ID_PANEL = {0} AND ID_TYPE = {1} AND ID_INDEX = 1", nodeData.devKeyValue, curDevType);
                }
                else //general case
                {
                    condStr = string.Format("ID_PANEL = {0} AND ID_TYPE = {1} AND ID_INDEX = {2}", nodeData.filterParam, curDevType, nodeData.sortFieldValue);
                }

                string cmd = SqlCommandBuilder.BuildDeleteSQLCommand("SYNC_FLAG", condStr);
                DBMgr.ModifyData(dbComm, cmd);
            }
        }

        public static bool IsItemSynchronized(int panelId, string deviceType, int deviceIndex, DbCommand dbComm)
        {
            if (Enum.IsDefined(typeof(ATSDevices), deviceType))
            {
                int currDevType = (int)Enum.Parse(typeof(ATSDevices), deviceType);
                string cmd = string.Format("SELECT ID_INDEX FROM SYNC_FLAG WHERE ID_PANEL= {0} AND ID_TYPE = {1} AND ID_INDEX = {2}",
                    panelId, currDevType, deviceIndex);

                System.Collections.ArrayList arr = DBMgr.GetSingleValuesArray(dbComm, cmd);
                // Exactly one row means synchronized. Zero rows, or duplicate rows, give false.
                if (arr.Count == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        //called when an item has been modified
        public static void RemoveSynchFlag(int panelId, string deviceType, int deviceIndex, DbCommand dbComm)
        {
            string devType = "";
            if (deviceType != null)
            {
                devType = deviceType;
            }
            else
            {
                // A null type has nothing to map to ATSDevices, so the method does nothing.
                return;
            }

            if (Enum.IsDefined(typeof(ATSDevices), devType))
            {
                string condStr = "";
                int curDevType = (int)Enum.Parse(typeof(ATSDevices), devType);

                if (devType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase)) //special case. there can be only one panel with index = 1
                {
                    condStr = string.Format("ID_PANEL = {0} AND ID_TYPE = {1} AND ID_INDEX = 1", panelId, curDevType);
                }
                else //general case
                {
                    condStr = string.Format("ID_PANEL = {0} AND ID_TYPE = {1} AND ID_INDEX = {2}", panelId, curDevType, deviceIndex);
                }

                string cmd = SqlCommandBuilder.BuildDeleteSQLCommand("SYNC_FLAG", condStr);
                DBMgr.ModifyData(dbComm, cmd);
            }
        }

       
    }
}
