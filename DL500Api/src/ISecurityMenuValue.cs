namespace DL500.Api
{
    /// <summary>Provides interface to check for security privilege when viewing configurator.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISecurityMenuValue
    {
        /// <summary>Check if configurator has access to security privilege.</summary>
        /// <param name="menuItemId">Identifier text of a menu item.</param>
        /// <returns>True if menu item is applicable.</returns>
        /// <remarks>See as well ISecurityMenuItem.Id.</remarks>
        bool HasAccess(string menuItemId);
    }
}
