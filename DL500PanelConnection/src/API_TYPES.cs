namespace DL500.Panel.Connection
{
    /// <summary>
    /// Source object kinds of panel events, numbered as the event source (SRC_OBJECT) the panel
    /// reports.
    /// </summary>
    public enum API_TYPES
    {
        ZONE = 1,
        AREA = 2,
        RASA = 3,
        DGP = 4,
        PANEL = 5,
        PANEL_USER = 6,
        OUTPUT = 7,
        CONDITION_FILTER = 8
    }
}
