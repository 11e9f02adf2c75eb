namespace DL500.Api
{
    /// <summary>Provides the interface to invoke control operations for DL500 panel and a way for communications event to be captured in the instance. Intended for custom control applications. If DigiLink UI is used, IProgressIndicator interface should be used instead.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IApplicationControl
    {
        /// <summary>Callback used when a lock on the panel needs to be acquired.</summary>
        /// <param name="sender">Panel interface instance.</param>
        /// <param name="panel">Panel index.</param>
        /// <returns>Key file parameter or null.</returns>
        string ConnectAcquire(IActiveSystemControl sender, int panel);

        /// <summary>Callback used when a lock needs to be released.</summary>
        /// <param name="sender">Panel interface instance.</param>
        /// <param name="panel">Panel index.</param>
        void ConnectRelease(IActiveSystemControl sender, int panel);

        /// <summary>A callback that indicates that panel has been successfully connected and is online or has been disconnected.</summary>
        /// <param name="sender">Panel interface instance.</param>
        /// <param name="panel">Panel index.</param>
        /// <param name="online">Panel connection status. If true, panel is online. If false panel is offline.</param>
        void ConnectionState(IActiveSystemControl sender, int panel, bool online);
    }
}
