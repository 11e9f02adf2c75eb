/*
 * Runs the command-and-control jobs of IActiveSystemControl against a StandIn panel process. Each
 * test builds a ControlFixture from XML records (blocks, status and device elements) and begins a
 * control by interface with a privilege or an area list. It drives that control directly or
 * through a controller with a fake dialog, then compares the dialog's pipe-joined call log and the
 * flags stored by the StandIn. Results that arrive later are awaited with ControlFixture.Until,
 * which pumps messages for at most 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DL500.Api;
using DL500.CommandControl;
using DL500.Tests.CommandControl;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Online
{
    /// <summary>
    /// The command-and-control jobs through the API (IActiveSystemControl) against the panel
    /// stand-in, with 001's controllers driven through their dialog interfaces as the window
    /// drives them.
    /// </summary>
    public class ControlTests
    {
        private const int Panel = ControlFixture.Panel;
        /// <summary>
        /// Zone block with records 1 (Hall) and 2 (Door); the zones' status elements in the tests
        /// use type 0.
        /// </summary>
        private const string Zones = "<block kind='0'><record index='1' stamp='1'><p>ZNA_NAME#0=s:Hall</p></record>"
            + "<record index='2' stamp='2'><p>ZNA_NAME#0=s:Door</p></record></block>";
        /// <summary>
        /// Area block with areas 1 and 2; the tests act on area 1, so area 2 keeping empty flags
        /// shows the action stayed within its area.
        /// </summary>
        private const string Areas = "<block kind='1'><record index='1' stamp='3'/><record index='2' stamp='4'/></block>";

        private static string Log(List<string> calls)
        {
            // One string to compare against the expected call sequence and to show as the failure
            // message.
            return string.Join("|", calls.ToArray());
        }

        private static void Inhibit(ControlFixture fixture, short zone)
        {
            // Needs the UGP_INHIBIT privilege; the control is disposed before callers check or
            // wait for the result.
            using (var control = fixture.Control.BeginControl<IControlZone>(Panel, "UGP_INHIBIT"))
                Assert.True(control.Inhibit(zone));
        }

        [Fact]
        public void StatusViewShowsTheFlagsOfTheChosenDevicesAndFollowsAChange()
        {
            using (var fixture = new ControlFixture(Zones + "<status type='0' index='2' flags='FAULT'/>"))
            {
                RecordingObserver observer = fixture.Observer;
                // Requests the status of type 0 devices 1 and 2.
                fixture.Control.RequestStatus(Panel, 0, new[] { 1, 2 });

                // Flags returns null until an object has an update, so "" means updated with no
                // flags on; types 17, 8 and 20 at index 0 must be reported too.
                Assert.True(ControlFixture.Until(() => observer.Flags(0, 1) == "" && observer.Flags(0, 2) == "FAULT"
                    && observer.Flags(17, 0) == "" && observer.Flags(8, 0) == "" && observer.Flags(20, 0) == ""));

                Inhibit(fixture, 1);

                // Updates keep coming after the request: inhibiting zone 1 through another control
                // turns 0:1 into INHIBITED.
                Assert.True(ControlFixture.Until(() => observer.Flags(0, 1) == "INHIBITED"));
            }
        }

        /// <summary>
        /// A mode of "part 2" falls to BeginSet's default, the second part set, and it also stores
        /// PARTSET.
        /// </summary>
        [Theory]
        [InlineData("full", "SET")]
        [InlineData("part", "PARTSET")]
        [InlineData("part 2", "PARTSET")]
        public void ArmSetsTheSelectedAreas(string mode, string flag)
        {
            using (var fixture = new ControlFixture(Areas))
            {
                var dialog = new FakeArmDialog();
                // The dialog already holds OperationComplete right after the controller is built,
                // so with no faults the arm needs no wait.
                using (IControlSetArea control = BeginSet(fixture.Control, mode, 1))
                using (new AreaArmController(control, dialog))
                    Assert.Equal("OperationComplete", Log(dialog.Calls));

                Assert.Equal(flag, fixture.StoredFlags(1, 1));
                Assert.Equal("", fixture.StoredFlags(1, 2));
            }
        }

        /// <summary>
        /// Any mode other than "full" or "part" begins a second part set.
        /// </summary>
        private static IControlSetArea BeginSet(IActiveSystemControl control, string mode, params int[] areas)
        {
            switch (mode)
            {
                case "full":
                    return control.BeginControl<IControlFullSetArea>(Panel, areas);
                case "part":
                    return control.BeginControl<IControlPartSetArea>(Panel, areas);
                default:
                    return control.BeginControl<IControlSecondPartSetArea>(Panel, areas);
            }
        }

        [Fact]
        public void ArmListsTheFaultsAndSetsOnceTheyAreInhibited()
        {
            using (var fixture = new ControlFixture(Zones + Areas + "<status type='0' index='2' flags='FAULT'/>"))
            {
                var dialog = new FakeArmDialog();
                using (var control = fixture.Control.BeginControl<IControlFullSetArea>(Panel, 1))
                using (new AreaArmController(control, dialog))
                {
                    // Zone 2's FAULT is reported and the InhibitFaults step is asked for before
                    // anything is set.
                    Assert.Equal("Problems 2|Step InhibitFaults", Log(dialog.Calls));

                    // Arming continues only after the user answers the step, and it completes
                    // later, hence the Until below.
                    dialog.UserSolvesAll();

                    Assert.True(ControlFixture.Until(() => dialog.Calls.Contains("OperationComplete")), Log(dialog.Calls));
                }

                // The fault remains and zone 2 gains INHIBITED, which is what let area 1 become
                // SET.
                Assert.Equal("FAULT INHIBITED", fixture.StoredFlags(0, 2));
                Assert.Equal("SET", fixture.StoredFlags(1, 1));
            }
        }

        /// <summary>
        /// With no alarm the disarm goes straight to Disarmed; with zone 1 in ALARM, the
        /// ConfirmAlarms step and its solution come first.
        /// </summary>
        [Theory]
        [InlineData("", "Step Disarmed|OperationComplete")]
        [InlineData("ALARM", "Problems 1|Step ConfirmAlarms|Solved 1|Step Disarmed|OperationComplete")]
        public void DisarmUnsetsTheAreasOnceTheAlarmsAreConfirmed(string zoneFlags, string shown)
        {
            using (var fixture = new ControlFixture(Zones + Areas + "<status type='1' index='1' flags='SET'/><status type='0' index='1' flags='" + zoneFlags + "'/>"))
            {
                var dialog = new FakeArmDialog();
                using (var control = fixture.Control.BeginControl<IControlUnsetArea>(Panel, 1))
                using (new AreaDisarmController(control, dialog))
                {
                    // Only the alarm case has a problem for the user to solve.
                    if (zoneFlags != "")
                        dialog.UserSolvesAll();
                    Assert.True(ControlFixture.Until(() => dialog.Calls.Contains("OperationComplete")), Log(dialog.Calls));
                }

                Assert.Equal(shown, Log(dialog.Calls));
                Assert.Equal("", fixture.StoredFlags(1, 1));
                // Disarming clears area 1's SET, and confirming clears zone 1's ALARM.
                Assert.Equal("", fixture.StoredFlags(0, 1));
            }
        }

        [Fact]
        public void WalkTestListsTheZonesAndMarksTheActiveOneOnceStarted()
        {
            using (var fixture = new ControlFixture(Zones + Areas + "<status type='0' index='2' flags='ACTIVE'/>"))
            {
                var dialog = new FakeWalkTestDialog();
                using (var control = fixture.Control.BeginControl<IControlWalkTest>(Panel, 1))
                using (new AreaWalkTestController(control, dialog))
                {
                    // Both zones are listed and Ready follows before the test starts; Items[1] is
                    // the second listed zone, Door.
                    Assert.Equal("List 2|Ready", Log(dialog.Calls));
                    Assert.Equal("Door", dialog.Items[1].Item.Text);

                    // The log shows "Tested 2" for the ACTIVE zone right after UserStarts returns,
                    // with no wait.
                    dialog.UserStarts();

                    Assert.Equal("List 2|Ready|Tested 2", Log(dialog.Calls));
                }
            }
        }

        /// <summary>
        /// The last row lacks UGP_INHIBIT, so beginning the Inhibit control must fail.
        /// </summary>
        [Theory]
        [InlineData("Isolate", "UGP_ISOLATE UGP_INHIBIT", "ISOLATED")]
        [InlineData("Inhibit", "UGP_ISOLATE UGP_INHIBIT", "INHIBITED")]
        [InlineData("Inhibit", "UGP_ISOLATE", null)]
        public void ZoneIsIsolatedOrInhibitedAndBackWithThePrivilegeForIt(string command, string privileges, string flag)
        {
            using (var fixture = new ControlFixture(Zones, privileges))
            {
                string privilege = command == "Isolate" ? "UGP_ISOLATE" : "UGP_INHIBIT";
                // A new control is begun for each step, because each using block disposes its own.
                Func<IControlZone> begin = () => fixture.Control.BeginControl<IControlZone>(Panel, privilege);
                if (flag == null)
                {
                    // BeginControl itself throws when the installer lacks the privilege, so the
                    // test ends there.
                    Assert.Throws<UnauthorizedAccessException>(() => begin());
                    return;
                }

                using (var control = begin())
                    Assert.True(command == "Isolate" ? control.Isolate(2) : control.Inhibit(2));
                Assert.Equal(flag, fixture.StoredFlags(0, 2));

                using (var control = begin())
                    Assert.True(command == "Isolate" ? control.UnIsolate(2) : control.UnInhibit(2));
                // StoredFlags also gives "" when no status element exists, so this accepts either
                // a cleared flag or a removed status.
                Assert.Equal("", fixture.StoredFlags(0, 2));
            }
        }

        private const string Outputs = "<block kind='14'><record index='3' stamp='6'/></block>";

        [Fact]
        public void OutputTestSwitchesTheOutputAndWarnsOfOneThatIsNotThere()
        {
            using (var fixture = new ControlFixture(Outputs))
            {
                var dialog = new FakeTestOutputDialog();
                // The dialog is offered output 3 only; output 9 is not in the panel's output
                // block.
                var outputs = new List<KeyValuePair<short, string>> { new KeyValuePair<short, string>(3, "Output 3") };
                using (var control = fixture.Control.BeginControl<IControlOutputTest>(Panel, "UGP_LOGSACC"))
                using (new OutputTestController(control, dialog, outputs))
                {
                    dialog.UserSwitches(true, 3);
                    // The flag is already stored when UserSwitches returns.
                    Assert.Equal("ACTIVE", fixture.StoredFlags(14, 3));

                    // Switching the absent output 9 gives the one Warning, and switching 3 off
                    // clears its flag.
                    dialog.UserSwitches(true, 9);
                    dialog.UserSwitches(false, 3);
                }

                Assert.Equal("Outputs 1|Warning", Log(dialog.Calls));
                Assert.Equal("", fixture.StoredFlags(14, 3));
            }
        }

        [Fact]
        public void OutputTriggerSwitchesTheOutput()
        {
            using (var fixture = new ControlFixture(Outputs))
            {
                // The (int[])null cast selects the overload that takes areas and passes none,
                // instead of the one that takes a privilege string.
                using (var control = fixture.Control.BeginControl<IControlOutputTrigger>(Panel, (int[])null))
                    Assert.Equal(new[] { true, false }, new[] { control.Activate(3), control.Activate(9) });
                Assert.Equal("ACTIVE", fixture.StoredFlags(14, 3));

                using (var control = fixture.Control.BeginControl<IControlOutputTrigger>(Panel, (int[])null))
                    Assert.True(control.Deactivate(3));
                Assert.Equal("", fixture.StoredFlags(14, 3));
            }
        }

        [Fact]
        public void PendingAlarmsAreListedAndConfirmed()
        {
            using (var fixture = new ControlFixture(Zones + Areas + "<status type='0' index='1' flags='ALARM'/><status type='0' index='2' flags='ALARM'/>"))
            {
                var dialog = new FakeConfirmAlarmsDialog();
                using (var control = fixture.Control.BeginControl<IControlConfirmPendingAlarms>(Panel, 1))
                using (new ConfirmAlarmsController(control, dialog))
                {
                    Assert.Equal("Alarms 1,2", Log(dialog.Calls));

                    dialog.UserConfirmsAll();
                }

                Assert.Equal("Alarms 1,2|Confirmed 1|Alarms |AllConfirmed", Log(dialog.Calls));
                Assert.Equal("", fixture.StoredFlags(0, 2));
            }
        }

        [Fact]
        public void SensorStatusShowsTheSignalLevelsOfTheWirelessDgp()
        {
            // Builds 32 signal-level parameters, where level 1 is 40 and all the others are 0.
            string levels = string.Concat(Enumerable.Range(1, 32).Select(i => "<p>signal-level." + i + "#0=i:" + (i == 1 ? 40 : 0) + "</p>"));
            using (var fixture = new ControlFixture("<device target='dgp:1' version='ATS1235 V02' unit='1'>"
                + "<record name='advanced-wireless-dgp-status'>" + levels + "</record></device>"))
            {
                var view = new SensorView();
                // The device list passed to the controller has Id 3 and one record with index 1.
                var dgps = new StatusDeviceData { Id = 3, DeviceList = new List<RecordData> { new RecordData { Index = 1 } } };
                using (var control = fixture.Control.BeginControl<ISensorStateCheck>(Panel, "UGP_ISOLATE"))
                    new SensorStateController(control, view, new List<StatusDeviceData> { dgps });

                Assert.Equal(32, view.Shown.Count);
                // The one non-zero level, 40, shows as RSSI -40 at key 17; key 18 has no RSSI.
                Assert.Equal(-40, view.Shown[17].RSSI);
                Assert.Null(view.Shown[18].RSSI);
            }
        }

        /// <summary>
        /// A view that only keeps the last statuses it is given; this test never raises
        /// RefreshClick.
        /// </summary>
        private sealed class SensorView : ISensorStatusView
        {
            internal IDictionary<int, WirelessSensorData> Shown;

            public event EventHandler RefreshClick;

            public void RefreshStatus(IDictionary<int, WirelessSensorData> statuses)
            {
                Shown = statuses;
            }
        }

        /// <summary>
        /// Path 1 ends with a successful call, and path 3 ends with Error and Close.
        /// </summary>
        [Theory]
        [InlineData(1, "State False Ready|State False Ready|State True Dialing|State False CallSuccess")]
        [InlineData(3, "State False Ready|State False Ready|Error|Close")]
        public void TestCallRunsAndShowsItsOutcome(int path, string shown)
        {
            using (var fixture = new ControlFixture("<block kind='10'><record index='1' stamp='5'/></block>"))
            {
                var dialog = new FakeTestCallDialog();
                using (var control = fixture.Control.BeginControl<IControlTestCall>(Panel, (int[])null))
                using (new TestCallController(control, dialog, path))
                    Assert.True(ControlFixture.Until(() => Log(dialog.Calls) == shown), Log(dialog.Calls));
            }
        }

        [Fact]
        public void EngineerResetGivesACodeAndTakesTheResetCode()
        {
            using (var fixture = new ControlFixture(""))
            {
                int code;
                using (var reset = fixture.Control.BeginControl<IControlEngineerReset>(Panel, (int[])null))
                    code = reset.GetResetCode();
                // The code from one control must have five digits, and a second control takes it
                // back.
                Assert.InRange(code, 10000, 99999);

                using (var reset = fixture.Control.BeginControl<IControlEngineerReset>(Panel, (int[])null))
                {
                    reset.DoReset(code);
                    Assert.True(reset.GetResetResult());
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SetDateAndTimeMovesThePanelClockAndTheViewFollows(bool devicesRequested)
        {
            using (var fixture = new ControlFixture(""))
            {
                // Covers the clock update both with and without an earlier status request.
                if (devicesRequested)
                    fixture.Control.RequestStatus(Panel, 0, new int[0]);
                DateTime now = DateTime.Now;
                // Drops the fractions of a second and moves one day ahead, so the new time is
                // clearly distinct from the current one.
                DateTime target = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddDays(1);

                using (var dateTime = fixture.Control.BeginControl<IControlChangeDateTime>(Panel, (int[])null))
                    Assert.True(dateTime.SetTimeDate(target));

                // The observer's time is compared as an offset from UTC now, about one day plus
                // the local UTC offset; any update within 5 seconds of it counts.
                TimeSpan expected = target - DateTime.UtcNow;
                Assert.True(ControlFixture.Until(() => fixture.Observer.Times.Any(time => Math.Abs((time - expected).TotalSeconds) < 5)),
                    string.Join("|", fixture.Observer.Times));
            }
        }

        [Fact]
        public void LiveEventsComeWhileTheMonitorIsOn()
        {
            using (var fixture = new ControlFixture(Zones))
            {
                // The events are awaited after this control is disposed, so the started monitor
                // must keep running beyond the using block.
                using (var monitor = fixture.Control.BeginControl<IMonitorControl>(Panel, (int[])null))
                    Assert.True(monitor.Start());

                Inhibit(fixture, 2);

                // Follows RecordingObserver's "source:index text" form for the zone event source,
                // zone 2.
                string expected = (int)EventSourceType.ZoneEventType + ":2 INHIBITED on";
                Assert.True(ControlFixture.Until(() => fixture.Observer.Events.Contains(expected)), string.Join("|", fixture.Observer.Events));
            }
        }
    }
}
