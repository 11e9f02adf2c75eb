namespace DL500.Panel.Connection.Dialer
{
    /// <summary>
    ///     Specifies type of communication device.</summary>
    enum DialerType
    {
        None = 0,
        /// <summary>
        /// The values are implicit, so BuildIn is 1 and Dgp is 2.
        /// </summary>
        BuildIn,
        Dgp
    }
}
