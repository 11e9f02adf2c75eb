namespace DL500.Utilities.Configuration {
    /// <summary>
    /// The numbering starts at 1, so 0 is not a valid model.
    /// </summary>
    public enum  PanelModel {
        ATS1000A = 1,
        ATS2000A = 2,
        ATS1000AIP = 3,
        ATS2000AIP = 4 
    }
}
