namespace DL500.Api
{
    /// <summary>Provides interface to enumerate security menu items.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISecurityMenuItemsEnumerator
    {
        /// <summary>The current item.</summary>
        ISecurityMenuItem Current { get; }

        /// <summary>Advance to next item and return true if the item exists.</summary>
        bool MoveNext();

        /// <summary>Reset enumerator to start.</summary>
        void Reset();
    }
}
