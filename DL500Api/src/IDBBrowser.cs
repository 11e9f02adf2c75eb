namespace DL500.Api
{
    /// <summary>Provides interface to browse database. The owner of this object should call the Close function when the operation is done.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IDBBrowser
    {
        // ---- Base class functions
        /// <summary>Release all resources and make the instance unusable.</summary>
        void Close();

        /// <summary>List all systems in the database.</summary>
        /// <returns>System enumerator.</returns>
        ISystemsEnumerator EnumSystems();
    }
}
