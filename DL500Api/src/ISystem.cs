namespace DL500.Api
{
    /// <summary>Provides means to obtain information about DL500 system.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISystem
    {
        /// <summary>System index in the database.</summary>
        int Index { get; }

        /// <summary>Descriptive text for the system.</summary>
        string Name { get; }

        /// <summary>List all panels in the system.</summary>
        /// <returns>IPanels enumerator interface.</returns>
        IPanelsEnumerator EnumPanels();
    }
}
