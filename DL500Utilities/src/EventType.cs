namespace DL500.Utilities {
    /// <summary>
    /// Types of events in panel
    /// </summary>
    public enum EventType {
        /// <summary>
        /// Codes are fixed numbers, not positions. Add new events with new numbers and never
        /// reorder them.
        /// </summary>
        AlarmAction = 1,    // There is an alarm on the zone.
        TamperAlarmAction = 2,    // The zone had been tampered with.
        FireAlarmAction = 3,    // There is a fire alarm on the zone.
        PanicAlarmAction = 4,    // There is a panic alarm on the zone.
        MedicalAlarmAction = 5,    // There is a medical alarm on the zone.
        FiredoorAlarmAction = 6,    // There is a fire door alarm on the zone.
        AMAlarmAction = 7,    // There is a masking alarm on the zone.
        DeviceTamperAlarmAction = 8,    // There is tamper alarm on device
        SirenTamperAlarmAction = 9,    // There is tamper alarm on siren
        DeviceOfflineAlarmAction = 10,   // There is offline alarm on device
        RMJammingAlarmAction = 11,   // There is RM jamming on panel
        LongSupervisionAlarmAction = 12,   // Event was initatedwhen device failed to send
                                           // message each supervision and protection time
                                           // and also to send a message attempt each 15min in some time period.
        SoakTestAlarmAction = 13,   // There is Soak Testing in progress.
        /// <summary>
        /// Codes 14 to 30 are panel-level conditions, while 31 to 40 describe a single zone's
        /// state.
        /// </summary>
        PendingAlarms = 14,   // There are alarms on the panpel
        ExitFault = 15,   // An exit fault has occurred. That is when the panel is being set
                            // and the alarms are active and the exit timer it running.
        FaultGeneric = 16,   // There is a generic fault on the panel
        MainsFault = 17,    // Panel Mains is failed
        ZoneBatteryFault = 18,    // Zone region battery failure
        DeviceBatteryFault = 19,   // Device battery failure
        DeviceBatteryLow = 20,   // Device battery is low
        TransmissionPathFault = 21,   // One or more of the transmission paths
                                      // is not working.
        EthernetTransmissionPathFault = 22,   // One or more of the Ethernet transmission paths
                                              // is not working.
        IPTransmisionPathFault = 23,   // One or more of the GPRS transmission paths
                                       // is not working.
        TechnicalFault = 24,   // There is a technical fault on the panel.
        FuseFault = 25,   // One or more fuse(s) on the panel has gone out-of-circuit
        SirenFault = 26,    // There is a siren fault on the panel
        ReceiverFault = 27,   // There is a fault on the receiver
        MIDeviceFault = 28,   // There is a fault on the masking device
        FTC = 29,   // There are faults that will inhibit to the setting or
        //alter the way it will set if setting is forced.
        EngineerResetRequired = 30,   // Engineer reset is required.
        /// <summary>
        /// The zone states in this range are each set individually.
        /// </summary>
        ZoneActive = 31,   // The zone state is set to Active
        ZoneFault = 32,   // The zone state is set to Fault
        ZoneAM = 33,   // The zone state is set to AM (Zone Masking fault)
        ZoneTamper = 34,   // The zone state is set to Tamper
        ZoneInhibited = 35,   // The zone state is set to Inhibited.
        ZoneInhibitedForced = 36,   // The zone state is set to Forced.
        ZoneInhibitedOnAB = 37,   // The zone state is set to A/B
        ZoneShortSupervision = 38,   // The zone state is set to Test
        ZoneLongSupervision = 39,   // The zone state is set to Masked
        Isolated = 40,   // The zone state is set to Isolated.
        GprsLinkFault = 41,   // The panel has GPRS link fault.
        IpGprsLinkFault = 42,    // One or more GPRS transmission path(s) failed
    }
}
