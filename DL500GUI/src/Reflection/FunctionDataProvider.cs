/*
 * Reads and writes the per-panel data that function editors need. PrepareDeviceList collects
 * name/index pairs for areas, RASes, triggers, user groups and outputs from the database, plus the
 * UGOptions enum built at runtime by a TypeMaker. All of these are returned under fixed string
 * keys. GetFunctionData resolves a device's ID_INDEX, fills placeholders in a caller-supplied
 * query and unpacks the first row. SaveFunctionData writes such a FunctionData back, and its
 * relation and device indexes are the ones GetFunctionData returns through its out parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DL500.Utilities.Configuration;
using DL500.Utilities;
using DL500GUI;
using DL500.DB;
using System.Data.Common;
using System.Windows.Forms;

namespace DL500GUI.Reflection
{
    internal static class FunctionDataProvider
    {
        
        /// <summary>
        /// Each entry pairs a display name (column 1, cast to string) with ID_INDEX (column 0, cast
        /// to int). Each key is added exactly once, because Dictionary.Add would throw on a
        /// repeated key. A panel with no rows in a table still gets an empty list under that key.
        /// </summary>
        public static Dictionary<string, List<ItemData2>> PrepareDeviceList(int panelId, DbCommand dbCommand, TypeMaker typeMaker)
        {
            Dictionary<string, List<ItemData2>> list = new Dictionary<string, List<ItemData2>>();

            #region Prepare Area list

            string sql = string.Format("SELECT ID_INDEX, ARA_NAME FROM AREAS WHERE ID_PANEL = {0}", panelId);
            List<object[]> values = DBMgr.GetArray(dbCommand, sql);
            List<ItemData2> AreasList = new List<ItemData2>();
            foreach (object[] value in values)
            {
                ItemData2 area = new ItemData2((string)value[1], (int)value[0]);
                AreasList.Add(area);
            }
            list.Add("AreaDev", AreasList);
            #endregion


            #region Prepare RAS list
            sql = string.Format("SELECT ID_INDEX, RASA_NAME FROM RASES WHERE ID_PANEL = {0}", panelId);
            values = DBMgr.GetArray(dbCommand, sql);
            List<ItemData2> RasesList = new List<ItemData2>();
            foreach (object[] value in values)
            {
                ItemData2 ras = new ItemData2((string)value[1], (int)value[0]);
                RasesList.Add(ras);
            }
            list.Add("RasDev", RasesList);

	        #endregion

            #region Prepare Trigger list

            sql = string.Format("SELECT ID_INDEX, TRIGGER_NAME FROM TRIGGERS WHERE ID_PANEL = {0}", panelId);
            values = DBMgr.GetArray(dbCommand, sql);
            List<ItemData2> TriggersList = new List<ItemData2>();
            foreach (object[] value in values)
            {
                ItemData2 trig = new ItemData2((string)value[1], (int)value[0]);
                TriggersList.Add(trig);
            }
            list.Add("TriggerDev", TriggersList);

            #endregion

            #region User Group List

            sql = string.Format("SELECT ID_INDEX, UGA_NAME FROM USER_GROUPS WHERE ID_PANEL = {0}", panelId);
            values = DBMgr.GetArray(dbCommand, sql);
            List<ItemData2> ugList = new List<ItemData2>();
            foreach (object[] value in values)
            {
                ItemData2 trig = new ItemData2((string)value[1], (int)value[0]);
                ugList.Add(trig);
            }
            list.Add("UsergroupDev", ugList);

            #endregion

            // Unlike the other lists, this one comes from the runtime enum type rather than from a
            // table, so it does not depend on panelId.
            List<ItemData2> paramsList = new List<ItemData2>();
            #region User Group Parameter List

            Type pattern = typeMaker.GetDefType("UGOptions");
            // The cast to int[] relies on UGOptions having an int underlying type. GetValues and
            // GetNames both order by value, so enumNames[i] is the name of intVals[i].
            int[] intVals = (int[])Enum.GetValues(pattern);
            string[] enumNames = Enum.GetNames(pattern);
            int i = 0;
            foreach (int intVal in intVals)
            {
                ItemData2 data = new ItemData2(enumNames[i], intVal);
                data.onlyName = true;
                paramsList.Add(data);
                i++;
            }
            list.Add("UserGrpParams", paramsList);

            #endregion

            #region Prepare Output List

            sql = string.Format("SELECT ID_INDEX, OUTA_NAME FROM OUTPUTS WHERE ID_PANEL = {0}", panelId);
            values = DBMgr.GetArray(dbCommand, sql);

            List<ItemData2> OutputList = new List<ItemData2>();
            foreach (object[] value in values)
            {
                ItemData2 out1 = new ItemData2((string)value[1], (int)value[0]);
                OutputList.Add(out1);
            }
            list.Add("OutputDev", OutputList);

            #endregion


            return list;
        }

        #region GetFunctionData
        /// <summary>
        /// The table, key field and key value come from additionalData, and only keyValuesList[0]
        /// is used. An empty result, a short row or a failed cast lands in the catch block. There
        /// the error is shown and the method returns null with relationIndex -1; deviceIndex keeps
        /// whatever it held when the failure happened.
        /// </summary>
        public static FunctionData GetFunctionData(string sql, int panelId,TTableData additionalData, DbCommand dbCommand, out int deviceIndex, out int relationIndex)
        {
            // The out parameter must be assigned on every path, including the catch path, so it is
            // set before the try.
            deviceIndex = 0;
            try
            {
                string lsql = string.Format("SELECT ID_INDEX FROM {0} WHERE {1} = {2}", additionalData.tableName, additionalData.keyFieldName, additionalData.keyValuesList[0]);
                ArrayList values = DBMgr.GetSingleValuesArray(dbCommand, lsql);
                deviceIndex = (int)values[0];

                // For example, with deviceIndex 7 and panelId 3, "WHERE ID_INDEX = {ID_INDEX} AND
                // ID_PANEL = {ID_PANEL}" becomes "WHERE ID_INDEX = 7 AND ID_PANEL = 3".
                string newSql = sql.Replace("{ID_INDEX}", deviceIndex.ToString());
                newSql = newSql.Replace("{ID_PANEL}", panelId.ToString());

                List<object[]> tabledatas = DBMgr.GetArray(dbCommand, newSql);
                // The query must return at least eight int columns. Column 4 is the relation
                // index, and columns 0–3 and 5–7 feed the FunctionData constructor in that order.
                relationIndex = (int)tabledatas[0][4];

                FunctionData data = new FunctionData((int)tabledatas[0][0],
                                    (int)tabledatas[0][1], (int)tabledatas[0][2], (int)tabledatas[0][3]
                                    , (int)tabledatas[0][5], (int)tabledatas[0][6], (int)tabledatas[0][7]);

                return data;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                relationIndex = -1;
                return null;
            }
        }

        /// <summary>
        /// Replaces the function stored under the (relation, device index, panel) key. The delete
        /// runs first so the insert leaves a single row for that key.
        /// </summary>
        public static void SaveFunctionData(FunctionData calendarFunction, int panelId, int deviceindex,int relationIndex, DbCommand dbCommand)
        {
            string sql = string.Format("DELETE FROM FUNCTIONS WHERE ID_RELATION = {0} AND ID_INDEX = {1} AND ID_PANEL = {2}",
                relationIndex, deviceindex, panelId);

            DBMgr.ModifyData(dbCommand, sql);

            // The values are inserted unquoted and map as follows: Function to FUNCTION_TYPE, Mode
            // to SUB_TYPE, DeviceIndex to DEVICE, Areas to AREAS, and DeviceIndex2–4 to DEVICE2–4.
            sql = string.Format("INSERT INTO FUNCTIONS " +
              "(ID_PANEL," +
              "ID_RELATION," +
              "ID_INDEX," +
              "FUNCTION_TYPE," +
              "SUB_TYPE," +
              "DEVICE, " +
              "AREAS, " +
              "DEVICE2," +
              "DEVICE3," +
              "DEVICE4)" +
              "VALUES ( {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})",
              panelId, relationIndex, deviceindex, calendarFunction.Function, calendarFunction.Mode, calendarFunction.DeviceIndex,
              calendarFunction.Areas, calendarFunction.DeviceIndex2, calendarFunction.DeviceIndex3, calendarFunction.DeviceIndex4);

            DBMgr.ModifyData(dbCommand, sql);
        }
        #endregion
    }
}
