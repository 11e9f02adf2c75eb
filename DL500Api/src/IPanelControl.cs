namespace DL500.Api
{
    /// <summary>Base of every control object returned by IActiveSystemControl.BeginControl. Dispose returns the control to the panel.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IPanelControl : System.IDisposable
    {
    }
}
