/*
 * Bit-flag event categories that can be combined into masks: each plain member has its own bit,
 * and the last two members are unions of those bits.
 */
using System;

namespace DL500.Utilities {
    /// <summary>
    /// Category of event - using as mask
    /// </summary>
    [Flags]
    public enum EventCategory {
        Fault = 0x1,
        Mains = 0x02,
        ActiveZones = 0x04,
        Active24hZones = 0x08,
        ActiveLcdZones = 0x10,
        ActiveDevices = 0x20,
        NotConfirmedAlarms = 0x040,
        ConfirmedAlarms = 0x080,
        NotConfirmedFaults = 0x100,
        ConfirmedFaults = 0x200,
        WalkReq = 0x1000,
        WalkOk = 0x2000,
        System = 0x4000,
        /// <summary>
        /// 0x1 | 0x2 gives 0x3.
        /// </summary>
        AllActiveFaults = Fault | Mains,
        /// <summary>
        /// 0x04 | 0x08 | 0x10 | 0x20 gives 0x3C.
        /// </summary>
        AllActiveStates = ActiveZones | Active24hZones | ActiveLcdZones | ActiveDevices
    }
}
