/*
 * Status-reporting control that starts confirmation, fetches ControlAreaAlarm entries and confirms
 * them by event id.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlConfirmPendingAlarms : IControlGeneric, IPanelControl
    {
        bool StartConfirm();
        ControlAreaAlarm GetAlarm(bool getFirst );
        bool ConfirmAlarm(short eventId);
    }
}
