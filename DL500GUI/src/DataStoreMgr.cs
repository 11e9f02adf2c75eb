/*
 * Static helpers move device configuration records between the database and the property grid, and
 * create, number and delete those records. Reads build SELECT statements over a list of key values
 * with SqlCommandBuilder, run them through DBMgr and hand the row values to a PropertyBuilder.
 * When several keys are selected, only the values that every row shares are shown. Fields with
 * their own read SQL are fetched through GetData, which fills statement parameters from the record
 * itself, and are turned into text or device collections according to their editor type. Writes
 * either update one column for all keys through a bound parameter, or run a property's write
 * statements for each key and each selected item. Record creation picks free sort numbers inside
 * the device range, inserts defaults and follow-up rows, and reads back the new identity on the
 * same command.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Globalization;
using System.Data;
using DL500GUI.Reflection;
using DL500.Utilities;

namespace DL500GUI
{
    /// <summary>
    /// Every member is static. Each method receives the DbCommand to run on, so all statements
    /// issued by one call share that command and its connection.
    /// </summary>
    class DataStoreMgr
    {
        /// <summary>
        /// The private constructor keeps callers from creating instances.
        /// </summary>
        private DataStoreMgr() { }                

        /// <summary>
        /// Read Data by keyValue
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keyField"></param>
        /// <param name="keyValue"></param>
        /// <param name="propBuilder"></param>
        /// <param name="dbComm"></param>
        public static void ReadData(
            string tableName, 
            string keyField, 
            int? keyValue, 
            PropertyBuilder propBuilder, 
            DbCommand dbComm,
            TypeMaker typeMaker
            )
        {
            // The single key is passed on unchanged as the only list item, even when it is null.
            // The list overload then takes its one-row path when exactly one record matches.
            ArrayList list = new ArrayList();
            list.Add(keyValue);
            ReadData(tableName, keyField, list, propBuilder, dbComm, typeMaker);
        }
        /// <summary>
        /// Builds a text copy of the selected records. Each row becomes a comma-separated list of
        /// SQL literals in recordsList, and the joined column names go to sqlFieldsData. When
        /// sortField is given, that column's values are also returned in sortedFieldData, in the
        /// same order as the rows.
        /// </summary>
        public static CopyPasteData ReadData(
            string tableName, 
            string keyField, 
            string sortField,
            ArrayList keyValues, 
            PropertyBuilder propBuilder, 
            DbCommand dbComm
            )
        {
            CopyPasteData retData = new CopyPasteData();
            retData.recordsList = new List<string>();
            ArrayList columnNames = new ArrayList();
            ArrayList dbColumns = new ArrayList();
            string sql = "";
            // The key column is qualified with the table name: tableName T and keyField K give
            // "T.K". The IN condition built from it covers every key in keyValues.
            string queryField = string.Format("{0}.{1}",tableName, keyField);            
            string condition = DL500GUI.SqlCommandBuilder.BuildINConditions(queryField, keyValues);
            // The ORDER BY is appended to the condition string itself. Both the sort-column query
            // and the full-column query below therefore use the same filter and the same sort
            // order.
            if (sortField != null)
                condition = string.Format("{0} ORDER BY {1}", condition, sortField);
            if (sortField != null)
            {
                retData.sortedFieldData = new ArrayList();
                // Reads only the sort column for the selected keys, giving one value per matching
                // record.
                sql = DL500GUI.SqlCommandBuilder.BuildSelectSQLCommand(tableName, sortField, condition, null);
                retData.sortedFieldData = DBMgr.GetSingleValuesArray(dbComm, sql);
            }

            // Fills columnNames with the columns the builder maps for this device type. The same
            // list drives the select list and the sqlFieldsData header, so values and names line
            // up by position.
            propBuilder.GetPropertyNames(columnNames, dbColumns);
            TTableData tableData = new TTableData();
            tableData.tableName = tableName;
            tableData.keyFieldName = keyField;
            tableData.keyValuesList = keyValues;
            // The builder is given the table, key column and key list before any values are read.
            propBuilder.SetAdditionalData(tableData);
            List<object[]> dataTable = null;
            sql = DL500GUI.SqlCommandBuilder.BuildSelectSQLCommand(tableName, columnNames, condition, null);

            dataTable = DBMgr.GetArray(dbComm, sql);
            StringBuilder line;            
            string resStr;
            // Each row becomes a list of SQL literals. Nulls and empty values become NULL, strings
            // are single-quoted, byte arrays become hex literals and every other value uses
            // ToString. For example, the row {5, "Front", null, byte[]{0x0A, 0xFF}} becomes "5,
            // 'Front', NULL, 0x0AFF".
            foreach (object[] result in dataTable)
            {
                line = new StringBuilder();                
                foreach (object item in result)
                {
                    if (item == null)
                    {
                        // A null value from the data layer is written as the keyword NULL.
                        line.Append("NULL");
                    }
                    else if (item.ToString().Length == 0)
                    {
                        // Any value whose text is empty, such as an empty string or DBNull, is
                        // also written as NULL, so no '' literal is produced.
                        line.Append("NULL");
                    }
                    else if (item is string)
                    {
                        line.Append(string.Format("'{0}'", item));
                    }
                    else if (item is byte[])
                    {
                        // Byte arrays are written as a 0x-prefixed hex literal by
                        // ConvertByteIntoString.
                        resStr = ConvertByteIntoString((byte[])item);
                        line.Append(resStr);
                    }
                    else
                    {
                        line.Append(item.ToString());
                    }
                    // Every value gets a trailing separator, and the last separator is trimmed
                    // after the loop.
                    line.Append(", ");                    
                }
                // The length check covers a row with no columns, where there is no trailing ", "
                // to remove.
                if (line.Length > 2)
                {
                    line.Remove(line.Length - 2, 2);
                }
                retData.recordsList.Add(line.ToString());
            }
            // The column header is joined the same way: columns NAME and TYPE give "NAME, TYPE".
            // An empty column list gives an empty string.
            StringBuilder collums = new StringBuilder();
            foreach (string item in columnNames)
            {
                collums.Append(item);
                collums.Append(", ");
            }
            if (collums.Length > 2)
            {
                collums.Remove(collums.Length - 2, 2);
            }
            retData.sqlFieldsData = collums.ToString();
            return retData;
        }        
        /// <summary>
        /// Loads the records for the given keys into the property builder. One matching row sets
        /// the properties directly, and each field with its own read SQL is then resolved into a
        /// description or device list by its editor type. Several rows show only the values common
        /// to all of them, and fields with read SQL are compared key by key. When no row matches,
        /// neither branch runs and the builder keeps its previous values.
        /// </summary>
        public static void ReadData(
            string tableName, 
            string keyField, 
            ArrayList keyValues, 
            PropertyBuilder propBuilder, 
            DbCommand dbComm,
            TypeMaker typeMaker
            )
        {
            ArrayList columnNames = new ArrayList();
            ArrayList dbColumns = new ArrayList();            
             
            // columnNames gives the select list. dbColumns holds the property specs that are
            // walked later to find fields with their own ReadSQL.
            propBuilder.GetPropertyNames(columnNames, dbColumns);
            TTableData tableData = new TTableData();
            tableData.tableName = tableName;
            tableData.keyFieldName = keyField;
            tableData.keyValuesList = keyValues;
            propBuilder.SetAdditionalData(tableData);

            string sql;
            List<object[]> dataTable = null;
            string queryField = string.Format("{0}.{1}", tableName, keyField);
            string condition = DL500GUI.SqlCommandBuilder.BuildINConditions(queryField, keyValues);             
            // For example, keys 1 and 2 select the mapped columns of T with an IN condition on T.K
            // for those two values.
            sql = DL500GUI.SqlCommandBuilder.BuildSelectSQLCommand(tableName, columnNames, condition,  null);

            dataTable = DBMgr.GetArray(dbComm, sql);
            // entryAreaBits starts at zero and is handed by reference to SetPropertyValues in both
            // branches.
            int entryAreaBits = 0;
            // Multi-select path: one merged row is built in which a column holds the shared value
            // when all rows agree, and an empty string otherwise. For example, rows {1, "A"} and
            // {1, "B"} merge to {1, ""}.
            if (dataTable.Count > 1)
            {
                int colSize = dataTable[0].Length;
                object[] applyData = new object[colSize];
                object tempObj = null;
                // Each column's first-row value is compared down the rows. The first mismatch
                // blanks the column and stops the inner loop; only a full pass copies the value
                // into applyData.
                for (int col = 0; col < colSize; col++)
                {
                    tempObj = dataTable[0][col];
                    // The loop starts at row 0, which always equals itself, so the real
                    // comparisons begin at row 1. The value is copied only when the last row is
                    // reached without a mismatch.
                    for (int line = 0; line < dataTable.Count; line++)
                    {
                        if (!tempObj.Equals(dataTable[line][col]))
                        {
                            applyData[col] = "";
                            break;
                        }
                        else if (line == dataTable.Count - 1)
                        {
                            applyData[col] = dataTable[0][col];
                        }
                    }
                }
                                
                // The builder receives the merged row together with the full list of source rows.
                propBuilder.SetPropertyValues(
                    applyData,
                    ref entryAreaBits,
                    dataTable
                    );                
               
                // Each spec with its own ReadSQL is read once per key. Each key's formatted result
                // is compared with the previous key's text, ignoring case. Any difference stops
                // the loop and clears the field, so a value is shown only when every selected
                // record has the same linked data.
                foreach (PropertySpec item in dbColumns)
                {                    
                    DeviceDataCollection devColl = new DeviceDataCollection();
                    ArrayList extSelVals = new ArrayList();
                    item.ExtEditorData_SelectedValues = new List<int>();
                    
                    int dataCtr = 0;
                    bool singleData = true;
                    ArrayList data1 = new ArrayList();                   
                    string tmpStr = "";
                    // Fields without read SQL were already set by SetPropertyValues above, so they
                    // are skipped here.
                    if (item.ReadSQL.Length == 0)
                        continue;
                    //some fields can have special select queries. e.g. the UIAccountCodeEditor.
                    if (item.EditorTypeName.Equals("DL500GUI.Reflection.UIAccountCodeEditor", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For account code fields, each key's rows become items of the form "col0.
                        // col2 - col1, ". For example, the row {1, "X", "Y"} gives "1. Y - X, ".
                        StringBuilder bstr=null;
                        foreach (object keyItem in keyValues)
                        {
                            bstr = new StringBuilder();                       
                            string sqlCom = item.ReadSQL;
                            // GetData receives only this one key, so any parameters in ReadSQL are
                            // filled from this key's record.
                            dataTable = GetData(tableName, keyField, new ArrayList() { keyItem }, item.ReadSQL, dbComm);
                            for (int i = 0; i < dataTable.Count; i++)
                            {
                                // A DBNull in the first column ends the list, and no later rows
                                // are added.
                                if (dataTable[i][0] is DBNull)
                                    break;
                                bstr.Append(string.Format("{0}. {1} - {2}, ", dataTable[i][0], dataTable[i][2], dataTable[i][1]));
                            }
                            // The first key only records its text. Every later key is compared
                            // with the text kept from the key before it.
                            if (dataCtr > 0)
                            {
                                if (!bstr.ToString().Equals(tmpStr, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    propBuilder.SetPropValue(item.Id, null);
                                    singleData = false;
                                    break;
                                }
                                tmpStr = bstr.ToString();
                            }
                            else
                            {
                                tmpStr = bstr.ToString();
                            }
                            dataCtr += 1;                            
                        }
                        // When all keys agreed, bstr still holds the last key's text, which
                        // matches every other key. After a mismatch the null set in the loop is
                        // replaced by an empty string.
                        if (singleData)
                        {
                            propBuilder.SetPropValue(item.Id, bstr.ToString());
                        }
                        else
                        {
                            propBuilder.SetPropValue(item.Id, "");
                        }
                    }
                    else  //all others are treated as device types
                    {
                        // Device-type fields follow the same per-key comparison. A
                        // DeviceDataCollection is refilled for each key and compared through its
                        // ToString text.
                        foreach (object keyItem in keyValues)
                        {
                            string sqlComm = item.ReadSQL;
                            // The collection is cleared rather than recreated. After the loop it
                            // therefore holds the last key's items, and those items are stored
                            // when all keys matched.
                            devColl.Clear();
                            dataTable = GetData(tableName, keyField, new ArrayList() { keyItem }, item.ReadSQL, dbComm);
                            for (int i = 0; i < dataTable.Count; i++)
                            {
                                if (dataTable[i][0] is DBNull)
                                    break;
                                // Each item is built from columns 1 and 0, both converted with
                                // Convert.ToInt32, and column 2 as text, in that argument order.
                                devColl.Add(new UIDeviceData(
                                    Convert.ToInt32(dataTable[i][1]),
                                    Convert.ToInt32(dataTable[i][0]),
                                    dataTable[i][2].ToString()
                                    ));
                            }
                            if (dataCtr > 0)
                            {
                                if (!devColl.ToString().Equals(tmpStr, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    propBuilder.SetPropValue(item.Id, null);
                                    singleData = false;
                                    break;
                                }
                                tmpStr = devColl.ToString();
                            }
                            else
                            {
                                tmpStr = devColl.ToString();
                            }
                            dataCtr += 1;
                        }
                        if (singleData)
                        {
                            propBuilder.SetPropValue(item.Id, devColl);
                        }
                        else
                        {
                            // On a mismatch, the null set inside the loop is replaced here by an
                            // empty collection, so the field ends with an empty list rather than
                            // null.
                            propBuilder.SetPropValue(item.Id, new DeviceDataCollection());
                        }                        
                    }
                }                
            }
            else if(dataTable.Count == 1)
            {               
                // Single-record path: the one row sets every mapped property directly. No row list
                // is passed because there is nothing to merge.
                propBuilder.SetPropertyValues(dataTable[0], ref entryAreaBits, null);
                foreach (PropertySpec item in dbColumns)
                {             
                    if (item.ReadSQL.Length != 0)   //in case PropertyBuilder provides SQL for this specific data read
                    {   
                        // All keys are passed on, but GetData fills any parameters only from the
                        // first key.
                        dataTable = GetData(tableName, keyField, keyValues, item.ReadSQL, dbComm);
                        
                        // Each editor type renders the returned rows differently, and the type
                        // name comparison ignores case. For filter fields, only the first returned
                        // row is turned into text by GetFilterLogicDescription.
                        if ( item.EditorTypeName.Equals("DL500GUI.Reflection.UIFilterEditor", StringComparison.InvariantCultureIgnoreCase) )
                        {
                            StringBuilder descrBuild = new StringBuilder();                            
                            descrBuild.Append(GetFilterLogicDescription(dataTable[0],typeMaker));
                            propBuilder.SetPropValue(item.Id, descrBuild.ToString());                            
                        }
                        else if (item.EditorTypeName.Equals("DL500GUI.Reflection.UIAccountCodeEditor", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Account codes are rendered as in the multi-select path: one "col0.
                            // col2 - col1, " item per row, until a DBNull first column is met.
                            StringBuilder descrBuild = new StringBuilder();
                            for (int i = 0; i < dataTable.Count; i++)
                            {
                                if (dataTable[i][0] is DBNull)
                                    break;
                                descrBuild.Append(string.Format("{0}. {1} - {2}, ", dataTable[i][0], dataTable[i][2], dataTable[i][1])); 
                            }
                            propBuilder.SetPropValue(item.Id, descrBuild.ToString());
                        }
                        else if (item.EditorTypeName.Equals("DL500GUI.Reflection.UICalendarExceptions", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Calendar exception rows become a device collection built in the same
                            // way as device fields. The collection itself is stored, not its text.
                            DeviceDataCollection exceptLst = new DeviceDataCollection();
                            for (int i = 0; i < dataTable.Count; i++)
                            {
                                if (dataTable[i][0] is DBNull)
                                    break;
                                exceptLst.Add(
                                    new UIDeviceData(
                                    Convert.ToInt32(dataTable[i][1]),
                                    Convert.ToInt32(dataTable[i][0]),
                                    dataTable[i][2].ToString()                                    
                                    ));
                            }
                            propBuilder.SetPropValue(item.Id, exceptLst);
                        }
                        else if (item.EditorTypeName.Equals("DL500GUI.Reflection.UIFunction", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Any exception raised while describing the function, such as a failed
                            // cast inside GetFunctionDescription, is swallowed. SetPropValue is
                            // then never called, so the field keeps the value it already had.
                            try
                            {
                                string functionDescr = GetFunctionDescription(dataTable[0], typeMaker);
                                propBuilder.SetPropValue(item.Id, functionDescr);
                            }
                            catch (Exception )
                            {                                
                                
                            }
                        }
                        else if (item.EditorTypeName.Equals("DL500GUI.Reflection.UIStartStopTime", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Start and stop fields become text from the first returned row,
                            // produced by GetStartStopTime.
                            string date = GetStartStopTime(dataTable[0], typeMaker);
                            propBuilder.SetPropValue(item.Id, date);
                        }
                        else
                        {                           
                            // Every other editor type is treated as a device list built from
                            // columns 1, 0 and 2.
                            DeviceDataCollection devColl = new DeviceDataCollection();

                            for (int i = 0; i < dataTable.Count; i++)
                            {
                                if (dataTable[i][0] is DBNull)
                                    break;
                                devColl.Add(
                                    new UIDeviceData(
                                    Convert.ToInt32(dataTable[i][1]),
                                    Convert.ToInt32(dataTable[i][0]),
                                    dataTable[i][2].ToString()
                                    ));
                            }
                            // Without a select SQL for the external editor, the field gets the
                            // collection's text. The continue then skips the selectedFieldName
                            // update at the end of this loop pass.
                            string extSql = item.ExtEditorData.EditDispSQL.selectSQL;
                            if ( extSql == null)
                            {
                                string devDescr = devColl.ToString();
                                propBuilder.SetPropValue(item.Id, devDescr);
                                continue;
                            }
                            else
                            {
                                // With a select SQL, the full list of choices is read with the
                                // same parameter filling, so the editor can offer every option and
                                // not just the linked ones.
                                dataTable = GetData(tableName, keyField, keyValues, extSql, dbComm);
                                List<UIDeviceData> extList = new List<UIDeviceData>();
                                for (int i = 0; i < dataTable.Count; i++)
                                {
                                    if (dataTable[i][0] is DBNull)
                                        break;
                                    extList.Add(
                                        new UIDeviceData(
                                        Convert.ToInt32(dataTable[i][1]),
                                        Convert.ToInt32(dataTable[i][0]),
                                        dataTable[i][2].ToString()
                                        ));
                                }
                                // AllValues receives every choice, while the stored value is the
                                // linked collection.
                                item.AllValues = extList;
                                // The numbers of the linked items, which the selector shows chosen.
                                item.ExtEditorData_SelectedValues = new List<int>();
                                foreach (UIDeviceData linked in devColl)
                                    item.ExtEditorData_SelectedValues.Add(linked.Index);
                                propBuilder.SetPropValue(item.Id, devColl);
                            }                                                          
                        }

                        // selectedFieldName is overwritten on the same tableData for each spec
                        // that reaches this point. The builder is re-informed each time, so the
                        // last such spec is the one it keeps.
                        tableData.selectedFieldName = item.Id;
                        propBuilder.SetAdditionalData(tableData);
                    }
                }
            }           
        }
                
        /// <summary>
        /// Lists the set bits 0 to 15 of the mask as one-based area numbers separated by commas.
        /// For example, 0x000B (bits 0, 1 and 3) gives "1, 2, 4", and 0 gives an empty string. Bits
        /// above 15 are ignored.
        /// </summary>
        private static string GetAreasString(int areaBits)
        {
            string str = string.Empty;

            for (int i = 0; i < 16; i++)
            {
                int bitMask = 1 << i;
                if ((bitMask & areaBits) != 0)
                {
                    if (str.Equals(string.Empty))
                    {
                        str = (i + 1).ToString();
                    }

                    else
                    {
                        str = string.Format("{0}, {1}", str, (i + 1).ToString());
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Formats the row as "col1 startName - col3 endName". Columns 0 and 2 are looked up by
        /// name in the CalendarMonths type from the type maker. A value with no matching name makes
        /// Enum.GetName return null, which prints as empty text.
        /// </summary>
        private static string GetStartStopTime(object[] data, TypeMaker typeMaker)
        {
            string startMonth = System.Enum.GetName(typeMaker.GetDefType("CalendarMonths"), data[0]);
            string endMonth = System.Enum.GetName(typeMaker.GetDefType("CalendarMonths"), data[2]);
            return string.Format("{0} {1} - {2} {3}", data[1], startMonth, data[3], endMonth);
        }

        /// <summary>
        /// Describes a function row. Column 0 is the function type, named through
        /// FunctionTypeNames. Column 1 is a value named through a type chosen per function, column
        /// 2 a device address, column 3 an area bit mask, and columns 5 to 7 three parameters. The
        /// int casts require those columns to hold Int32 values, or an InvalidCastException is
        /// thrown; the UIFunction branch of ReadData catches it.
        /// </summary>
        private static string GetFunctionDescription(object[] data, TypeMaker typeMaker)
        {
                   
            Type enumType = null;
            string descrStr = System.Enum.GetName(typeMaker.GetDefType("FunctionTypeNames"), data[0]);
            FunctionType funcType = (FunctionType) data[0];
            int areaBits = (int) data[3];
            int devAdr = (int) data[2];

            int param1 = (int) data[5];
            int param2 = (int) data[6];
            int param3 = (int) data[7];
            string area = string.Empty;
            bool areasPresent = false;

            // Functions in the first group show only their name. OutputTest appends the address
            // and parameters up to the last positive one. Area functions append their area list,
            // and Trigger and RasControl append the name of column 1.
            switch (funcType)
            {
                case FunctionType.None:
                case FunctionType.PerformTestCall:
                case FunctionType.PCConnection:
                case FunctionType.EnableServiceIn:
                case FunctionType.PanicAlarm:
                case FunctionType.InhibitZone:
                case FunctionType.OpenZones:
                case FunctionType.ZonesInAlarm:
                case FunctionType.Faults:
                case FunctionType.AlarmMemory:
                case FunctionType.ZonesToAck:
                case FunctionType.FireAlarm:
                case FunctionType.MedicalAlarm:
                    return descrStr;
                // OutputTest drops trailing non-positive values. Address 4 with parameters 2, 0
                // and 0 gives "name, 4, 2". A positive third parameter prints all four numbers,
                // even when earlier ones are zero.
                case FunctionType.OutputTest:
                    if (param3 > 0)
                    {
                        return string.Format("{0}, {1}, {2}, {3}, {4}", descrStr, devAdr, param1, param2, param3);
                    }
                    else if (param2 > 0)
                    {
                        return string.Format("{0}, {1}, {2}, {3}", descrStr, devAdr, param1, param2);
                    }
                    else if (param1 > 0)
                    {
                        return string.Format("{0}, {1}, {2}", descrStr, devAdr, param1);
                    }
                    else if (devAdr > 0)
                    {
                        return string.Format("{0}, {1}", descrStr, devAdr);
                    }
                    else
                    {
                        return descrStr;
                    }                    

                // These functions set areasPresent, so the result becomes "name, areas". For
                // example, mask 5 gives "name, 1, 3".
                case FunctionType.Set:
                case FunctionType.Unset:
                case FunctionType.Partset:
                case FunctionType.SecondPartset:
                case FunctionType.SetWithoutExitTimer:
                case FunctionType.UserGroupControl:
                    area = GetAreasString(areaBits);
                    areasPresent = true;
                    break;
	            // DoorBell lists areas and also names column 1 through CalendarDoorbell, giving
	            // "name, value name, areas".
	            case FunctionType.DoorBell:
                    enumType = typeMaker.GetDefType("CalendarDoorbell");
                    area = GetAreasString(areaBits);
                    areasPresent = true;
                    break;
                // Trigger and RasControl choose a type for column 1 and set no areas, so they take
                // the non-area path after the switch.
                case FunctionType.Trigger:
                    enumType = typeMaker.GetDefType("CalendarSetTrigger");
                    
                    break;

                // DoorBellRAS returns only its name, without reading column 1 or the areas.
                case FunctionType.DoorBellRAS:
                    return descrStr;
                case FunctionType.RasControl:
                   
                    enumType = typeMaker.GetDefType("CalendarRAS");
                    break;
                case FunctionType.WalkTest:
                case FunctionType.FireReset:           
                    area = GetAreasString(areaBits);
                    areasPresent = true;

                    break;
            }

            // Non-area path: column 1 is named through enumType, and the device address is
            // appended when it is positive. With address 0 the text ends in a comma, as in "name,
            // value,".
            if (areasPresent == false)
            {
                string monDescr = System.Enum.GetName(enumType, data[1]);

                if (devAdr > 0)
                {
                    descrStr = string.Format("{0}, {1}, {2}", descrStr, monDescr, devAdr);
                }
                else
                {
                    descrStr = string.Format("{0}, {1},", descrStr, monDescr);
                }
            }            
            else if (FunctionType.DoorBell == funcType)
            {
                string monDescr = System.Enum.GetName(enumType, data[1]);                                
                descrStr = string.Format("{0}, {1}, {2}", descrStr, monDescr, area);
            }
            else
            {
                descrStr = string.Format("{0}, {1}", descrStr, area);                
            }

            return descrStr;
        }

        /// <summary>
        /// It retrieves the resulting data of passed sql command, if the sql command has params, the defined tablename, keyfield and keyvalue are used, and the rest is read from the database
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keyField"></param>
        /// <param name="keyValues"></param>
        /// <param name="sql"></param>
        /// <param name="dbComm"></param>
        /// <returns></returns>
        private static List<object[]> GetData(string tableName, string keyField,ArrayList keyValues,string sql,DbCommand dbComm)
        {
            // s1 is the working copy that SetParams rewrites by reference; the sql argument is
            // left as passed.
            string s1 = sql;
            // With no parameters, the SQL runs as given. Otherwise the parameter names are read as
            // columns of the main table for the first key, and that row's values are substituted
            // into the SQL. For example, a statement with one parameter naming column X, for key
            // 7, first selects X where keyField = 7 and then puts that value in.
            int numOfParams = SqlCommandBuilder.CountParameters(sql);
            if (numOfParams > 0)
            {               
                ArrayList newParCols = SqlCommandBuilder.GetParam(s1);
                
                // Only keyValues[0] is used here, so every parameter takes the first record's
                // values. The multi-key path of ReadData therefore passes a one-item list for each
                // key.
                string condition1 = string.Format("{0} = {1}", keyField, keyValues[0]);
                string s5 = SqlCommandBuilder.BuildSelectSQLCommand(tableName, newParCols, condition1, "");
                List<object[]> selectData = DBMgr.GetArray(dbComm, s5);
                // The values of the first returned row fill the parameters in the order GetParam
                // listed them.
                SqlCommandBuilder.SetParams(ref s1, selectData[0]);
            }
            
            return DBMgr.GetArray(dbComm, s1);
        }
        
        
        /// <summary>
        /// Reads the row in groups of five columns starting at 0, 5, 10 and 15. The first column of
        /// each group names an event source and picks the type used to name the group's second
        /// column. The fourth column is an invert flag, and the fifth (at 4, 9 and 14) is a logic
        /// operator joining the group to the next one. The first DBNull column ends the
        /// description.
        /// </summary>
        private static string GetFilterLogicDescription(object[] data, TypeMaker typeMaker)
        {
            StringBuilder descr = new StringBuilder();

            // type is set by a group's source column and read by its event column. A source code
            // that has no case keeps the type chosen by an earlier group, or null in the first
            // group.
            Type type = null;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] is DBNull)
                    break;
                switch (i)
                {
                    case 0:
                    case 5:
                    case 10:
                    case 15:
                        // The source is named through FilterEventSources and followed by ", ". The
                        // (int) cast below requires the column to be an Int32.
                        descr.Append(System.Enum.GetName(typeMaker.GetDefType("FilterEventSources"), data[i]));
                        descr.Append(", ");
                        switch ((int)data[i])
                        {
                            case 1:
                                type = typeMaker.GetDefType("ZoneEventType");
                                break;
                            case 2:
                                type = typeMaker.GetDefType("AreaEventType");
                                break;
                            case 3:
                                type = typeMaker.GetDefType("RASEventType");
                                break;
                            case 4:
                                type = typeMaker.GetDefType("DGPEventType");
                                break;
                            case 5:
                                type = typeMaker.GetDefType("PanelEventType");
                                break;
                            case 6:
                                type = typeMaker.GetDefType("UserEventType");
                                break;
                            case 7:
                                type = typeMaker.GetDefType("OutputEventType");
                                break;
                            case 8:
                                type = typeMaker.GetDefType("FilterEventType");
                                break;
                            case 9:
                                type = typeMaker.GetDefType("UGEventType");
                                break;
                            case 10:
                                type = typeMaker.GetDefType("SystemEventType");
                                break;
                            case 15:
                                type = typeMaker.GetDefType("CSEventType");
                                break;
                            case 20:
                                type = typeMaker.GetDefType("ExternalTriggerType");
                                break;
                            case 25:
                                type = typeMaker.GetDefType("ExceptionEventType");
                                break;
                            case 27:
                                type = typeMaker.GetDefType("CalendarEventType");
                                break;
                            case 28:
                                type = typeMaker.GetDefType("FobEventType");
                                break;
                        }
                        break;
                    case 1:
                    case 6:
                    case 11:
                    case 16:
                        // When no type is known, the raw value is appended without a separator.
                        if (type != null)
                        {
                            descr.Append(System.Enum.GetName(type, data[i]));
                            descr.Append(", ");
                        }
                        else
                        {
                            descr.Append(data[i]);
                        }
                        break;
                    case 4:
                    case 9:
                    case 14:
                        // The operator is printed only when the next group's source column holds a
                        // value, so the last filled group ends without a dangling operator.
                        if (data[i + 1] == DBNull.Value)
                            break;
                        descr.Append(System.Enum.GetName(typeMaker.GetDefType("LogicOperator"), data[i]));
                        descr.Append(" ");
                        break;
                    case 3:
                    case 8:
                    case 13:
                    case 18:                        
                        string boolStr = "";

                        // When the flag is true, the localized text stored under the resource key
                        // CEVFLT_INVERS_NAME is added. A space follows either way.
                        if ((bool)data[i])
                        {
                            boolStr = DL500.Config.CultureResources.GetString("CEVFLT_INVERS_NAME");
                            descr.Append(boolStr);
                        }            
                        
                        descr.Append(" " );

                        break;
                    default:
                        // The remaining columns, such as the third of each group, are printed
                        // unless the value two columns back is 5, 10 or 27. For the third column
                        // that value is the group's source code.
                        if ((int) data[i-2] != 10 && (int) data[i-2] != 5 && (int) data[i-2] != 27)
                        {
                            descr.Append(data[i]);
                            descr.Append(", ");
                        }
                        break;
                }
            }

            return descr.ToString();
        }

        /// <summary>
        /// Runs each write statement of the property's external editor for the given keys.
        /// Statements containing DELETE get the key as their only parameter. Other statements get
        /// the key and a selected item's Id, in the order the statement's first parameter column
        /// demands. Statements marked forEachSelected repeat for every selected item; the others
        /// use the item at wrIndex, which is 0.
        /// </summary>
        public static void WriteDataToDB(
            string tableName, 
            PropertySpec propSpec, 
            string keyField, 
            ArrayList keyValues,
            DbCommand dbComm
            )
        {
            ArrayList writeColumns = new ArrayList();            
            // tempData supplies the item Ids written into non-DELETE statements. The as cast gives
            // null when Value is not a DeviceDataCollection.
            DeviceDataCollection tempData = propSpec.Value as DeviceDataCollection;            
            object[] writeParams = null;
            int wrIndex = 0;            
            foreach (TWriteSQLData item in propSpec.ExtEditorData.EditWriteSQL)
            {
                int numOfParams = SqlCommandBuilder.CountParameters(item.editWriteSQL);
                // A statement without parameters is not run at all.
                if (numOfParams > 0)
                {
                    writeColumns = SqlCommandBuilder.GetParam(item.editWriteSQL);                    

                    if (!item.forEachSelected)
                    {
                        string s2 = "";
                        //go through every item and execute command
                        for (int keyVal = 0; keyVal < keyValues.Count; keyVal++)
                        {
                            // The DELETE test is a case-sensitive substring check on the statement
                            // text.
                            if (item.editWriteSQL.Contains("DELETE"))
                            {
                                writeParams = new Object[1];
                                writeParams[0] = keyValues[keyVal];
                            }
                            else
                            {
                                writeParams = new Object[2];
                                //check which of the key Fields have 
                                if( string.Format("{0}.{1}", tableName, keyField).Equals(writeColumns[wrIndex].ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    writeParams[0] = keyValues[keyVal];
                                    writeParams[1] = tempData[wrIndex].Id;
                                }
                                else
                                {
                                    writeParams[0] = tempData[wrIndex].Id;
                                    writeParams[1] = keyValues[keyVal];
                                }
                            }
                            s2 = item.editWriteSQL;
                            SqlCommandBuilder.SetParams(ref s2, writeParams);
                            DBMgr.ModifyData(dbComm, s2);
                        } 
                    }
                    else
                    {
                        string s2 = "";
                        //go through every item multiple time
                        for (int keyVal = 0; keyVal < keyValues.Count; keyVal++)
                        {
                            for (int checkedItem = 0; checkedItem < tempData.Count; checkedItem++)
                            {
                                if (item.editWriteSQL.Contains("DELETE"))
                                {
                                    writeParams = new Object[1];
                                    writeParams[0] = keyValues[keyVal];
                                }
                                else
                                {
                                    writeParams = new Object[2];
                                    //check which of the key Fields have 
                                    if (string.Format("{0}.{1}", tableName, keyField).Equals(writeColumns[wrIndex].ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        writeParams[0] = keyValues[keyVal];
                                        writeParams[1] = tempData[checkedItem].Id;
                                    }
                                    else
                                    {
                                        writeParams[0] = tempData[checkedItem].Id;
                                        writeParams[1] = keyValues[keyVal];                                        
                                    }
                                }
                                s2 = item.editWriteSQL;
                                SqlCommandBuilder.SetParams(ref s2, writeParams);
                                DBMgr.ModifyData(dbComm, s2);
                            }
                        }                        
                    }  
                }    
            }
         
            }

        public static void WriteDataToDB(
            string tableName,
            string keyField,
            ArrayList keyValues,
            string changedField,
            object changedValue,
            bool encode,
            DbCommand dbComm
            )
        {
            try
            {
                DbParameter param = dbComm.CreateParameter();
                param.ParameterName = "@param";
                object value = changedValue;
                if (encode)
                {
                    byte[] encodedData = EncryptDecrypt.EncryptData(changedValue.ToString());
                    param.DbType = DbType.Binary;
                    param.Value = encodedData;
                }
                else
                {
                    param.Value = value;
                }
                // The parameter is added to the shared command. The finally clears the parameter
                // collection even when the update throws, so later statements on this command
                // start without stale parameters.
                dbComm.Parameters.Add(param);

                string queryField = string.Format("{0}.{1}", tableName, keyField);
                string condition = SqlCommandBuilder.BuildINConditions(queryField, keyValues);
                // For field NAME and keys 1 and 2, this gives "NAME=@param" with an IN condition
                // on T.K for both keys.
                string setStr = string.Format("{0}={1}", changedField, "@param");
                string sql = SqlCommandBuilder.BuildUpdateSQLCommand(tableName, setStr, condition);
                DBMgr.ModifyData(dbComm, sql);
            }
            finally
            {
                dbComm.Parameters.Clear();
            }
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits after "0x": {0x0A, 0xFF} gives "0x0AFF",
        /// and an empty array gives "0x".
        /// </summary>
        private static string ConvertByteIntoString(byte[] data)
        {
            StringBuilder resStr = new StringBuilder("0x");
            foreach (byte item in data)
            {
                resStr.Append(string.Format("{0:X2}",item));
            }
            return resStr.ToString();
        }

        /// <summary>
        /// Searches the tree depth-first for the node whose Tag Id equals Id, ignoring case, and
        /// returns its data through nodeData. On false, nodeData holds the tag of the last node
        /// visited, not a match. Every tag must be a TDeviceNodeData, or the cast throws.
        /// </summary>
        private static bool GetDeviceData(TreeNodeCollection nodeCollection,string Id, ref TDeviceNodeData nodeData)
        {
            for (int i = 0; i < nodeCollection.Count; i++)
            {
                nodeData = (TDeviceNodeData)nodeCollection[i].Tag;
                if (nodeData.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else if ( nodeCollection[i].Nodes != null)
                {
                    //check a node if it has subnodes
                    if (GetDeviceData(nodeCollection[i].Nodes, Id,ref nodeData))
                        return true;
                }         
       
            }
            return false;
        }        

        /// <summary>
        /// Adds the device related record to the device record table
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="propBuilder"></param>
        /// <param name="dbComm"></param>
        public static void AddReletedRec(
            ArrayList nodes,
            PropertyBuilder propBuilder,
            DbCommand dbComm
            )
        {
            // Defaults are read once. Each node then overwrites only the key column, so every
            // inserted row gets the same defaults plus its own node's device key. The key name is
            // lowercased with the invariant culture before it is used as the dictionary key.
            HybridDictionary listBinder = new HybridDictionary();
            propBuilder.GetPropertyDefaults(listBinder);

            TreeNode node;
            TMenuNodeData nodeData;

            for (int i = 0; i < nodes.Count; i++)
            {
                node = (TreeNode)nodes[i];

                nodeData = (TMenuNodeData)node.Tag;

                listBinder[nodeData.menuTemplate.keyField.ToLower(CultureInfo.InvariantCulture)] = nodeData.devKeyValue;              
                               
                // One INSERT per node is written into the builder's main table.
                string sql = SqlCommandBuilder.BuildInsertSQLCommand(propBuilder.GerPropertyMainTable(), listBinder);
                DBMgr.ModifyData(dbComm, sql);
            }
        }        
        public static void CreateNewRec(
            ListDictionary paramList,
            PropertyBuilder propBuilder, 
            DbCommand dbComm)
        {
            // Inserts one record built from the builder's defaults plus the caller's values.
            // HybridDictionary.Add throws ArgumentException when a caller key already exists among
            // the defaults.
            HybridDictionary listBinder = new HybridDictionary();
            propBuilder.GetPropertyDefaults(listBinder);
            
            foreach (DictionaryEntry item in paramList)
            {
                listBinder.Add(item.Key, item.Value);                
            }
            string sql = SqlCommandBuilder.BuildInsertSQLCommand(propBuilder.GerPropertyMainTable(), listBinder);
            DBMgr.ModifyData(dbComm, sql);             
        }

        /// <summary>
        /// Inserts a record numbered sortFieldValue and clears its sync flag. It then reads back
        /// the record's identity, runs the foreign default statements for it and adds the grid rows
        /// tied to it. The returned value is the new identity.
        /// </summary>
        public static int CreateNewRec(
            TMenuNodeData recData, 
            int sortFieldValue,
            PropertyBuilder propBuilder,            
            SystemExplorer sysExplorer,
            string extraName)
        {  
            HybridDictionary propValues = new HybridDictionary();
            List<string> foreignPropValues = new List<string>();
            propBuilder.GetForeignPropertyDefaults(foreignPropValues);
            propBuilder.GetPropertyDefaults(propValues);

            // The number, or extraName when given, is inserted before the last character of the
            // default description. For example, the text "'Zone'" with 5 becomes "'Zone 5'".
            string resStr = propValues[recData.menuTemplate.descrField.ToLower()].ToString();
            if (extraName == null)
            {
                resStr = resStr.Insert(resStr.Length - 1, string.Format(" {0}", sortFieldValue));
            }
            else
            {
                resStr = resStr.Insert(resStr.Length - 1, string.Format(" {0}", extraName));
            }
            propValues[recData.menuTemplate.descrField.ToLower()] = resStr;
            // The sort and filter columns are overwritten, so the new row carries its own number
            // and its parent's filter value.
            propValues[recData.menuTemplate.sortField.ToLower(CultureInfo.InvariantCulture)] = sortFieldValue;
            propValues[recData.menuTemplate.filterField.ToLower(CultureInfo.InvariantCulture)] = recData.filterParam;
            
            string sql = SqlCommandBuilder.BuildInsertSQLCommand(recData.menuTemplate.tableName, propValues);
            DBMgr.ModifyData(sysExplorer.mDbCommand, sql);

            TMenuNodeData recD = recData;
            recD.sortFieldValue = sortFieldValue;
            // RemoveSynchFlag receives the node data carrying the new sort value, and runs on the
            // same command as the insert.
            SyncTableMgr.RemoveSynchFlag(recD,null, sysExplorer.mDbCommand);

            // @@IDENTITY returns the last identity value generated on this connection. It
            // therefore has to run on the same command as the insert.
            sql = "SELECT @@IDENTITY";
            ArrayList vals = DBMgr.GetSingleValuesArray(sysExplorer.mDbCommand, sql);
            int newRecordId = Convert.ToInt32(vals[0]);

            //Store defaults
            StoreDefaultValue(foreignPropValues, sysExplorer.mDbCommand, recData, newRecordId,propBuilder);

            // For each grid definition, the default value of its field chooses an additional
            // device type. When one is found, that type's defaults, with the new record's identity
            // in the key column, are inserted into its table.
            if (recData.menuTemplate.gridDataList != null)
            {
                AdditionalGridData gridData;
                AdditionalDeviceData additionalDD;
                HybridDictionary propValuesLoc = new HybridDictionary();
                object tmpVal = null;
                for (int i = 0; i < recData.menuTemplate.gridDataList.Count; i++)
                {
                    gridData = (AdditionalGridData)recData.menuTemplate.gridDataList[i];                    
                    tmpVal = propValues[gridData.FieldName];
                    // Convert.ToInt16 throws for non-numeric text or values outside the Int16
                    // range, and turns null into 0.
                    if (gridData.FindDeviceDataByParam(Convert.ToInt16(tmpVal, CultureInfo.InvariantCulture), out additionalDD))
                    {
                        PropertyBuilder propertyBuilder = new PropertyBuilder(sysExplorer.mCurrentDeviceParser, sysExplorer.mCurrentTypeMaker, sysExplorer.mDbCommand,null);  
                        propertyBuilder.PropertyCreator(additionalDD.deviceType);
                        propertyBuilder.GetPropertyDefaults(propValuesLoc);

                        propValuesLoc[recData.menuTemplate.keyField.ToLower(CultureInfo.InvariantCulture)] = newRecordId;
                                                
                        sql = SqlCommandBuilder.BuildInsertSQLCommand(additionalDD.tableName, propValuesLoc);
                        DBMgr.ModifyData(sysExplorer.mDbCommand, sql);
                    }                                                    
                }
            }
            return newRecordId;
             
        }
        
        /// <summary>
        /// Each default is a list of statements separated by ';', with at most 100 parts. In each
        /// statement, a parameter that is itself a SELECT is run with a panel condition and its
        /// first value is used. Parameters named after the key, filter or sort column take the new
        /// identity, the filter value or the sort value. Any other parameter stays null.
        /// </summary>
        private static void StoreDefaultValue(
            List<string> defaults, 
            DbCommand dbCommand, 
            TMenuNodeData recData, 
            int newRecordId,
            PropertyBuilder pb
            )
        {

            foreach (string item in defaults)
            {
                string[] strArr = item.Split(new char[] { ';' }, 100);
                    foreach (string step in strArr)
                    {
                        ArrayList columns = SqlCommandBuilder.GetParam(step);
                        int i = 0;
                        string sql2 = step;
                        object[] param = new Object[columns.Count];
                        foreach (string s in columns)
                        {
                            if (s.Contains("SELECT"))
                            {
                                // The panel condition is appended as text, so the embedded SELECT
                                // must already end in a WHERE clause for the result to be valid
                                // SQL.
                                string s1 = string.Format("{0} AND ID_PANEL = {1}", s, recData.filterParam);
                                ArrayList newCol = DBMgr.GetSingleValuesArray(dbCommand, s1);
                                param[i] = newCol[0];
                            }
                            else if (s.Equals(recData.menuTemplate.keyField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                param[i] = newRecordId;
                            }
                            else if (s.Equals(recData.menuTemplate.filterField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                param[i] = recData.filterParam;
                            }
                            else if (s.Equals(recData.menuTemplate.sortField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                param[i] = recData.sortFieldValue;
                            }

                            i++;
                        }
                        SqlCommandBuilder.SetParams(ref sql2, param);
                        DBMgr.ModifyData(dbCommand, sql2);
                    }
            }
        }

        /// <summary>
        /// Loads a template file into the database for panel panelIndex of system systemId, through
        /// the template manager, and returns the value of its Load call. The loader stream and
        /// reader are disposed after the load.
        /// </summary>
        public static int UseTemplateToFillDB(int systemId, int panelIndex, DbConnection dbProvider, string fileName)
        {
            DL500.Panel.Template.Manager manager = new DL500.Panel.Template.Manager(dbProvider, systemId, panelIndex);
            using (System.IO.Stream loaderStream = new DL500.Config.LoaderStream(fileName))
            {
                using (System.IO.TextReader reader = new System.IO.StreamReader(loaderStream))
                {
                    return manager.Load(reader, true);
                }
            }
        }

        /// <summary>
        /// Reads the template file into an XmlDocument through the same LoaderStream and
        /// StreamReader chain.
        /// </summary>
        public static XmlDocument ReadTemplateToXMLDom(string fileName)
        {
            using(System.IO.Stream loaderStream = new DL500.Config.LoaderStream(fileName))
            {
                using (System.IO.TextReader reader = new System.IO.StreamReader(loaderStream))
                {                    
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);
                    return doc;
                }
            }
        }

        /// <summary>
        /// Adds records in the requested mode and reports the created identities in itemAddedIds.
        /// nrFirst uses the builder's first free position. nrAtPos adds one record at the given
        /// number when it is in range and free. nrRange fills the free numbers from fromRange to
        /// toRange, stopping at the device maximum.
        /// </summary>
        public static ERangeChecking AddNewRec(
            TAddType addingType, 
            TMenuNodeData nodeData, 
            out int firstNew,                        
            PropertyBuilder propBuilder, 
            SystemExplorer sysExplorer,
            out List<int> itemAddedIds
            )
        {
            // firstNew stays -1 and the identity list stays empty unless a record is created.
            firstNew = -1;

            itemAddedIds = new List<int>();

            switch (addingType.addType)
            {
                case ENewRec.nrFirst:
                    ERangeChecking retVal = propBuilder.GetFirstFreePosition(nodeData, out firstNew);
                    if (retVal == ERangeChecking.rcOK)
                    {
                        int item = DataStoreMgr.CreateNewRec(nodeData, firstNew, propBuilder, sysExplorer, null);
                        itemAddedIds.Add(item);
                        return ERangeChecking.rcOK;
                    }
                    else
                    {
                        return retVal;
                    }
                case ENewRec.nrAtPos:                
                   if (propBuilder.IsValueWithinTheRange(nodeData.menuTemplate.devType, nodeData.menuTemplate.sortField, 
                       addingType.fromRange))
                    {
                       int[] usedVals = DataStoreMgr.GetAllUsedValues(nodeData, sysExplorer.mDbCommand);
                       
                       // Used numbers are read fresh for this node's filter value. A number
                       // already taken under the same parent gives rcInUse.
                       if (!DataStoreMgr.IsValueInSet(usedVals,addingType.fromRange))
                       {
                           int item = DataStoreMgr.CreateNewRec(nodeData, addingType.fromRange, propBuilder, sysExplorer, null);
                           itemAddedIds.Add(item);
                           firstNew = addingType.fromRange;
                           return ERangeChecking.rcOK;
                       }
                       return ERangeChecking.rcInUse;
                    }
                   else
                    {
                        return ERangeChecking.rcOutOf;
                    }                   
                //Range added
                case ENewRec.nrRange:
                                        
                    if (propBuilder.IsRangeValid(nodeData.menuTemplate.devType, nodeData.menuTemplate.sortField, addingType.fromRange, addingType.toRange))
                    {
                        int newRecAdded = -1;
                        int addedRecs = 0;
                        int maxNum = propBuilder.GetDeviceMaxRecords(nodeData.menuTemplate.devType);
                        int[] usedVals = DataStoreMgr.GetAllUsedValues(nodeData, sysExplorer.mDbCommand);
                        // Example: range 1 to 5 with 2 and 4 used and a maximum of 10 adds 1, 3
                        // and 5, and firstNew ends as 5. With a maximum of 4, adding stops after
                        // 3, which becomes firstNew.
                        for (int i = addingType.fromRange; i <= addingType.toRange; i++)
                        {
                            if (!DataStoreMgr.IsValueInSet(usedVals, i))
                            {
                                int item = DataStoreMgr.CreateNewRec(nodeData, i, propBuilder, sysExplorer, null);
                                itemAddedIds.Add(item);
                                addedRecs += 1;
                                newRecAdded = i;   //set firstnew rec
                                // maxNum of -1 means no limit. Otherwise adding stops once the
                                // existing records plus the added ones reach the maximum.
                                if (maxNum > -1 && (usedVals.Length + addedRecs) >= maxNum)
                                {
                                    firstNew = newRecAdded;
                                    return ERangeChecking.rcOK;
                                }
                            }
                        }
                        // If every number in the range was already used, nothing is added and the
                        // case falls out to return rcNotDef.
                        if (newRecAdded != -1)
                        {
                            firstNew = newRecAdded;                            
                            return ERangeChecking.rcOK;
                        }
                    }
                    else
                        return ERangeChecking.rcOutOf;
                                       
                break;
                default:
                    break;
            }
            // rcNotDef is also returned for any add type not handled above.
            return ERangeChecking.rcNotDef;
        }

        public static int GetNumberOfRec(
            TMenuNodeData nodeData,
            DbCommand dbComm
            )
        {
            // Counts the rows of the node's table whose filter column equals the node's filter
            // value, for example "F=3".
            ArrayList selectFields = new ArrayList();
            selectFields.Add(nodeData.menuTemplate.sortField);

            ArrayList conditionFields = new ArrayList();
            conditionFields.Add(nodeData.menuTemplate.filterField + "=" + Convert.ToString(nodeData.filterParam));

            string sql = DL500GUI.SqlCommandBuilder.BuildSelectSQLCommand(nodeData.menuTemplate.tableName, selectFields, conditionFields, nodeData.menuTemplate.sortField);
            List<object[]> listData = DBMgr.GetArray(dbComm, sql);
            return listData.Count;
        }

        private static int[] GetAllUsedValues(
            TMenuNodeData nodeData,
            DbCommand dbComm
            )
        {
            // Runs the same query as GetNumberOfRec but returns the sort numbers. The (int) cast
            // requires the sort column to be an Int32.
            ArrayList selectFields = new ArrayList();
            selectFields.Add(nodeData.menuTemplate.sortField);

            ArrayList conditionFields = new ArrayList();
            conditionFields.Add(nodeData.menuTemplate.filterField + "=" + Convert.ToString(nodeData.filterParam));

            string sql = DL500GUI.SqlCommandBuilder.BuildSelectSQLCommand(nodeData.menuTemplate.tableName, selectFields, conditionFields, nodeData.menuTemplate.sortField);            
            List<object[]> listData = DBMgr.GetArray(dbComm, sql);
            int[] res = new int[listData.Count];
            for (int i = 0; i < listData.Count; i++)
            {
                res[i] = (int) listData[i][0];
            }
            return res;
        }

        private static Boolean IsValueInSet(int[] valuesList, int index)
        {
            // Linear scan, returning true on the first equal value.
            for (int i = 0; i < valuesList.Length; i++)
            {
                if( index == valuesList[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes a tree nodes from database with all the records that might include those nodes
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <returns></returns>
        public static bool DeleteRec(ArrayList selectedNodes, string tableName, DbCommand dbComm)
        {                                        
            // For each node, deletes by its key; when tableName is null, it also filters by the
            // node's filter value in the node's own table. The node's sync flag is then cleared,
            // and cond is emptied before the next node.
            TreeNode node;
            TMenuNodeData nodeData;
            StringBuilder cond = new StringBuilder();
            bool hasPanel = false;
            
            for (int i = 0; i < selectedNodes.Count; i++)
            {
                node = (TreeNode)selectedNodes[i];
                nodeData = (TMenuNodeData)node.Tag;                
                cond.Append(nodeData.menuTemplate.keyField + " = " + nodeData.devKeyValue.ToString());
                string nameOfTable;
                // When a table name is given, only the key condition is used.
                if ( tableName != null)
                    nameOfTable = tableName;
                else
                {
                    nameOfTable = nodeData.menuTemplate.tableName;
                    cond.Append(" AND ");
                    cond.Append(nodeData.menuTemplate.filterField + " = " + nodeData.filterParam.ToString());
                }
                    

                string sql2 = SqlCommandBuilder.BuildDeleteSQLCommand(nameOfTable, cond.ToString());
                
                DBMgr.ModifyData(dbComm, sql2);
                cond.Length = 0;
                SyncTableMgr.RemoveSynchFlag(nodeData, null, dbComm);
                
            }
            
            return hasPanel;
        }

        public static void DeletePanelRec(TreeNode node, string tableName, DbCommand dbComm)
        {
            TMenuNodeData nodeData;
            StringBuilder cond = new StringBuilder();

            // The panel's dependent tables are cleared through OnPanelDelete before its own row is
            // deleted by key and filter value. The cast requires devKeyValue to be a boxed Int32.
            nodeData = (TMenuNodeData)node.Tag;
            OnPanelDelete((int) nodeData.devKeyValue, dbComm);  
            cond.Append(nodeData.menuTemplate.keyField + " = " + nodeData.devKeyValue.ToString());
            cond.Append(" AND ");
            cond.Append(nodeData.menuTemplate.filterField + " = " + nodeData.filterParam.ToString());
            

            string nameOfTable;
            if (tableName != null)
                nameOfTable = tableName;
            else
                nameOfTable = nodeData.menuTemplate.tableName;

            string sql2 = SqlCommandBuilder.BuildDeleteSQLCommand(nameOfTable, cond.ToString());

            DBMgr.ModifyData(dbComm, sql2);
        }

        /// <summary>
        /// Deletes the panel record together with the records of its associated tables
        /// </summary>        
        public static void DeletePanelRec(int panelIndex,int systemId, DbCommand dbComm)
        {                     
            
                // Looks up the panel identity from its index and system; panList[0] requires a
                // match. The dependent tables are cleared before the PANELS row itself is deleted.
                string sql = string.Format("SELECT ID_PANEL FROM PANELS WHERE ID_INDEX = {0} AND ID_SYS = {1}",
                    panelIndex,
                    systemId);
                ArrayList panList = DBMgr.GetSingleValuesArray(dbComm, sql);
                OnPanelDelete((int)panList[0], dbComm);
                sql = string.Format("DELETE FROM PANELS WHERE ID_INDEX = {0} AND ID_SYS = {1}",
                  panelIndex,
                  systemId);
                DBMgr.ModifyData(dbComm, sql);
        }


        private static void OnPanelDelete(int panelId, DbCommand dbComm)
        {
            // Deletes rows with ID_PANEL equal to panelId from each table in
            // GlobalData.tablesToClear, one statement per table, in array order.
            string sql = null;
            StringBuilder cond = new StringBuilder();
            for (int i = 0; i < DL500GUI.Reflection.GlobalData.tablesToClear.Length; i++)
            {
                cond.Append("ID_PANEL");
                cond.Append(" = ");
                cond.Append(panelId);
                sql = DL500GUI.SqlCommandBuilder.BuildDeleteSQLCommand(DL500GUI.Reflection.GlobalData.tablesToClear[i], cond.ToString());                
                DBMgr.ModifyData(dbComm, sql);
                cond.Length = 0;                
            }
        }

        public static bool AllowedToAddRecord(
            TMenuNodeData nodeData,
            out int maxRec,
            SystemExplorer sysExp
            )
        {
                // Builds the properties for the node's device type to obtain maxRec, then compares
                // it with the current row count. The result is false once the count reaches
                // maxRec.
                PropertyBuilder propBuilder = new PropertyBuilder(sysExp.mCurrentDeviceParser, sysExp.mCurrentTypeMaker, sysExp.mDbCommand,null);
                propBuilder.PropertyCreator(nodeData.menuTemplate.devType);
                TPair rangePair = propBuilder.GetMinMaxValue(nodeData.menuTemplate.devType, nodeData.menuTemplate.sortField, out maxRec);
                int currRecords = GetNumberOfRec(nodeData, sysExp.mDbCommand);

                if (currRecords >= maxRec)
                {
                    return false; 
                }
            return true;
        }

        public static int AddNewRecService(TMenuNodeData nodeData, ENewRec addingType, SystemExplorer sysExplorer, out List<int> addedIds)
        {
            addedIds = null;
            // Interactive add: it checks the record limit, shows the AddNewRecord dialog, checks
            // the entered numbers against the builder's minimum and maximum, and then calls
            // AddNewRec under a wait cursor. It returns the reported record number, or -1 when the
            // limit is reached, the dialog is cancelled, the range is refused or the add fails.
            // addedIds stays null unless AddNewRec runs.
            PropertyBuilder propBuilder = new PropertyBuilder(sysExplorer.mCurrentDeviceParser, sysExplorer.mCurrentTypeMaker, sysExplorer.mDbCommand, null);
            propBuilder.PropertyCreator(nodeData.menuTemplate.devType);
            int maxRec;
            TPair rangePair = propBuilder.GetMinMaxValue(nodeData.menuTemplate.devType, nodeData.menuTemplate.sortField, out maxRec);
            
            int currRecords = DataStoreMgr.GetNumberOfRec(nodeData, sysExplorer.mDbCommand);

            if (currRecords >= maxRec)
            {                
                MessageBox.Show(DL500.Config.CultureResources.GetString("s_noMoreRec") + " " + maxRec.ToString(), DL500.Config.CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;

            }

            //The maximum number of devices is not yet reached -> New device could be added
            AddNewRecord newForm = new AddNewRecord(addingType);
            
            newForm.StartPosition = FormStartPosition.CenterParent;                           
            if (newForm.ShowDialog() == DialogResult.OK)
            {                
                if (newForm.GetAddRecData().addType == ENewRec.nrRange)
                {
                    // A range must lie within first and second. With a valid range of 1 to 32,
                    // asking for 30 to 40 is refused.
                    if (newForm.GetAddRecData().fromRange < rangePair.first ||
                        newForm.GetAddRecData().toRange > rangePair.second)
                    {
                        string s = DL500.Config.CultureResources.GetString("s_outOfRange") + "\n" +
                        DL500.Config.CultureResources.GetString("s_validRange") + " " +
                        rangePair.first.ToString() + " - " + rangePair.second.ToString();
                        MessageBox.Show(s, DL500.Config.CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return -1;
                    }
                }
                else if (newForm.GetAddRecData().addType == ENewRec.nrAtPos)
                {
                    if (newForm.GetAddRecData().fromRange < rangePair.first ||
                        newForm.GetAddRecData().fromRange > rangePair.second)
                    {
                        string s = DL500.Config.CultureResources.GetString("s_outOfRange") + "\n" +
                        DL500.Config.CultureResources.GetString("s_validRange") + " " +
                        rangePair.first.ToString() + " - " + rangePair.second.ToString();
                        MessageBox.Show(s, DL500.Config.CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return -1;
                    }
                }                
                
                Cursor.Current = Cursors.WaitCursor;
                int newRecord;
                ERangeChecking retVal = DataStoreMgr.AddNewRec(
                    newForm.GetAddRecData(),
                    nodeData,
                    out newRecord,                    
                    propBuilder,
                    sysExplorer,
                    out addedIds                    
                    );
                // The cursor is restored before any message box is shown.
                Cursor.Current = Cursors.Default;
                if (retVal == ERangeChecking.rcOK)
                {
                    return newRecord;
                }
                else
                {                    
                    // Any result other than rcOK, including rcOutOf and rcNotDef, shows the in-use
                    // message.
                    MessageBox.Show(DL500.Config.CultureResources.GetString("s_inUse"), DL500.Config.CultureResources.GetString("s_info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return -1;
                }
            }		
            else
            {
                return -1;
            }
        }
    }
}
