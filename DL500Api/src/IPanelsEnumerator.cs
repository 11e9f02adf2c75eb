namespace DL500.Api
{
    /// <summary>Provides interface to enumerate panels.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IPanelsEnumerator
    {
        /// <summary>The current item.</summary>
        IPanel Current { get; }

        /// <summary>Advance to next item and return true if the item exists.</summary>
        bool MoveNext();

        /// <summary>Reset enumerator to start.</summary>
        void Reset();
    }
}
