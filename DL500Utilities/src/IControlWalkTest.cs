/*
 * Walk-test control: StartWalk, plus list, event and result entries, each read as ControlAreaAlarm
 * through a getFirst flag.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlWalkTest : IControlGeneric, IPanelControl
    {
        ControlAreaAlarm GetWalkList(bool getFirst);
        ControlAreaAlarm GetWalkEvent(bool getFirst);
        ControlAreaAlarm GetWalkResult(bool getFirst);
        bool StartWalk();
    }
}
