namespace DL500.Api
{
    /// <summary>Provides interface to enumerate systems.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISystemsEnumerator
    {
        /// <summary>The current item.</summary>
        ISystem Current { get; }

        /// <summary>Advance to next item and return true if the item exists.</summary>
        bool MoveNext();

        /// <summary>Reset enumerator to start.</summary>
        void Reset();
    }
}
