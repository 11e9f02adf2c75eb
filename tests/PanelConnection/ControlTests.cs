/*
 * Tests command-and-control objects against a FakePanel whose Answer callback plays the panel
 * side. createCC replies with handle 7 and the current state, destroyCC with return.void, and
 * getStateCC with the state, or with a FAULT_NO_OBJECT fault when the state is 0. Any other
 * request gets listEntry or a true boolean. Each control is begun through a new
 * CommandAndControlSession on one shared connection, and the recorded request bodies are compared
 * with the exact text expected. State and listEntry are fields read at answer time, so a test can
 * change them between calls to steer the next reply.
 */
using System;
using System.Collections.Generic;
using Ace;
using Ace.Ats;
using DL500.Api;
using DL500.Panel.Connection;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.PanelConnection
{
    /// <summary>
    /// The command-and-control objects: what each control sends for its operation, and how the
    /// state of the object on the panel reaches the caller.
    /// </summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// Every created object gets this ccID, which is why each expected body contains
        /// ccID#0=i:7.
        /// </summary>
        private const int Handle = 7;
        private readonly FakePanel panel = new FakePanel();
        private readonly DL500.Panel.Connection.PanelConnection connection;
        /// <summary>
        /// Put into every reply as ccState; CallThrowsWhenTheObjectStateMoved relies on 1280 being
        /// the value at creation.
        /// </summary>
        private int state = 1280;
        /// <summary>
        /// When set, it is returned for every function call in place of the boolean reply.
        /// </summary>
        private IMessage listEntry;

        public ControlTests()
        {
            panel.Answer = Answer;
            // Connect clears the requests the handshake produced, so panel.Requests starts with
            // this test's own createCC.
            connection = panel.Connect(1);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private IMessage Answer(IMessage request)
        {
            string id = request.Info.Id;
            if (id.StartsWith("createCC."))
                return panel.Reply("return.CC", "ccID", Handle, "ccState", state);
            if (id.StartsWith("destroyCC."))
                return null;
            if (id.StartsWith("getStateCC."))
            {
                if (state == 0)
                    throw new AtsFaultException("FAULT_NO_OBJECT", 3);
                return panel.Reply("return.CC", "ccState", state);
            }
            // Null means no list reply was set, and the call then gets result true with the
            // current state.
            return listEntry ?? panel.Reply("return.bool", "result", true, "ccState", state);
        }

        private T Begin<T>() where T : IPanelControl
        {
            // The two arguments become the areas of the create request, seen as areaID#1=i:1 and
            // areaID#2=i:3 in ObjectIsCreatedForTheAreasAndDestroyedWithItsHandle.
            return new CommandAndControlSession(connection, null, null).BeginControl<T>(1, 3);
        }

        /// <summary>
        /// Builds one theory row: the interface name, an action that begins the control on the
        /// running test, runs the operation and disposes it, and the expected body. The action
        /// takes the test as an argument because MemberData rows are built statically, before any
        /// instance exists.
        /// </summary>
        private static object[] Case<T>(Action<T> operation, string sent) where T : IPanelControl
        {
            Action<ControlTests> run = test =>
            {
                using (T control = test.Begin<T>())
                    operation(control);
            };
            return new object[] { typeof(T).Name, run, sent };
        }

        public static IEnumerable<object[]> Operations()
        {
            yield return Case<IControlFullSetArea>(c => c.SetAreas(), "fnCC.A_FULLSET_SET\tccID#0=i:7");
            yield return Case<IControlPartSetArea>(c => c.GetFault(true), "fnCC.A_PARTSET_GETFAULT\tccID#0=i:7\tnext#0=b:0");
            yield return Case<IControlSecondPartSetArea>(c => c.InhibitActive(12), "fnCC.A_PARTSET2_INHIBITACTIVE\tccID#0=i:7\tobjectID#0=i:12");
            yield return Case<IControlUnsetArea>(c => c.ConfirmFault(3), "fnCC.A_UNSET_CNFFAULT\tccID#0=i:7\tobjectID#0=i:3");
            // GetFault(true) above sends next#0=b:0 and GetAlarm(false) here sends b:1, so the
            // flag on the wire is the inverse of the argument.
            yield return Case<IControlConfirmPendingAlarms>(c => c.GetAlarm(false), "fnCC.A_CNFALARM_GETALARM\tccID#0=i:7\tnext#0=b:1");
            yield return Case<IControlWalkTest>(c => c.StartWalk(), "fnCC.A_WALKTST_START\tccID#0=i:7");
            yield return Case<IControlZone>(c => c.Inhibit(9), "fnCC.ZONE_INHIBIT\tccID#0=i:7\tobjectID#0=i:9");
            yield return Case<IControlDevice>(c => c.Isolate(7, 12), "fnCC.DEVICE_ISOLATE\tccID#0=i:7\tclassID#0=i:7\tobjectID#0=i:12");
            yield return Case<IControlOutputTrigger>(c => c.SheduleActivate(4), "fnCC.OUTPUT_SCHDLACTIVATE\tccID#0=i:7\tobjectID#0=i:4");
            yield return Case<IControlEngineerReset>(c => c.DoReset(123456), "fnCC.ENGRESET_RESET\tccID#0=i:7\tcode#0=i:123456");
            // The DateTime is split into six integer fields; 29 February checks that the day is
            // sent as given.
            yield return Case<IControlChangeDateTime>(c => c.SetTimeDate(new DateTime(2024, 2, 29, 13, 45, 30)),
                "fnCC.TIMEDATE_SET\tccID#0=i:7\tyear#0=i:2024\tmonth#0=i:2\tday#0=i:29\thour#0=i:13\tminute#0=i:45\tsecond#0=i:30");
            yield return Case<IControlRemotePCConnection>(c => c.StopPCConnection(2), "fnCC.PCC_STOP\tccID#0=i:7\tobjectID#0=i:2");
            yield return Case<IControlOutputTest>(c => c.Deactivate(5), "fnCC.OUTTEST_DEACTIVATE\tccID#0=i:7\tobjectID#0=i:5");
            yield return Case<IControlTestCall>(c => c.StartTest(3), "fnCC.TESTCALL_START\tccID#0=i:7\tobjectID#0=i:3");
            yield return Case<IControlUser>(c => c.SetPhoneNumber(5, "0123"), "fnCC.USER_SETPHONE\tccID#0=i:7\tuserID#0=i:5\tuserPhoneNum#0=s:0123");
        }

        [Theory]
        [MemberData(nameof(Operations))]
        public void OperationSendsItsFunctionToTheObject(string control, object operation, string sent)
        {
            ((Action<ControlTests>)operation)(this);

            var requests = panel.Requests;
            // Three requests: create, the operation, and the destroy sent when using disposes the
            // control.
            Assert.Equal(3, requests.Length);
            Assert.Equal(sent, requests[1]);
            Assert.StartsWith("destroyCC.", requests[2]);
        }

        [Fact]
        public void ObjectIsCreatedForTheAreasAndDestroyedWithItsHandle()
        {
            using (var zone = Begin<IControlZone>())
                Assert.True(zone.Isolate(2));

            Assert.Equal(new[] {
                "createCC.ZONE\t@count=2\tareaID#1=i:1\tareaID#2=i:3",
                "fnCC.ZONE_ISOLATE\tccID#0=i:7\tobjectID#0=i:2",
                "destroyCC.ZONE\tccID#0=i:7" }, panel.Requests);
        }

        [Theory]
        [InlineData(1280, false)]
        [InlineData(1281, true)]
        public void CallThrowsWhenTheObjectStateMoved(int replyState, bool thrown)
        {
            using (var set = Begin<IControlFullSetArea>())
            {
                // Changing the state after creation makes the operation's reply carry a ccState
                // different from the one create returned.
                state = replyState;
                var exception = Record.Exception(() => set.SetAreas());

                // With 1281 the call throws ControlStatusChangedException carrying the new state;
                // with 1280, the state at creation, it does not; either way Status then reports
                // the reply's state.
                Assert.Equal(thrown, exception != null);
                if (thrown)
                    Assert.Equal((ControlState)replyState, Assert.IsType<ControlStatusChangedException>(exception).Status);
                Assert.Equal((ControlState)replyState, set.Status());
            }
        }

        [Fact]
        public void ObjectGoneFromThePanelIsDestroyed()
        {
            using (var set = Begin<IControlUnsetArea>())
            {
                // State 0 makes getStateCC answer with a fault, which Status reports as Destroyed.
                state = 0;
                Assert.Equal(ControlState.Destroyed, set.Status());
            }
        }

        [Fact]
        public void ListEntryIsReadUntilTheListEnds()
        {
            using (var walk = Begin<IControlWalkTest>())
            {
                listEntry = panel.Reply("return.CCList", "eventID", 41, "classID", (int)ClassID.Zone, "objectID", 12, "text", "Hall", "ccState", state);
                var entry = walk.GetWalkList(true);
                // A reply carrying only ccState ends the list, and GetWalkList then returns null.
                listEntry = panel.Reply("return.CCList", "ccState", state);
                var end = walk.GetWalkList(false);

                // EventId comes back as a short and ClassId as the ClassID enum, so both are
                // compared by type as well as value.
                Assert.Equal(new object[] { (short)41, ClassID.Zone, 12, "Hall" }, new object[] { entry.EventId, entry.ClassId, entry.Index, entry.Text });
                Assert.Null(end);
            }
        }
    }
}
