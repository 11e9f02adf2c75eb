namespace DL500.Panel.Connection
{
    /// <summary>
    /// Container for settings of the panel that are obtained from the panel installation.
    /// </summary>
    public interface IPanelInstallationConfig
    {
        /// <summary>
        /// Gets the language of panel messages.
        /// </summary>
        int Language { get; }
        /// <summary>
        /// Gets the country of installation.
        /// </summary>
        int Country { get; }
        /// <summary>
        /// Gets the maximal number of authorized events.
        /// </summary>
        int Authorization { get; }
        /// <summary>
        /// Gets the number of duress code.
        /// </summary>
        int Duress { get; }
        /// <summary>
        /// Gets the required length of the user code.
        /// </summary>
        int PinLength { get; }
    }
}
