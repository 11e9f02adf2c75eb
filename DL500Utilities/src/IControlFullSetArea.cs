namespace DL500.Utilities {
    /// <summary>
    /// Picks the full set mode of IControlSetArea.
    /// </summary>
    public interface IControlFullSetArea : IControlSetArea {
    }
}
