namespace DL500.Api
{
    /// <summary>Provides callback method to capture progress indicator state during long running operation.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IProgressIndicator
    {
        /// <summary>Provides status for a progress indicator. Percent completion is provided and optional "message" text can be showed if desired.</summary>
        /// <param name="percent">Percent completion.</param>
        /// <param name="message">Current operation description. If none is defined, returns null.</param>
        void Progress(int percent, string message);
    }
}
