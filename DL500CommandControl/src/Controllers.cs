/*
 * These are the state handlers of the command-control session controllers. A controller receives
 * each new ControlState through StatusChange and either advances its dialog, such as by showing
 * problems, marking walk-test detectors or completing the operation, or ends the session through
 * CloseOnUnexpected. Polling is driven by a state timer that the handlers start and stop. Dispose
 * releases the timer, the dialog's WindowClose hook and the control. The output-test controller
 * sends Activate and Deactivate through the shared Perform helper.
 */
using System;
using System.Collections.Generic;
using DL500.Config;
using DL500.Utilities;

namespace DL500.CommandControl
{
    abstract partial class GenericCommandControlController<C, D>
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls return at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Runs twice on the usual paths (window close, then the end of a using block), so only
        /// the first call releases the timer, the dialog hook and the control.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // The flag is set before anything is released, so a second call made while these steps
            // run also returns at once.
            disposed = true;
            // Unhooked first, so closing the window after disposal no longer reaches CloseSession.
            dialog.WindowClose -= CloseSession;
            // The timer is stopped and its Tick handler removed before it is disposed, so no tick
            // reaches StateTimerTick once the control is released.
            stateTimer.Stop();
            stateTimer.Tick -= StateTimerTick;
            stateTimer.Dispose();
            control.Dispose();
        }

        /// <summary>
        /// Unknown and Destroyed end the session with a warning; any state the controller does
        /// not expect ends it with the generic error.
        /// </summary>
        protected void CloseOnUnexpected(ControlState newStatus)
        {
            // Polling stops first, so the timer does not report further states while the message
            // shows and the dialog closes.
            StopStateTimer();

            if (newStatus == ControlState.Unknown || newStatus == ControlState.Destroyed)
            {
                Dialog.DisplayWarning(CultureResources.GetString("CONTROL_SESSION_DESTROYED"));
            }
            else
            {
                Dialog.DisplayError(CultureResources.GetString("CONTROL_SESSION_ERROR_NAME"));
            }

            Dialog.Close();
        }
    }

    partial class AreaArmController
    {
        /// <summary>
        /// The problem steps are those SolveAllProblems handles. Polling stops while a problem
        /// list waits for the user; SolveAllProblems and ForcedSet start it again.
        /// </summary>
        protected override void StatusChange(ControlState newStatus)
        {
            // Stored before the switch, so it holds even a state that ends the session.
            currentState = newStatus;

            // Each of the FC, PC and PC2 families goes through Ready, Setting and Set. For
            // example, PC_Ready starts SetAreas, PC_Setting shows the Setting step and PC_Set
            // completes the operation.
            switch (newStatus)
            {
                case ControlState.FC_Ready:
                case ControlState.PC_Ready:
                case ControlState.PC2_Ready:
                    SetAreas();
                    return;
                case ControlState.Shunting:
                case ControlState.ShuntingFailed:
                case ControlState.BreakSystemSVC:
                    StopStateTimer();
                    ShowProblems(Control.GetFault, ArmDisarmOperationStep.InhibitFaults);
                    return;
                case ControlState.ShuntingActive:
                case ControlState.ShuntingActiveFailed:
                case ControlState.BreakSystemSVCActive:
                    StopStateTimer();
                    ShowProblems(Control.GetActive, ArmDisarmOperationStep.InhibitActive);
                    return;
                case ControlState.NotHandledFaults:
                case ControlState.NotHandledFaultsFailed:
                case ControlState.BreakSystemSVCFaults:
                    StopStateTimer();
                    ShowProblems(Control.GetInhibited, ArmDisarmOperationStep.ConfirmInhibited);
                    return;
                case ControlState.FC_Setting:
                case ControlState.PC_Setting:
                case ControlState.PC2_Setting:
                    // The timer keeps running here, so polling goes on until a Set state arrives.
                    Dialog.SetCurrentStep(ArmDisarmOperationStep.Setting);
                    return;
                case ControlState.FC_Set:
                case ControlState.PC_Set:
                case ControlState.PC2_Set:
                    StopStateTimer();
                    Dialog.OperationComplete();
                    return;
            }

            // Every state not listed above ends up here. For example, UC_Ready reaching this
            // controller is neither Unknown nor Destroyed, so it shows the generic error.
            CloseOnUnexpected(newStatus);
        }
    }

    partial class AreaDisarmController
    {
        protected override void StatusChange(ControlState newStatus)
        {
            currentState = newStatus;

            switch (newStatus)
            {
                // On Ready the unset request is sent; the states that follow come from polling.
                case ControlState.UC_Ready:
                    UnsetAreas();
                    return;
                case ControlState.UC_Unsetting:
                    // The timer keeps running, so polling can see the next state.
                    Dialog.SetCurrentStep(ArmDisarmOperationStep.Disarming);
                    return;
                case ControlState.UC_CnfAlarms:
                    StopStateTimer();
                    ShowProblems(Control.GetAlarm, ArmDisarmOperationStep.ConfirmAlarms);
                    return;
                case ControlState.UC_CnfFaults:
                    StopStateTimer();
                    ShowProblems(Control.GetFault, ArmDisarmOperationStep.ConfirmFaults);
                    return;
                case ControlState.UC_Unset:
                    StopStateTimer();
                    // The Disarmed step is shown before the dialog is told the operation is
                    // complete.
                    Dialog.SetCurrentStep(ArmDisarmOperationStep.Disarmed);
                    Dialog.OperationComplete();
                    return;
            }

            CloseOnUnexpected(newStatus);
        }

        /// <summary>
        /// The step is set even when the list could not be read.
        /// </summary>
        private void ShowProblems(ControlAreaAlarmLister lister, ArmDisarmOperationStep step)
        {
            // A null list means it could not be read. Then nothing is displayed, but the step
            // below still moves on.
            var list = GetControlAreaAlarmList(lister);

            if (list != null)
            {
                Dialog.DisplayProblemsList(list);
            }

            Dialog.SetCurrentStep(step);
        }
    }

    partial class AreaWalkTestController
    {
        /// <summary>
        /// Ready lists the detectors and waits for StartWalk; Active polls and marks each detector
        /// that reported; Finished marks the results and ends polling.
        /// </summary>
        protected override void StatusChange(ControlState newStatus)
        {
            // Unlike the arm and disarm handlers, this one does not record currentState.
            switch (newStatus)
            {
                case ControlState.WC_Ready:
                    var list = GetControlAreaAlarmList(Control.GetWalkList);
                    // If the list cannot be read, walkTestList keeps its previous value and the
                    // test is not offered for starting.
                    if (list == null)
                    {
                        return;
                    }

                    // Each detector starts as untested.
                    walkTestList = list.ConvertAll(alarm => new WalkTestListItem(alarm, false));
                    Dialog.DisplayWalkTestList(walkTestList);
                    Dialog.WalkTestReadyToStart();
                    return;
                case ControlState.WC_Active:
                    // Polling starts on each Active report, so more states arrive until Finished.
                    StartStateTimer();
                    MarkTested(GetControlAreaAlarmList(Control.GetWalkEvent));
                    return;
                case ControlState.WC_Finished:
                    StopStateTimer();
                    // The final results are marked after polling stops, then the dialog is told
                    // the test has finished.
                    MarkTested(GetControlAreaAlarmList(Control.GetWalkResult));
                    Dialog.WalkTestFinished();
                    return;
            }

            CloseOnUnexpected(newStatus);
        }

        /// <summary>
        /// Entries are matched to the listed detectors by class and index.
        /// </summary>
        private void MarkTested(List<ControlAreaAlarm> events)
        {
            if (events == null)
            {
                return;
            }

            foreach (var alarm in events)
            {
                // Find takes the first match. Events for detectors not in the list are ignored. A
                // repeated event, such as class 2, index 5 reported twice, marks the same item
                // again and reports it to the dialog a second time.
                var item = walkTestList.Find(x => x.Item.ClassId == alarm.ClassId && x.Item.Index == alarm.Index);

                if (item != null)
                {
                    item.IsTested = true;
                    Dialog.WalkTestEvent(item);
                }
            }
        }
    }

    partial class ConfirmAlarmsController
    {
        protected override void StatusChange(ControlState newStatus)
        {
            switch (newStatus)
            {
                // Each of these states reads the alarm list again, so the dialog shows the current
                // list as confirmations progress.
                case ControlState.CC_Ready:
                case ControlState.CC_CnfAlarms:
                case ControlState.CC_Confirmed:
                    var list = GetControlAreaAlarmList(Control.GetAlarm);
                    if (list != null)
                    {
                        Dialog.DisplayAlarmsList(list);
                    }

                    // Only the final state also reports that every alarm is confirmed.
                    if (newStatus == ControlState.CC_Confirmed)
                    {
                        Dialog.AllAlarmsConfirmed();
                    }
                    return;
            }

            CloseOnUnexpected(newStatus);
        }
    }

    partial class OutputTestController
    {
        private void Activate(short outputIndex)
        {
            // Activate and Deactivate differ only in the control action and the failure handler
            // they pass to Perform.
            Perform(outputIndex, Control.Activate, ActivateFailed);
        }

        private void Deactivate(short outputIndex)
        {
            Perform(outputIndex, Control.Deactivate, DeactivateFailed);
        }
    }
}
