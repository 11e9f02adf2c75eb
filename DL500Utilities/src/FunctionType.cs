/*
 * Maps the panel's numeric function-type codes to names. Every value is written out explicitly,
 * from 0 to 26.
 */
namespace DL500.Utilities {
    /// <summary>
    /// Just mapping of function types from panel
    /// </summary>
    public enum FunctionType {
        None = 0,
        Set = 1,
        Unset = 2,
        Trigger = 3,
        DoorBell = 4,
        UserGroupControl = 5,
        RasControl = 6,
        InhibitZone = 7,
        PerformTestCall = 8,
        PCConnection = 9,
        EnableServiceIn = 10,
        PanicAlarm = 11,
        DoorBellRAS = 12,
        Partset = 13,
        SecondPartset = 14,
        SetWithoutExitTimer = 15,
        FireReset = 16,
        OpenZones = 17,
        ZonesInAlarm = 18,
        Faults = 19,
        AlarmMemory = 20,
        ZonesToAck = 21,
        WalkTest = 22,
        OutputTest = 23,
        /// <summary>
        /// The sequence skips 24 here, so casting a panel code of 24 to this enum gives an unnamed
        /// value.
        /// </summary>
        FireAlarm = 25,
        MedicalAlarm = 26
    }
}
