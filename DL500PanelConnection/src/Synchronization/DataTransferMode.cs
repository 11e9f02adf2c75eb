namespace DL500.Panel.Connection.Synchronization
{
    /// <summary>
    /// DataTransferMode
    /// </summary>
    internal enum DataTransferMode
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Programming master:Panel
        /// </summary>
        SynchronizePanelMaster,

        /// <summary>
        /// Programming master:PC
        /// </summary>
        SynchronizeDownloaderMaster,

        /// <summary>
        /// Programming master:SC
        /// </summary>
        FastUpload,

        /// <summary>
        /// Use All Downloader Data
        /// </summary>
        FastDownload,

        /// <summary>
        /// Delete Panel Data and Upload Downloaded Entries
        /// </summary>
        FullUpload,

        /// <summary>
        /// Erase Downloaded Data and Download All Entries
        /// </summary>
        FullDownload
    }
}
