namespace DL500.Api
{
    /// <summary>Synchronization master.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum SynchronizeMaster
    {
        /// <summary>Data is transferred from panel to database.</summary>
        Panel,

        /// <summary>Data is transferred from database to panel.</summary>
        Database
    }
}
