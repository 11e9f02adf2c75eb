namespace Ace
{
    /// <summary>
    /// How an idle link is checked: after <see cref="Period"/> ms without traffic "is.Alive" is
    /// sent with the given timeout and retries; no reply closes the link.
    /// </summary>
    public sealed class PingSettings
    {
        /// <summary>
        /// No pings.
        /// </summary>
        public static readonly PingSettings Disabled = new PingSettings(0, 0, 0);

        public PingSettings(int period, int timeout, int retries)
        {
            Period = period;
            Timeout = timeout;
            Retries = retries;
        }

        public int Period { get; private set; }

        public int Timeout { get; private set; }

        public int Retries { get; private set; }

        /// <summary>
        /// Gets whether no pings are sent, that is the period is not positive.
        /// </summary>
        public bool IsDisabled
        {
            get { return Period <= 0; }
        }
    }
}
