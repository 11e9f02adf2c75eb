/*
 * Drives the modal control sessions for arming, disarming, walk test, alarm confirmation, output
 * test and test call: each controller wraps a panel control object and a dialog, wires the
 * dialog's events to panel calls, and turns panel states into dialog updates. The generic base
 * owns a one-second Windows Forms timer that polls the control's status, and it disposes the
 * controller when the dialog raises WindowClose. A ControlStatusChangedException thrown by a panel
 * call carries the panel's new state, and it is handed back to StatusChange. Most failures show an
 * error and close the dialog. The sensor-state controller stands apart: it reads wireless sensor
 * states only when asked to refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;
using Timer = System.Windows.Forms.Timer;

namespace DL500.CommandControl
{
    abstract partial class GenericCommandControlController<C, D> : IDisposable
        where D : ICommandControlGenericDialog
        where C : IControlGeneric
    {
        /// <summary>
        /// Each controller maps a panel state to dialog actions here; an implementation may itself
        /// throw ControlStatusChangedException, which TriggerStatusChange turns into another pass.
        /// </summary>
        protected abstract void StatusChange(ControlState newStatus);

        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread that owns the dialog; it only runs
        /// between StartStateTimer and StopStateTimer.
        /// </summary>
        private readonly Timer stateTimer;
        private readonly C control;
        private readonly D dialog;

        public GenericCommandControlController(C control, D dialog)
        {
            stateTimer = new Timer();

            this.control = control;
            this.dialog = dialog;

            // With an interval of 1000 ms the panel status is polled about once per second while
            // the timer runs.
            stateTimer.Tick += StateTimerTick;
            stateTimer.Interval = 1000;
            
            // Closing the dialog disposes this controller; for the confirm-alarms dialog, its
            // FormClosed handler raises WindowClose.
            this.dialog.WindowClose += CloseSession;
        }

        protected C Control { get { return control; } }
        protected D Dialog { get { return dialog; } }

        /// <summary>
        /// Reads the current state and dispatches it through TriggerStatusChange, so a state change
        /// reported during handling is followed up.
        /// </summary>
        protected void RequestStatus()
        {
            TriggerStatusChange(control.Status());
        }

        protected void StartStateTimer()
        {
            stateTimer.Start();
        }

        protected void StopStateTimer()
        {
            stateTimer.Stop();
        }

        /// <summary>
        /// Ends the session on any unexpected error: the message is appended to a localized header,
        /// and closing the dialog leads through WindowClose to Dispose.
        /// </summary>
        protected void HandleException(Exception ex)
        {
            dialog.DisplayError(CultureResources.GetString("CONTROL_SESSION_ERROR_NAME") + "\n" +
                                ex.Message);
            dialog.Close();
        }

        /// <summary>
        /// Collects alarms by calling the lister with true for the first item and false for each
        /// next one, stopping at the first null. Returns null, not an empty list, when an error was
        /// handled, so callers can tell "no alarms" from "failed".
        /// </summary>
        protected List<ControlAreaAlarm> GetControlAreaAlarmList(ControlAreaAlarmLister controlAreaAlarmLister)
        {
            var alarmList = new List<ControlAreaAlarm>();

            try
            {
                ControlAreaAlarm problem;

                for (var first = true; (problem = controlAreaAlarmLister(first)) != null; first = false)
                {
                    alarmList.Add(problem);
                }

                return alarmList;
            }
            catch (ControlStatusChangedException ex)
            {
                // The panel moved to another state while listing; that state is dispatched and the
                // partial list is dropped.
                StatusChange(ex.Status);
                return null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Errors from polling end the session instead of escaping from the timer event.
        /// </summary>
        private void StateTimerTick(object sender, EventArgs e)
        {
            try
            {
                RequestStatus();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Repeats StatusChange while it reports a different state. For example, handling A throws
        /// with B, so B is handled next; if B then throws with B again, retry is false, the loop
        /// ends and that exception is not passed on.
        /// </summary>
        private void TriggerStatusChange(ControlState status)
        {
            bool retry;

            do
            {
                try
                {
                    retry = false;
                    StatusChange(status);
                }
                catch (ControlStatusChangedException ex)
                {
                    // Retrying only on a new state keeps an exception that repeats the same state
                    // from looping forever.
                    retry = (status != ex.Status);
                    status = ex.Status;
                }
            } while (retry);
        }

        private void CloseSession(object sender, EventArgs e)
        {
            Dispose();
        }
    }

    partial class AreaArmController : GenericCommandControlController<IControlSetArea, IAreaArmDialog>
    {
        private ControlState currentState;
        /// <summary>
        /// Read from the resources once, when the controller is built.
        /// </summary>
        private readonly string ForcedSetNotAllowed = CultureResources.GetString("FORCED_SET_FAILED");

        /// <summary>
        /// Hooks the dialog events before asking for the first state, so a state handled during
        /// construction can already rely on them.
        /// </summary>
        public AreaArmController(IControlSetArea controlSetArea, IAreaArmDialog dialog) : base(controlSetArea, dialog)
        {
            Dialog.SolveAllProblems += SolveAllProblems;
            Dialog.Skip += ForcedSet;

            try
            {
                StatusChange(Control.Status());
            }
            catch (Exception ex)
            {
                // Here a ControlStatusChangedException from the first status read is treated like
                // any error and ends the session.
                HandleException(ex);
            }
        }

        /// <summary>
        /// The step is set even when the list could not be read, so the dialog still shows where
        /// the process stands.
        /// </summary>
        private void ShowProblems(ControlAreaAlarmLister lister, ArmDisarmOperationStep step)
        {
            var list = GetControlAreaAlarmList(lister);

            if (list != null)
            {
                Dialog.DisplayProblemsList(list);
            }

            Dialog.SetCurrentStep(step);
        }

        /// <summary>
        /// After the set request the timer polls for its progress; a state change reported at once
        /// is dispatched directly.
        /// </summary>
        private void SetAreas()
        {
            try
            {
                Control.SetAreas();
                StartStateTimer();
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The timer is started whether or not the forced set was performed; false only adds a
        /// warning.
        /// </summary>
        private void ForcedSet(object unused)
        {
            try
            {
                var performedSet = Control.ForcedSetAreas();
                StartStateTimer();

                if (!performedSet)
                {
                    Dialog.DisplayWarning(ForcedSetNotAllowed);
                }
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The action depends on the last state seen: shunting states inhibit each fault,
        /// active-shunting states inhibit each active event, and unhandled-fault states retry the
        /// set. Each problem's result is reported to the dialog on its own. Any other state does
        /// nothing here but still starts polling.
        /// </summary>
        private void SolveAllProblems(List<ControlAreaAlarm> problems)
        {
            try
            {
                var step = currentState;

                switch (step)
                {
                    case ControlState.Shunting:
                    case ControlState.ShuntingFailed:
                    case ControlState.BreakSystemSVC:
                        foreach (var problem in problems)
                        {
                            if (Control.InhibitFault(problem.EventId))
                            {
                                Dialog.ProblemSolved(problem);
                            }
                            else
                            {
                                Dialog.ProblemNotSolved(problem);
                            }
                        }
                        break;
                    case ControlState.ShuntingActive:
                    case ControlState.ShuntingActiveFailed:
                    case ControlState.BreakSystemSVCActive:
                        foreach (var problem in problems)
                        {
                            if (Control.InhibitActive(problem.EventId))
                            {
                                Dialog.ProblemSolved(problem);
                            }
                            else
                            {
                                Dialog.ProblemNotSolved(problem);
                            }
                        }
                        break;
                    case ControlState.NotHandledFaults:
                    case ControlState.NotHandledFaultsFailed:
                    case ControlState.BreakSystemSVCFaults:
                        // No per-problem call in these states: the whole set is requested again
                        // and polling reports the outcome.
                        Control.SetAreas();
                        break;
                }

                // Started after every handled case, so the dialog follows the panel while it
                // processes the requests.
                StartStateTimer();
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }

    partial class AreaDisarmController : GenericCommandControlController<IControlUnsetArea, IAreaArmDialog>
    {
        private ControlState currentState;

        /// <summary>
        /// Unlike the arm controller, a state change reported by the first status read is
        /// dispatched rather than treated as an error.
        /// </summary>
        public AreaDisarmController(IControlUnsetArea controlUnsetArea, IAreaArmDialog dialog)
            : base(controlUnsetArea, dialog)
        {
            Dialog.SolveAllProblems += SolveAllProblems;
            Dialog.Skip += Skip;

            try
            {
                StatusChange(Control.Status());
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private void UnsetAreas()
        {
            try
            {
                Control.UnsetAreas();
                StartStateTimer();
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Skips the current step on the panel, then polls for the state that follows.
        /// </summary>
        private void Skip(object unused)
        {
            try
            {
                Control.Skip();
                StartStateTimer();
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// In the alarm-confirmation step each problem is confirmed as an alarm, in the
        /// fault-confirmation step as a fault; other states only start polling.
        /// </summary>
        private void SolveAllProblems(List<ControlAreaAlarm> problems)
        {
            try
            {
                var step = currentState;

                switch (step)
                {
                    case ControlState.UC_CnfAlarms:
                        foreach (var problem in problems)
                        {
                            if (Control.ConfirmAlarm(problem.EventId))
                            {
                                Dialog.ProblemSolved(problem);
                            }
                            else
                            {
                                Dialog.ProblemNotSolved(problem);
                            }
                        }
                        break;
                    case ControlState.UC_CnfFaults:
                        foreach (var problem in problems)
                        {
                            if (Control.ConfirmFault(problem.EventId))
                            {
                                Dialog.ProblemSolved(problem);
                            }
                            else
                            {
                                Dialog.ProblemNotSolved(problem);
                            }
                        }
                        break;
                }

                StartStateTimer();
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }

    partial class AreaWalkTestController : GenericCommandControlController<IControlWalkTest, IAreaWalkTestDialog>
    {
        /// <summary>
        /// Created empty here; this controller part fills nothing into it.
        /// </summary>
        private List<WalkTestListItem> walkTestList;

        public AreaWalkTestController(IControlWalkTest controlWalkTest, IAreaWalkTestDialog dialog)
            : base(controlWalkTest, dialog)
        {
            walkTestList = new List<WalkTestListItem>();

            Dialog.StartWalk += StartWalk;

            try
            {
                StatusChange(Control.Status());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The state is read right after the walk starts instead of waiting for the first timer
        /// tick.
        /// </summary>
        private void StartWalk(object unused)
        {
            try
            {
                Control.StartWalk();
                StatusChange(Control.Status());
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }

    partial class ConfirmAlarmsController : GenericCommandControlController<IControlConfirmPendingAlarms, IConfirmAlarmsDialog>
    {
        /// <summary>
        /// StartConfirm is called before the first status read, so the state handled first already
        /// reflects the confirm session.
        /// </summary>
        public ConfirmAlarmsController(IControlConfirmPendingAlarms controlConfirmAlarms, IConfirmAlarmsDialog dialog)
            : base(controlConfirmAlarms, dialog)
        {
            Dialog.ConfirmAlarms += ConfirmAlarms;

            try
            {
                Control.StartConfirm();
                StatusChange(Control.Status());
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Confirms alarms one by one and reports each result; a success makes the confirm-alarms
        /// dialog remove that alarm's list item, matched by reference. The list passed in is the
        /// dialog's copy, so those removals do not disturb this loop. The state is read again
        /// afterwards.
        /// </summary>
        public void ConfirmAlarms(List<ControlAreaAlarm> alarms)
        {
            try
            {
                foreach (var alarm in alarms)
                {
                    if (Control.ConfirmAlarm(alarm.EventId))
                    {
                        Dialog.AlarmConfirmed(alarm);
                    }
                    else
                    {
                        Dialog.AlarmNotConfirmed(alarm);
                    }
                }

                StatusChange(Control.Status());

            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }

    partial class OutputTestController : GenericCommandControlController<IControlOutputTest, ITestOutputDialog>
    {
        private readonly string ActivateFailed = CultureResources.GetString("TEST_OUTPUT_ACTIVATE_FAILED");
        private readonly string DeactivateFailed = CultureResources.GetString("TEST_OUTPUT_DEACTIVATE_FAILED");

        public OutputTestController(IControlOutputTest control, ITestOutputDialog dialog,
                                    ICollection<KeyValuePair<short, string>> outputs)
            : base(control, dialog)
        {
            Dialog.Activate += Activate;
            Dialog.Deactivate += Deactivate;

            // The dialog gets its output list before the first state is handled, so it is filled
            // even if that state closes it.
            Dialog.Initialize(outputs);

            try
            {                
                StatusChange(Control.Status());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Builds one entry per output index from the output device's Min to Max, inclusive, keyed
        /// by the index cast to short. Each entry text is formatted from the index, the record
        /// name, the location name and the position within that location.
        /// </summary>
        internal static ICollection<KeyValuePair<short, string>> PrepareListOfOutputs(IList<StatusDeviceData> statusDeviceData)
        {
            var outputStatusDevice = FindOutputStatusData(statusDeviceData);
            var records = outputStatusDevice.DeviceList.ToArray();
            var locations = outputStatusDevice.LocationList.ToArray();

            var index = outputStatusDevice.Min;

            // Both predicates capture the variable index, so each Array.Find uses its current
            // value as the loop advances.
            Predicate<RecordData> searchRecord = item => item.Index == index;
            Predicate<LocationData> searchLocation = item => item.Min <= index && index <= item.Max;

            var list = new List<KeyValuePair<short, string>>();
            var defaultName = CultureResources.GetString("CTR_OBJECT_OUTPUT");
            var defaultTestName = CultureResources.GetString("CTR_TEST_OBJECT_OUTPUT");

            while (index <= outputStatusDevice.Max)
            {
                var record = Array.Find(records, searchRecord);
                var location = Array.Find(locations, searchLocation);

                var name = record.Name;

                // Null or empty names fall back to the localized default formatted with the index.
                if (name == null || name.Length == 0)
                {
                    name = String.Format(defaultName, index);
                }

                var locString = location.Name;

                // A location name ending in " ()" loses those three characters.
                if (locString.EndsWith(" ()"))
                {
                    locString = locString.Substring(0, locString.Length - 3);
                }

                // One-based position inside the location: with location Min 5 and index 7 this
                // gives 7 - 5 + 1 = 3.
                var subIndex = index - location.Min + 1;

                var testName = String.Format(defaultTestName, index, name, locString, subIndex);

                list.Add(new KeyValuePair<short, string>((short)index, testName));

                index++;
            }

            return list;
        }

        /// <summary>
        /// An active output keeps the session; an unknown or destroyed session closes with a
        /// warning; any other state is treated as an error and closes the dialog.
        /// </summary>
        protected override void StatusChange(ControlState newStatus)
        {
            #region  Control handle

            switch (newStatus)
            {
                case ControlState.Unknown:
                case ControlState.Destroyed:
                    // Stopped first so no tick polls a session that is being closed.
                    StopStateTimer();
                    Dialog.DisplayWarning(CultureResources.GetString("CONTROL_SESSION_DESTROYED"));
                    Dialog.Close();
                    return;
                case ControlState.Out_Active:
                    return;
            }

            #endregion

            Dialog.DisplayError(CultureResources.GetString("CONTROL_SESSION_ERROR_NAME"));
            Dialog.Close();
        }

        /// <summary>
        /// Returns the first entry whose Id is the output device, or null when none matches.
        /// </summary>
        private static StatusDeviceData FindOutputStatusData(IList<StatusDeviceData> statusDeviceData)
        {
            foreach (var record in statusDeviceData)
            {
                if (record.Id == (int)ATSDevices.OutputDev)
                {
                    return record;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs an output action for one index; a false result shows the failure text formatted
        /// with that index, while state changes and errors go through the usual handling.
        /// </summary>
        private void Perform(short outputIndex, Predicate<short> action, string failedMessage)
        {
            try
            {
                if (!action(outputIndex))
                {
                    Dialog.DisplayWarning(String.Format(failedMessage, outputIndex));
                }
            }
            catch (ControlStatusChangedException ex)
            {
                StatusChange(ex.Status);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }

    /// <summary>
    /// Not built on the generic controller: no timer and no WindowClose handling; sensor states are
    /// read only on construction and on each refresh click.
    /// </summary>
    class SensorStateController
    {
        private readonly ISensorStateCheck control;
        private readonly ISensorStatusView dialog;
        private readonly List<StatusDeviceData> deviceList = new List<StatusDeviceData>();

        internal SensorStateController(ISensorStateCheck control, ISensorStatusView dialog, IList<StatusDeviceData> deviceList)
        {
            this.control = control;
            this.dialog = dialog;
            // The device list is copied, so later changes to the caller's list do not affect this
            // controller.
            this.deviceList.AddRange(deviceList);

            dialog.RefreshClick += RefreshClick;

            // Called directly so the view shows sensor states as soon as the controller exists.
            RefreshClick(this, EventArgs.Empty);
        }

        private void RefreshClick(object sender, EventArgs args)
        {
            dialog.RefreshStatus(GetAllSensorData());
        }

        /// <summary>
        /// Returns an empty dictionary when no repeater device entry exists. Otherwise every sensor
        /// reading of every repeater is stored under a computed key; Dictionary.Add throws if two
        /// readings map to the same key.
        /// </summary>
        private IDictionary<int, WirelessSensorData> GetAllSensorData()
        {
            var result = new Dictionary<int, WirelessSensorData>();

            var repeat = deviceList.Find(x => x.Id == (int)ATSDevices.DgpDev);

            if (repeat == null)
            {
                return result;
            }

            foreach (var device in repeat.DeviceList)
            {
                foreach (var deviceData in control.ReadSensorsState(device.Index))
                {
                    // Worked keys: repeater index 2 with sensor key 3 gives 2 * 16 + 0 + 3 = 35;
                    // with sensor key 17 it gives 32 + 224 + 17 = 273, since 7 << 5 is 224.
                    var repBase = device.Index * 16 + (deviceData.Key > 16 ? 7 << 5 : 0);
                    result.Add(repBase + deviceData.Key, deviceData.Value);
                }
            }

            return result;
        }
    }
    
    /// <summary>
    /// Starts a test call on the given index once the panel is ready, then polls and shows its
    /// progress until it finishes.
    /// </summary>
    class TestCallController : GenericCommandControlController<IControlTestCall, ITestCallDialog>
    {
        private readonly int index;

        internal TestCallController(IControlTestCall control, ITestCallDialog dialog, int index)
            : base(control, dialog)
        {
            this.index = index;
            // The dialog shows the ready state before the first status read, which may close it.
            Dialog.DisplayState(false, TestCallState.Ready);

            try
            {
                RequestStatus();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected override void StatusChange(ControlState newStatus)
        {
            #region  Control handle

            switch (newStatus)
            {
                // The test starts on the first ready state; only a started test starts polling,
                // and a refusal closes the dialog.
                case ControlState.CTS_Ready:
                    Dialog.DisplayState(false, TestCallState.Ready);
                    if (!Control.StartTest(index))
                    {
                        Dialog.DisplayError(CultureResources.GetString("TEST_CALL_CANNOT_START"));
                        Dialog.Close();
                    }
                    else
                    {
                        StartStateTimer();
                    }
                    return;
                case ControlState.Created:
                    // Stopping and starting again restarts the one-second countdown after the
                    // running state has been shown.
                    StopStateTimer();
                    Dialog.DisplayState(true, (TestCallState)Control.GetTestState());
                    StartStateTimer();
                    return;
                // Polling stops at the end and the dialog stays open showing the final test state.
                case ControlState.CTS_Finished:
                    StopStateTimer();
                    Dialog.DisplayState(false, (TestCallState)Control.GetTestState());
                    return;
                case ControlState.Unknown:
                case ControlState.Destroyed:
                    StopStateTimer();
                    Dialog.DisplayWarning(CultureResources.GetString("CONTROL_SESSION_DESTROYED"));
                    Dialog.Close();
                    return;
            }

            #endregion

            // Reached by any state not handled above.
            Dialog.DisplayError(CultureResources.GetString("CONTROL_SESSION_ERROR_NAME"));
            Dialog.Close();
        }
    }

    /// <summary>
    /// Pairs an alarm with whether it has been tested.
    /// </summary>
    public class WalkTestListItem
    {
        public WalkTestListItem()
        {
        }

        public WalkTestListItem(ControlAreaAlarm alarm, bool tested)
        {
            Item = alarm;
            IsTested = tested;
        }

        public ControlAreaAlarm Item { get; set; }
        public bool IsTested { get; set; }

        /// <summary>
        /// Needs Item to be set: after the parameterless constructor it stays null until assigned.
        /// </summary>
        public override string ToString()
        {
            return Item.ToString();
        }
    }
}
