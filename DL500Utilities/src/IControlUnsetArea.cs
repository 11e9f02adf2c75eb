/*
 * Area-unsetting control: alarms and faults are read as ControlAreaAlarm and confirmed by event
 * id, and Skip returns nothing.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IControlUnsetArea : IControlGeneric, IPanelControl {
        bool UnsetAreas();
        ControlAreaAlarm GetAlarm(bool getFirst);
        bool ConfirmAlarm(short eventId);
        ControlAreaAlarm GetFault(bool getFirst);
        bool ConfirmFault(short eventId);
        void Skip();
    }
}
