namespace DL500.Api
{
    /// <summary>Provides interface to edit database or use particular system in the database. DigiLink requires that the caller owns the IDBEditor instance, and releases it by calling Close.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IDBEditor
    {
        /// <summary>Release all resources, rollback changes and close the database. This must be called in all cases or all resources associated with the system cannot be released.</summary>
        void Close();

        /// <summary>Programmatically control DigiLink through it's main window.</summary>
        /// <param name="userName">System configurator username.</param>
        /// <param name="securityMenu">An enumerator describing what parts of the configurator UI can be accessed.</param>
        /// <param name="encryptionkey">Allows editing of encryption keys.</param>
        void ShowEditor(string userName, ISecurityMenuValue securityMenu, IEncryptionKeyChanged encryptionkey);

        /// <summary>Refresh UI.</summary>
        void RefreshEditor();

        /// <summary>Create control object for panel. Use the interface to invoke control operations for DL500 panel and a way for communications event to be captured in the instance.</summary>
        /// <param name="control">Control for the user interface.</param>
        /// <returns>Interface for panel activation.</returns>
        IActiveSystemControl ActivateSystem(IApplicationControl control);

        /// <summary>Create DL500 panel (configuration) in the database.</summary>
        /// <returns>Panel index for created panel.</returns>
        int CreatePanel();

        /// <summary>Create DL500 panel (configuration) in the database. Connect to the actual panel and read "discovery data" that can be used to initialize the database configuration.</summary>
        /// <param name="info">Existing discovery data from another process.</param>
        /// <param name="connection">For internal use.</param>
        /// <param name="installerPinCode">PIN code for the panel.</param>
        /// <param name="timeout">Timeout.</param>
        /// <param name="retries">How many retries.</param>
        /// <param name="progressIndicator">Callback interface for the indicator of long duration events.</param>
        /// <param name="performSynchronization">If true then synchronization to the physical panel is done.</param>
        /// <returns>Panel index for created panel.</returns>
        int CreateOnlinePanel(IDeviceDiscoveryData info, object connection, string installerPinCode, int timeout, int retries,
                                 IProgressIndicator progressIndicator, bool performSynchronization);

        /// <summary>Convert L500 panel to L700.</summary>
        /// <param name="panel">Panel index</param>
        /// <param name="firmwareVer">Firmware version</param>
        void Convert(int panel, string firmwareVer);
    }
}
