namespace DL500.Api
{
    /// <summary>Describes security privilege group</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISecurityMenuGroup
    {
        /// <summary>Text identifier for the security privilege group.</summary>
        string GroupId { get; }

        /// <summary>Description of the security privilege group.</summary>
        string Name { get; }

        /// <summary>Hierarchical definition of a group.</summary>
        /// <remarks>If a group has no parent, the string is empty.</remarks>
        string ParentGroup { get; }
    }
}
