namespace DL500.Utilities.Configuration {
    /// <summary>
    /// The numbering starts at 1, so 0 is not a valid model.
    /// </summary>
    public enum  PanelModel {
        // a panel record whose ID_MODEL is none of the models below
        Undefined = 0,
        ATS1000A = 1,
        ATS2000A = 2,
        ATS1000AIP = 3,
        ATS2000AIP = 4 
    }
}
