using System;
using System.Collections.Generic;
using DL500.CommandControl;
using DL500.Utilities;

namespace DL500.Tests.CommandControl
{
    /// <summary>
    /// Base of the fake control objects: a settable state, a log of the calls made and a count of
    /// releases. Every lister hands out the entries of Alarms, then null.
    /// </summary>
    abstract class FakeControl : IControlGeneric
    {
        /// <summary>
        /// Every call that starts a listing, and every Act call, is appended in order; tests
        /// compare this log with the exact sequence they expect.
        /// </summary>
        internal readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Each fake starts with two entries, made from the numbers 1 and 2. Tests may add to the
        /// list or remove from it before the controller reads it.
        /// </summary>
        internal readonly List<ControlAreaAlarm> Alarms = new List<ControlAreaAlarm> { Zone(1), Zone(2) };
        internal ControlState State;
        internal int Released;
        private int next;

        internal static ControlAreaAlarm Zone(int index)
        {
            return new ControlAreaAlarm((short)index, ClassID.Zone, index, null);
        }

        public ControlState Status()
        {
            return State;
        }

        public void Dispose()
        {
            Released++;
        }

        /// <summary>
        /// Only a call with first set is logged and rewinds to the start, so one whole listing
        /// leaves one entry in Calls. Calls without first read on from wherever the last listing
        /// stopped.
        /// </summary>
        protected ControlAreaAlarm List(string name, bool first)
        {
            if (first)
            {
                Calls.Add(name);
                next = 0;
            }
            // next only moves when an entry is handed out, so once the end is reached every
            // further call gives null until a rewind.
            return next < Alarms.Count ? Alarms[next++] : null;
        }

        /// <summary>
        /// Logs the call; event ids listed in Refused are refused.
        /// </summary>
        protected bool Act(string name, short id, params short[] refused)
        {
            Calls.Add(name + " " + id);
            // With no refused ids the search finds nothing and every id is accepted.
            return Array.IndexOf(refused, id) < 0;
        }
    }

    class FakeSetArea : FakeControl, IControlFullSetArea
    {
        internal ControlState? MovesTo;

        public bool SetAreas()
        {
            Calls.Add("SetAreas");
            // Left null, SetAreas succeeds. Set, it throws ControlStatusChangedException carrying
            // that state, as when the panel changes state while areas are being set.
            if (MovesTo.HasValue)
                throw new ControlStatusChangedException(MovesTo.Value);
            return true;
        }

        public ControlAreaAlarm GetFault(bool getFirst) { return List("GetFault", getFirst); }
        public ControlAreaAlarm GetActive(bool getFirst) { return List("GetActive", getFirst); }
        public ControlAreaAlarm GetInhibited(bool getFirst) { return List("GetInhibited", getFirst); }
        /// <summary>
        /// Id 2 is refused by both inhibit calls; every other id is accepted.
        /// </summary>
        public bool InhibitFault(short eventId) { return Act("InhibitFault", eventId, 2); }
        public bool InhibitActive(short eventId) { return Act("InhibitActive", eventId, 2); }
        public bool ForcedSetAreas() { Calls.Add("ForcedSetAreas"); return true; }
    }

    class FakeUnsetArea : FakeControl, IControlUnsetArea
    {
        public bool UnsetAreas() { Calls.Add("UnsetAreas"); return true; }
        public ControlAreaAlarm GetAlarm(bool getFirst) { return List("GetAlarm", getFirst); }
        public bool ConfirmAlarm(short eventId) { return Act("ConfirmAlarm", eventId); }
        public ControlAreaAlarm GetFault(bool getFirst) { return List("GetFault", getFirst); }
        public bool ConfirmFault(short eventId) { return Act("ConfirmFault", eventId); }
        public void Skip() { Calls.Add("Skip"); }
    }

    class FakeWalkTest : FakeControl, IControlWalkTest
    {
        internal ControlState AfterStart;

        public ControlAreaAlarm GetWalkList(bool getFirst) { return List("GetWalkList", getFirst); }

        /// <summary>
        /// Events and results name zone 2 in a new instance, as the panel would.
        /// </summary>
        public ControlAreaAlarm GetWalkEvent(bool getFirst) { Calls.Add("GetWalkEvent"); return getFirst ? Zone(2) : null; }
        public ControlAreaAlarm GetWalkResult(bool getFirst) { Calls.Add("GetWalkResult"); return getFirst ? Zone(2) : null; }

        public bool StartWalk()
        {
            Calls.Add("StartWalk");
            // The state changes as the walk starts, so a test sets AfterStart to the state the
            // controller should find afterwards. If it is unset, the state becomes
            // default(ControlState).
            State = AfterStart;
            return true;
        }
    }

    class FakeConfirmAlarms : FakeControl, IControlConfirmPendingAlarms
    {
        /// <summary>
        /// Empty by default, so every confirmation succeeds until a test lists ids to refuse.
        /// </summary>
        internal short[] Refused = new short[0];

        public bool StartConfirm() { Calls.Add("StartConfirm"); return true; }
        public ControlAreaAlarm GetAlarm(bool getFirst) { return List("GetAlarm", getFirst); }

        /// <summary>
        /// A confirmed alarm leaves the list, and an empty list is the confirmed state.
        /// </summary>
        public bool ConfirmAlarm(short eventId)
        {
            if (!Act("ConfirmAlarm", eventId, Refused))
                return false;
            // Only an accepted alarm is removed; a refused one stays, and the state then never
            // becomes confirmed.
            Alarms.RemoveAll(x => x.EventId == eventId);
            // Alarms that are still left keep the current state unchanged.
            State = Alarms.Count == 0 ? ControlState.CC_Confirmed : State;
            return true;
        }
    }

    class FakeOutputTest : FakeControl, IControlOutputTest
    {
        /// <summary>
        /// Output 5 is refused for both switching on and switching off.
        /// </summary>
        public bool Activate(short outputId) { return Act("Activate", outputId, 5); }
        public bool Deactivate(short outputId) { return Act("Deactivate", outputId, 5); }
    }

    class FakeTestCall : FakeControl, IControlTestCall
    {
        internal bool Starts = true;
        internal short TestState;
        internal ControlState? RunsAs;

        public bool StartTest(int index)
        {
            Calls.Add("StartTest " + index);
            // Left null, the state is kept. Starts is returned separately, so a test can change
            // the state and still report that the start failed.
            if (RunsAs.HasValue)
                State = RunsAs.Value;
            return Starts;
        }
        public short GetTestState() { return TestState; }
    }

    /// <summary>
    /// Base of the fake dialogs: a log of what the controller showed, and the user's close.
    /// </summary>
    class FakeDialog : ICommandControlGenericDialog
    {
        internal readonly List<string> Calls = new List<string>();
        internal string LastMessage;

        public event EventHandler WindowClose;

        internal void UserCloses()
        {
            // With no subscriber the close does nothing.
            if (WindowClose != null)
                WindowClose(this, EventArgs.Empty);
        }

        public void Close() { Calls.Add("Close"); }
        public void DisplayError(string message) { Calls.Add("Error"); LastMessage = message; }
        public void DisplayWarning(string message) { Calls.Add("Warning"); LastMessage = message; }

        /// <summary>
        /// Gives the event ids joined by commas, e.g. "1,2"; an empty list gives an empty string.
        /// </summary>
        protected static string Ids(List<ControlAreaAlarm> alarms)
        {
            return string.Join(",", alarms.ConvertAll(x => x.EventId.ToString()).ToArray());
        }
    }

    class FakeArmDialog : FakeDialog, IAreaArmDialog
    {
        /// <summary>
        /// Starts empty, so a solve-all before any list is shown raises the event with no problems.
        /// </summary>
        private List<ControlAreaAlarm> shown = new List<ControlAreaAlarm>();

        public event Action<List<ControlAreaAlarm>> SolveAllProblems;
        public event Action<object> Skip;

        /// <summary>
        /// The handler gets a copy, so its changes to the list leave the shown list as it was. The
        /// event has no null check, so the controller must have subscribed.
        /// </summary>
        internal void UserSolvesAll() { SolveAllProblems(new List<ControlAreaAlarm>(shown)); }

        public void SetCurrentStep(ArmDisarmOperationStep step) { Calls.Add("Step " + step); }
        /// <summary>
        /// Keeps the controller's own list, not a copy.
        /// </summary>
        public void DisplayProblemsList(List<ControlAreaAlarm> problems) { shown = problems; Calls.Add("Problems " + Ids(problems)); }
        public void ClearProblemsList() { Calls.Add("Clear"); }
        public void ProblemSolved(ControlAreaAlarm problem) { Calls.Add("Solved " + problem.EventId); }
        public void ProblemNotSolved(ControlAreaAlarm problem) { Calls.Add("NotSolved " + problem.EventId); }
        public void OperationComplete() { Calls.Add("OperationComplete"); }
    }

    class FakeWalkTestDialog : FakeDialog, IAreaWalkTestDialog
    {
        internal List<WalkTestListItem> Items;

        public event Action<object> StartWalk;

        /// <summary>
        /// The event has no null check, so the controller must have subscribed before this is
        /// called.
        /// </summary>
        internal void UserStarts() { StartWalk(null); }

        public void DisplayWalkTestList(List<WalkTestListItem> walkTestItems) { Items = walkTestItems; Calls.Add("List " + walkTestItems.Count); }
        public void WalkTestReadyToStart() { Calls.Add("Ready"); }
        public void WalkTestFinished() { Calls.Add("Finished"); }
        public void WalkTestEvent(WalkTestListItem tested) { Calls.Add("Tested " + tested.Item.Index); }
    }

    class FakeConfirmAlarmsDialog : FakeDialog, IConfirmAlarmsDialog
    {
        /// <summary>
        /// Null until a list is shown; a confirm-all before then fails when the copy is made.
        /// </summary>
        private List<ControlAreaAlarm> shown;

        public event Action<List<ControlAreaAlarm>> ConfirmAlarms;

        internal void UserConfirmsAll() { ConfirmAlarms(new List<ControlAreaAlarm>(shown)); }

        public void DisplayAlarmsList(List<ControlAreaAlarm> alarms) { shown = alarms; Calls.Add("Alarms " + Ids(alarms)); }
        public void AllAlarmsConfirmed() { Calls.Add("AllConfirmed"); }
        public void AlarmConfirmed(ControlAreaAlarm alarm) { Calls.Add("Confirmed " + alarm.EventId); }
        public void AlarmNotConfirmed(ControlAreaAlarm alarm) { Calls.Add("NotConfirmed " + alarm.EventId); }
    }

    class FakeTestOutputDialog : FakeDialog, ITestOutputDialog
    {
        public event Action<short> Activate;
        public event Action<short> Deactivate;

        internal void UserSwitches(bool on, short output)
        {
            if (on)
                Activate(output);
            else
                Deactivate(output);
        }

        public void Initialize(ICollection<KeyValuePair<short, string>> outputs) { Calls.Add("Outputs " + outputs.Count); }
    }

    class FakeTestCallDialog : FakeDialog, ITestCallDialog
    {
        public void DisplayState(bool active, TestCallState state) { Calls.Add("State " + active + " " + state); }
    }
}
