namespace DL500.Api
{
    /// <summary>Provides control functions for operations that are done inside a live system.
    /// An instance of this interface is returned by IDBEditor.ActivateSystem.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IActiveSystemControl
    {
        // ------ Base functions------

        /// <summary>Stop all communication, release all resources, release the license and make the instance unusable.
        /// This method must be called in order to properly release all resources.</summary>
        void Close();

        /// <summary>Connect to panel. The result of this function is visible from the IApplicationControl.ConnectionState callbacks to the control object that is given as a parameter during the IDBEditor.ActivateSystem call.</summary>
        /// <param name="panel">DL500 panel index</param>
        /// <param name="connection">Connection parameters</param>
        /// <param name="timeout">Timeout in seconds</param>
        /// <param name="retries">Retries</param>
        void Connect(int panel, object connection, int timeout, int retries);

        /// <summary>Connect to panel in graphical mode. Connection will produce same results as Connect method. In addition,
        /// IToolStripAdd.Add will be called for all panels that have notifications enabled.</summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="connection">Permitted connection method</param>
        /// <param name="timeout">Connection timeout.</param>
        /// <param name="retries">Retries</param>
        /// <param name="databaseEditor">Provides callback methods for hilighting the UI when user clicks the notification tray.</param>
        /// <returns>true if password was defaulted. If true is returned, panel password has been reset to default.</returns>
        /// <remarks> <paramref name="databaseEditor"/> may be null. </remarks>
        bool InteractiveConnect(int panel, object connection, int timeout, int retries, IDBEditor databaseEditor);

        /// <summary>Disconnect from panel. The result of this function is visible from the IApplicationControl.ConnectionState callbacks to the control object that is given as a parameter during the IDBEditor.ActivateSystem call.</summary>
        /// <param name="panel">DL500 panel index</param>
        void Disconnect(int panel);

        /// <summary>Authenticate application program session using master code or admin code privileges. This function must be called first after IDBEditor.ActivateSystem before any synchronization function is called, or there are no rights to do any operations in the panel.</summary>
        /// <param name="panel">DL500 panel index</param>
        /// <param name="pinCode">Panel master code or admin code</param>
        void SetUser(int panel, string pinCode);

        /// <summary>Synchronize the panel and subsystems to the database. This function is called when the operator wants to
        /// commit the configuration changes into the panel or sync to the database.</summary>
        /// <param name="panel">DL500 panel index</param>
        /// <param name="progressIndicator">UI callback this can be null</param>
        /// <param name="master">Setting this to Panel does an up synchronization that copies the configuration from the panel into the database. Setting this to Database does a down synchronization that writes configuration from the database into the panel.</param>
        /// <param name="full">If this parameter is true then the synchronization is done regardless of the information if the panel is already in sync with the database. Otherwise last change times are compared, and if configuration is already equal the synchronization is not done.</param>
        /// <returns>True if the operation succeeded as intended, false otherwise.</returns>
        bool Synchronize(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator, bool full);

        /// <summary>Upload / download all users and their authorization data only. Performs much faster than the full sync, but transfers less data.</summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="master">If Panel then upload users from panel to database. If Database then download users from database to panel.</param>
        /// <param name="progressIndicator">UI callback, this can be null.</param>
        void TransferUsersData(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator);

        /// <summary>Read all events from a panel and store them in the database. The same event will not be read twice.</summary>
        /// <param name="panel">Panel index</param>
        /// <param name="progressIndicator">UI callback</param>
        void ReadLogEvents(int panel, IProgressIndicator progressIndicator);

        /// <summary>Assign new encryption key for specified panel.</summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="keyMaterial">New key material given either as string or as a byte array. Strings can be hexadecimal or can use custom crypto provider defined at the moment of panel registration.</param>
        void SetupEncryptionKey(int panel, object keyMaterial);

        /// <summary>
        /// Change encryption key, leaving provider intact.
        /// </summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="keyCounter">Key counter from encryption dialog.</param>
        /// <param name="key1">New key in the form "AB CD"</param>
        /// <param name="key2">New key or old key.</param>
        /// <param name="key3">New key or old key.</param>
        /// <param name="key4">New key or old key.</param>
        /// <remarks>
        /// Throws exception if crypto provider is different from the default one.
        /// </remarks>
        void ChangeEncryptionKey(int panel, int keyCounter, string key1, string key2, string key3, string key4);

        // -------- Command and control -------------

        /// <summary>Start requesting peripheral status from the panel. This also tells the panel to start sending status changes to this application.
        /// The result of this function is visible from the IApplicationControl.ConnectionState callbacks to the control object that is given as a parameter given to the IDBEditor.ActivateSystem.</summary>
        /// <param name="panel">Panel index</param>
        /// <param name="observer">A receiver for callbacks</param>
        /// <remarks> This is required to get on before IPanelControl can be started.</remarks>
        void StartCommandAndControl(int panel, IPanelStatusObserver observer);

        /// <summary>Stop command and control for the panel.</summary>
        /// <param name="panel">Panel index</param>
        /// <remarks>All control objects must be returned prior to calling this method. This function only breaks the communication, but does not perform a synchronization or perform any other operations.</remarks>
        void StopCommandAndControl(int panel);

        /// <summary>Start command and control with options. Provides an IPanelControl interface of the requested type.</summary>
        ///<param name="panel">Panel index</param>
        ///<param name="areas">A ints corresponding to display devices. Available display devices include: device-0 is the panel, any non-zero number corresponds a display device.</param>
        ///<returns>Panel control with corresponding privilege.</returns>
        T BeginControl<T>(int panel, params int[] areas) where T : IPanelControl;

        /// <summary>Start command and control with options. Provides an IPanelControl interface with the corresponding privileges.</summary>
        /// <param name="panel">Panel index</param>
        /// <param name="privileges">Strings naming the requested privileges.</param>
        /// <returns>Panel control with corresponding privilege.</returns>
        T BeginControl<T>(int panel, params string[] privileges) where T : IPanelControl;

        /// <summary>Request specific statuses from the reader controllers. If successful these statuses arrive via callback interface IPanelStatusObserver.UpdateDeviceFlags.</summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="deviceType">What reader controller to request status from.</param>
        /// <param name="indexes">Different status types to request.</param>
        void RequestStatus(int panel, int deviceType, int[] indexes);
    }
}
