namespace DL500.Api
{
    /// <summary>Describes security privilege menu item.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISecurityMenuItem
    {
        /// <summary>Identifier text describing the security item.</summary>
        string Id { get; }

        /// <summary>Description of the security menu item.</summary>
        string Name { get; }

        ///<summary>Security menu group where menu items belongs to.</summary>
        string GroupId { get; }
    }
}
