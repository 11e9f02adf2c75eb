/*
 * Area-setting control with plain and forced setting. Fault, active and inhibited entries are read
 * as ControlAreaAlarm, and faults or active entries are inhibited by event id.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IControlSetArea : IControlGeneric, IPanelControl {
        bool SetAreas();
        ControlAreaAlarm GetFault(bool getFirst);
        ControlAreaAlarm GetActive(bool getFirst);
        ControlAreaAlarm GetInhibited(bool getFirst);
        bool InhibitFault(short eventId);
        bool InhibitActive(short eventId);
        bool ForcedSetAreas();
    }
}
