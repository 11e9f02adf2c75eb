/*
 * Declares a delegate type that takes an isFirst flag and returns a ControlAreaAlarm.
 */
using DL500.Utilities;

namespace DL500.CommandControl
{
    delegate ControlAreaAlarm ControlAreaAlarmLister(bool isFirst);
}
