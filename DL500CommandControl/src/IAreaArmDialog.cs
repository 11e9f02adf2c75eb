using System;
using System.Collections.Generic;
using DL500.Utilities;

namespace DL500.CommandControl
{
    /// <summary>
    /// Dialog for arming or disarming an area, showing the current step and the problems to
    /// resolve.
    /// </summary>
    interface IAreaArmDialog : ICommandControlGenericDialog
    {
        /// <summary>
        /// Triggered when the user to go ahead with confirming all alarms and faults.
        /// </summary>
        /// <remarks>
        /// The instance provided in the event args will be used, so the UI should not hold a copy after starting the operation.
        /// </remarks>
        event Action<List<ControlAreaAlarm>> SolveAllProblems;

        /// <summary>
        /// Raised when the user skips; the argument is an object whose type this contract leaves
        /// open.
        /// </summary>
        event Action<object> Skip;

        /// <summary>
        /// Steps arrive in the order the arm / disarm operation reaches them.
        /// </summary>
        void SetCurrentStep(ArmDisarmOperationStep step);

        void DisplayProblemsList(List<ControlAreaAlarm> problems);

        void ClearProblemsList();

        /// <summary>
        /// Reports the outcome for one problem from the list shown earlier.
        /// </summary>
        void ProblemSolved(ControlAreaAlarm problem);

        void ProblemNotSolved(ControlAreaAlarm problem);

        void OperationComplete();
    }
}
