namespace DL500.Api
{
    /// <summary>Provides means to obtain information from the panel.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IPanel
    {
        /// <summary>Panel index in the database.</summary>
        int Index { get; }

        /// <summary>Descriptive text for the panel.</summary>
        string Name { get; }
    }
}
