using System.Collections.Generic;

namespace DL500.Panel.Connection.Synchronization
{
    /// <summary>
    /// The records of one block kind that differ between the database and the panel.
    /// </summary>
    public class SynchronizeReport
    {
        private readonly List<SynchronizeReportItem> items = new List<SynchronizeReportItem>();

        /// <summary>
        /// A null list means that every record of the block is up to date.
        /// </summary>
        internal SynchronizeReport(int recordType, ModifiedList<RecordChangedStatus> modified)
        {
            RecordType = recordType;
            if (modified != null)
            {
                for (int index = modified.Minimum; index <= modified.Maximum; index++)
                {
                    if (modified[index] != RecordChangedStatus.Normal)
                    {
                        items.Add(new SynchronizeReportItem(index, modified[index]));
                    }
                }
            }
        }

        /// <summary>The block kind (the SYNC_FLAG type) of the records.</summary>
        public object RecordType { get; private set; }

        /// <summary>The number of records that differ.</summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>The records that differ, in index order.</summary>
        public IEnumerable<SynchronizeReportItem> GetItems()
        {
            return items.AsReadOnly();
        }
    }

    /// <summary>
    /// One record that differs, and on which side it was modified.
    /// </summary>
    public class SynchronizeReportItem
    {
        internal SynchronizeReportItem(int index, RecordChangedStatus status)
        {
            Index = index;
            Status = status;
        }

        /// <summary>The record index.</summary>
        public object Index { get; private set; }

        /// <summary>Where the record was modified.</summary>
        public RecordChangedStatus Status { get; private set; }
    }
}
