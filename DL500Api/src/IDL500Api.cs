namespace DL500.Api
{
    /// <summary>Provides interface to access DL500 functions.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IDL500Api
    {
        // 1) DatabaseBrowser and 2) DatabaseEditor functions

        /// <summary>Open database to browse systems. Instance of this object can be created and disposed anytime.</summary>
        /// <param name="databasePath">Path to the database.</param>
        /// <param name="password">Password is the database is encrypted, or null otherwise.</param>
        IDBBrowser Browse(string databasePath, string password);

        /// <summary>Create a new system to the given database.</summary>
        /// <param name="databasePath">Path to the database.</param>
        /// <param name="password">Password is the database is encrypted, or null otherwise.</param>
        /// <param name="system">System index.</param>
        /// <param name="description">Description of the system.</param>
        void CreateSystem(string databasePath, string password, int system, string description);

        /// <summary>Open database to edit.  Instance of this object can be created and disposed anytime.</summary>
        /// <param name="databasePath">Path to the database.</param>
        /// <param name="password">Password is the database is encrypted, or null otherwise.</param>
        /// <param name="system">System index.</param>
        /// <returns>Interface to edit the database.</returns>
        IDBEditor OpenSystem(string databasePath, string password, int system);

        /// <summary>Obtain security menu items.</summary>
        /// <returns>Security menu items enumerator interface.</returns>
        ISecurityMenuItemsEnumerator EnumSecurityMenuItems();

        /// <summary>Obtain security menu groups.</summary>
        /// <returns>Security menu groups enumerator interface.</returns>
        ISecurityMenuGroupsEnumerator EnumSecurityMenuGroups();

        /// <summary>Deletes system in the database.</summary>
        /// <param name="databasePath">Path to the database.</param>
        /// <param name="password">Password is the database is encrypted, or null otherwise.</param>
        /// <param name="system">System index.</param>
        void DeleteSystem(string databasePath, string password, int system);

        // 4) L500 / L900 panel functions
        /// <summary>Read discovery information from panel.</summary>
        /// <param name="channel">Connection channel to the panel.</param>
        /// <param name="timeout">Timeout.</param>
        /// <param name="retries">Defines the times resolve the panel.</param>
        /// <returns>Discovery data of the panel.</returns>
        IDeviceDiscoveryData Discover(object channel, int timeout, int retries);
    }
}
