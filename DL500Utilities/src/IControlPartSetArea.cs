namespace DL500.Utilities {
    /// <summary>
    /// Picks the part set mode of IControlSetArea.
    /// </summary>
    public interface IControlPartSetArea : IControlSetArea {
    }
}
