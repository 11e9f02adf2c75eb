/*
 * Keeps, under one field name, a list of entries that each pair a parameter value with a device
 * type and table name, and finds entries by either key. AddDeviceData appends to the list, and the
 * two Find methods scan it in insertion order and return the first match.
 */
using System;
using System.Collections;
using System.Globalization;

namespace DL500GUI
{
    /// <summary>
    /// Summary description for AdditionalGridData.
    /// </summary>
    internal class AdditionalGridData
    {
        private string fieldName;
        /// <summary>
        /// Entries stay in the order they were added, and duplicates are allowed, so a later
        /// duplicate is never found.
        /// </summary>
        private ArrayList deviceData;

        public AdditionalGridData()
        {
            deviceData = new ArrayList();
        }

        public string FieldName
        {
            get
            {
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }

        /// <summary>
        /// Adds the bind data in collection
        /// </summary>
        public void AddDeviceData(object paramValue, string devType, string tblName)
        {
            AdditionalDeviceData dataToAdd = new AdditionalDeviceData();
            dataToAdd.paramValue = paramValue;
            dataToAdd.deviceType = devType;
            dataToAdd.tableName = tblName;
            deviceData.Add(dataToAdd);
        }

        /// <summary>
        /// Finds the bind data by param.
        /// </summary>
        public bool FindDeviceDataByParam(int paramValue, out AdditionalDeviceData result)
        {
            // On a miss the caller gets false and this new default instance, not null.
            result = new AdditionalDeviceData();
            foreach (AdditionalDeviceData data in deviceData)
            {
                // A stored null converts to 0, so it matches a search for 0; a value outside the
                // Int16 range, such as 40000, or a non-numeric string makes Convert throw.
                if (Convert.ToInt16(data.paramValue, CultureInfo.InvariantCulture) == paramValue)
                {
                    result = data;
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Finds the bind data by device type.
        /// </summary>
        public bool FindDeviceDataByDevType(string devType, out AdditionalDeviceData result)
        {
            result = new AdditionalDeviceData();
            foreach (AdditionalDeviceData data in deviceData)
            {
                // This is ordinal, case-sensitive string equality, so a null devType matches only
                // entries stored with null.
                if (data.deviceType == devType)
                {
                    result = data;
                    return true;
                }
            }

            return false;

        }

    }
}
