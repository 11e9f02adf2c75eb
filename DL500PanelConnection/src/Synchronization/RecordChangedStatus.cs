namespace DL500.Panel.Connection.Synchronization
{
    /// <summary>
    ///     Specifies, where the item was modified.</summary>
    /// <see cref="SynchronizationStampsCollection" />
    public enum RecordChangedStatus
    {
        /// <summary>
        ///     Specifies that the item is up-to-date in both the database and the panel.</summary>
        Normal = 0,
        /// <summary>
        ///     Specifies that the item was modified in the database.</summary>
        Database,
        /// <summary>
        ///     Specifies that the item was modified in the panel.</summary>
        Panel,
        /// <summary>
        ///     Specifies that the item was modified both in the database and the panel.</summary>
        Both
    }
}
