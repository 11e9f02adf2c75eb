using System;
using System.Collections.Generic;
using DL500.Utilities;

namespace DL500.CommandControl
{
    /// <summary>
    /// Dialog that lists alarms and reports, one by one, whether each was confirmed.
    /// </summary>
    interface IConfirmAlarmsDialog : ICommandControlGenericDialog
    {
        /// <summary>
        /// Triggered when the user to go ahead with confirming all alarms and faults.
        /// </summary>
        /// <remarks>
        /// The instance provided in the event args will be used, so the UI should not hold a copy after starting the operation.
        /// </remarks>
        event Action<List<ControlAreaAlarm>> ConfirmAlarms;

        void DisplayAlarmsList(List<ControlAreaAlarm> alarms);

        /// <summary>
        /// Called once every alarm in the list has been handled.
        /// </summary>
        void AllAlarmsConfirmed();

        /// <summary>
        /// Each alarm gets either this call or AlarmNotConfirmed.
        /// </summary>
        void AlarmConfirmed(ControlAreaAlarm alarm);

        void AlarmNotConfirmed(ControlAreaAlarm alarm);
    }
}
