namespace DL500.Utilities {
    /// <summary>
    /// Source of event
    /// </summary>
    public enum EventSourceType {
        /// <summary>
        /// The numbers are explicit and not continuous. Keep each value as written, because stored
        /// or received codes depend on them.
        /// </summary>
        None = 0,
        // Event initiated by Zone
        ZoneEventType = 1,
        // Event initiated by Area
        AreaEventType = 2,
        // Event initiated by RAS
        RASEventType = 3,
        // Event initiated by DGP 
        DGPEventType = 4,
        // Event initiated by Panel
        PanelEventType = 5,
        // Event initiated by User
        UserEventType = 6,
        // Event initiated by Output
        OutputEventType = 7,
        // Event initiated by Filter
        FilterEventType = 8,
        // Event initiated by UserGroup
        UGEventType = 9,
        // Event initiated by System
        SystemEventType = 10,
        // Event initiated by CS
        CSEventType = 15,
        // Event initiated by ExternalTrigger
        ExternalTriggerType = 20,
        // Event initiated by Exception
        ExceptionEventType = 25,
        // Event initiated by Calendar
        CalendarEventType = 27,
        // Event initiated by FOB
        FobEventType = 28,
        // Event initiated by transmit output
        TransmitOut = 29,
        // Event initiated by door
        Door = 30
    }
}
