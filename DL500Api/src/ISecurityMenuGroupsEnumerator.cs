namespace DL500.Api
{
    /// <summary>Provides interface to enumerate security privilege groups.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISecurityMenuGroupsEnumerator
    {
        /// <summary>The current item.</summary>
        ISecurityMenuGroup Current { get; }

        /// <summary>Advance to next item and return true if the item exists.</summary>
        bool MoveNext();

        /// <summary>Reset enumerator to start.</summary>
        void Reset();
    }
}
