using System.Collections.Generic;
using DL500.CommandControl;
using DL500.Config;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.CommandControl
{
    public class ControllerTests
    {
        /// <summary>
        /// Calls are joined with "|", so "" means no call was made; the expected strings use this
        /// form.
        /// </summary>
        private static string Log(List<string> calls)
        {
            return string.Join("|", calls.ToArray());
        }

        /// <summary>
        /// Each row gives the state the fake control reports at creation, the calls the controller
        /// then makes on the control, and the calls it makes on the dialog.
        /// </summary>
        [Theory]
        [InlineData(ControlState.FC_Ready, "SetAreas", "")]
        [InlineData(ControlState.Shunting, "GetFault", "Problems 1,2|Step InhibitFaults")]
        [InlineData(ControlState.ShuntingActiveFailed, "GetActive", "Problems 1,2|Step InhibitActive")]
        [InlineData(ControlState.BreakSystemSVCFaults, "GetInhibited", "Problems 1,2|Step ConfirmInhibited")]
        [InlineData(ControlState.PC2_Setting, "", "Step Setting")]
        [InlineData(ControlState.FC_Set, "", "OperationComplete")]
        [InlineData(ControlState.Destroyed, "", "Warning|Close")]
        [InlineData(ControlState.UC_Ready, "", "Error|Close")]
        public void ArmStateFromTheControlUpdatesTheDialog(ControlState state, string control, string dialog)
        {
            var fake = new FakeSetArea { State = state };
            var view = new FakeArmDialog();

            // The controller acts while it is being built, so the calls are checked straight after
            // construction.
            using (new AreaArmController(fake, view))
            {
                Assert.Equal(control, Log(fake.Calls));
                Assert.Equal(dialog, Log(view.Calls));
            }
        }

        [Fact]
        public void ArmFollowsAStateThatMovesDuringTheSetCommand()
        {
            // The fake moves to ShuntingActive during SetAreas, so the controller must read the
            // new state and follow it with GetActive rather than stop at the old one.
            var fake = new FakeSetArea { State = ControlState.FC_Ready, MovesTo = ControlState.ShuntingActive };
            var view = new FakeArmDialog();

            using (new AreaArmController(fake, view))
            {
                Assert.Equal("SetAreas|GetActive", Log(fake.Calls));
                Assert.Equal("Problems 1,2|Step InhibitActive", Log(view.Calls));
            }
        }

        [Theory]
        [InlineData(ControlState.Shunting, "InhibitFault 1|InhibitFault 2", "Solved 1|NotSolved 2")]
        [InlineData(ControlState.BreakSystemSVCActive, "InhibitActive 1|InhibitActive 2", "Solved 1|NotSolved 2")]
        [InlineData(ControlState.NotHandledFaults, "SetAreas", "")]
        public void ArmSolvesTheListedProblemsByTheStep(ControlState state, string control, string dialog)
        {
            var fake = new FakeSetArea { State = state };
            var view = new FakeArmDialog();

            using (new AreaArmController(fake, view))
            {
                // Calls made during construction are cleared, so only those caused by the user's
                // action are checked.
                fake.Calls.Clear();
                view.Calls.Clear();
                view.UserSolvesAll();

                Assert.Equal(control, Log(fake.Calls));
                Assert.Equal(dialog, Log(view.Calls));
            }
        }

        [Theory]
        [InlineData(ControlState.UC_Ready, "UnsetAreas", "")]
        [InlineData(ControlState.UC_Unsetting, "", "Step Disarming")]
        [InlineData(ControlState.UC_CnfAlarms, "GetAlarm", "Problems 1,2|Step ConfirmAlarms")]
        [InlineData(ControlState.UC_CnfFaults, "GetFault", "Problems 1,2|Step ConfirmFaults")]
        [InlineData(ControlState.UC_Unset, "", "Step Disarmed|OperationComplete")]
        [InlineData(ControlState.FC_Set, "", "Error|Close")]
        public void DisarmStateFromTheControlUpdatesTheDialog(ControlState state, string control, string dialog)
        {
            var fake = new FakeUnsetArea { State = state };
            var view = new FakeArmDialog();

            using (new AreaDisarmController(fake, view))
            {
                Assert.Equal(control, Log(fake.Calls));
                Assert.Equal(dialog, Log(view.Calls));
            }
        }

        /// <summary>
        /// WC_Active reads walk events, while WC_Finished reads results and also reports Finished;
        /// in both rows detector 2 is marked.
        /// </summary>
        [Theory]
        [InlineData(ControlState.WC_Active, "StartWalk|GetWalkEvent|GetWalkEvent", "Tested 2")]
        [InlineData(ControlState.WC_Finished, "StartWalk|GetWalkResult|GetWalkResult", "Tested 2|Finished")]
        public void WalkTestMarksTheReportedDetectors(ControlState afterStart, string control, string dialog)
        {
            var fake = new FakeWalkTest { State = ControlState.WC_Ready, AfterStart = afterStart };
            var view = new FakeWalkTestDialog();

            using (new AreaWalkTestController(fake, view))
            {
                Assert.Equal("List 2|Ready", Log(view.Calls));
                fake.Calls.Clear();
                view.Calls.Clear();

                view.UserStarts();

                Assert.Equal(control, Log(fake.Calls));
                Assert.Equal(dialog, Log(view.Calls));
                // Only the second item, detector 2, ends up tested.
                Assert.Equal(new[] { false, true }, view.Items.ConvertAll(x => x.IsTested).ToArray());
            }
        }

        [Theory]
        [InlineData(new short[0], "Confirmed 1|Confirmed 2|Alarms |AllConfirmed")]
        [InlineData(new short[] { 2 }, "Confirmed 1|NotConfirmed 2|Alarms 2")]
        public void ConfirmAlarmsReportsEachAlarmThenTheNewList(short[] refused, string dialog)
        {
            var fake = new FakeConfirmAlarms { State = ControlState.CC_CnfAlarms, Refused = refused };
            var view = new FakeConfirmAlarmsDialog();

            using (new ConfirmAlarmsController(fake, view))
            {
                Assert.Equal("StartConfirm|GetAlarm", Log(fake.Calls));
                Assert.Equal("Alarms 1,2", Log(view.Calls));
                view.Calls.Clear();

                view.UserConfirmsAll();

                Assert.Equal(dialog, Log(view.Calls));
            }
        }

        [Theory]
        [InlineData(true, 3, "Activate 3", null)]
        [InlineData(true, 5, "Activate 5", "TEST_OUTPUT_ACTIVATE_FAILED")]
        [InlineData(false, 5, "Deactivate 5", "TEST_OUTPUT_DEACTIVATE_FAILED")]
        public void OutputTestWarnsWhenTheOutputRefuses(bool on, short output, string control, string failedKey)
        {
            var fake = new FakeOutputTest { State = ControlState.Out_Active };
            var view = new FakeTestOutputDialog();

            using (new OutputTestController(fake, view, new Dictionary<short, string> { { output, "Output" } }))
            {
                Assert.Equal("Outputs 1", Log(view.Calls));

                view.UserSwitches(on, output);

                Assert.Equal(control, Log(fake.Calls));
                // The warning is the resource text formatted with the output number; when the
                // output switches, no message is shown.
                Assert.Equal(failedKey == null ? null : CultureResources.Format(failedKey, output), view.LastMessage);
            }
        }

        [Theory]
        [InlineData(ControlState.CTS_Ready, true, "State False Ready|State False Ready")]
        [InlineData(ControlState.CTS_Ready, false, "State False Ready|State False Ready|Error|Close")]
        [InlineData(ControlState.Created, true, "State False Ready|State True Handshake")]
        [InlineData(ControlState.CTS_Finished, true, "State False Ready|State False Handshake")]
        public void TestCallShowsTheStateOfTheCall(ControlState state, bool starts, string dialog)
        {
            var fake = new FakeTestCall { State = state, Starts = starts, TestState = (short)TestCallState.Handshake };
            var view = new FakeTestCallDialog();

            using (new TestCallController(fake, view, 3))
            {
                Assert.Equal(dialog, Log(view.Calls));
            }
        }

        [Fact]
        public void TestCallPollsTheStateOfACallThatStarted()
        {
            var fake = new FakeTestCall { State = ControlState.CTS_Ready, RunsAs = ControlState.Created, TestState = (short)TestCallState.Dialing };
            var view = new FakeTestCallDialog();

            using (new TestCallController(fake, view, 3))
                Assert.True(Online.ControlFixture.Until(() => Log(view.Calls) == "State False Ready|State False Ready|State True Dialing"), Log(view.Calls));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelAndDisposeReleaseTheControlOnce(bool userCloses)
        {
            var fake = new FakeSetArea { State = ControlState.FC_Setting };
            var view = new FakeArmDialog();
            // The controller is kept out of a using block so the test can choose whether the user
            // closes the dialog before disposal.
            var controller = new AreaArmController(fake, view);

            if (userCloses)
            {
                view.UserCloses();
                Assert.Equal(1, fake.Released);
            }

            controller.Dispose();
            view.UserCloses();

            // The control is released once, whichever of closing and disposing comes first, and a
            // close after disposal releases nothing more.
            Assert.Equal(1, fake.Released);
        }
    }
}
