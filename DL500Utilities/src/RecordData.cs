using System;

namespace DL500.Utilities
{
    /// <summary>
    /// One device of the status view.
    /// </summary>
    [Serializable]
    public class RecordData
    {
        public int Index { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// True when the device is configured in the database.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// True when the current filter shows the device.
        /// </summary>
        public bool Show { get; set; }

        public override string ToString()
        {
            return string.Format("{0}. {1}", Index, Name);
        }
    }
}
