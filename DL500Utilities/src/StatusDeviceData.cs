using System;
using System.Collections.Generic;

namespace DL500.Utilities
{
    /// <summary>
    /// One device type of the status view: read from the control definition and filled with the
    /// panel's records from the database.
    /// </summary>
    [Serializable]
    public class StatusDeviceData
    {
        /// <summary>
        /// ATSDevices value; also the status type number sent to the panel.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
        public string IndexField { get; set; }
        public string NameField { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public List<RecordData> DeviceList { get; set; }

        /// <summary>
        /// Null when the device type has no locations.
        /// </summary>
        public List<LocationData> LocationList { get; set; }
        public List<StatusData> DeviceStatusList { get; set; }

        /// <summary>
        /// Indexes of the records shown by the current filter.
        /// </summary>
        public int[] GetFilteredDevices
        {
            get
            {
                var indexes = new List<int>();
                if (DeviceList != null)
                {
                    foreach (RecordData record in DeviceList)
                    {
                        if (record.Show)
                            indexes.Add(record.Index);
                    }
                }
                return indexes.ToArray();
            }
        }
    }
}
