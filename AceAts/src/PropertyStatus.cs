namespace Ace
{
    /// <summary>
    /// The status of a message property. A message created by a factory (a request) reports
    /// <see cref="AvailableIn"/> for every property; a decoded message (a reply or an event)
    /// reports <see cref="Enabled"/> for a value, <see cref="Disabled"/> for a null value,
    /// <see cref="FaultDefault"/> for a faulty default and <see cref="Unsupported"/> for an
    /// absent property.
    /// </summary>
    public enum PropertyStatus
    {
        Unknown,
        Unsupported,
        Disabled,
        Enabled,
        Available = Enabled,
        FaultDefault,
        AvailableIn,
        ReadOnly,
        Skip
    }
}
