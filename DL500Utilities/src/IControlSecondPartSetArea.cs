namespace DL500.Utilities {
    /// <summary>
    /// Picks the second part set mode of IControlSetArea.
    /// </summary>
    public interface IControlSecondPartSetArea : IControlSetArea {
    }
}
