// Stands in for the control panel (a device): its command-and-control objects. The PC creates an
// object for a list of areas (createCC.X, giving its handle ccID), calls its functions
// (fnCC.X_FN), reads its state (getStateCC.X) and destroys it (destroyCC.X); every reply carries
// the object's state (ccState). What an object lists, sets or clears is the stored status of the
// zones, areas and outputs.
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using Ace.Ats;
using DL500.Utilities;

namespace PanelStandIn
{
    internal sealed partial class Responder
    {
        // The state of a new control object.
        private static readonly Dictionary<string, ControlState> readyStates = new Dictionary<string, ControlState>
        {
            { "A_FULLSET", ControlState.FC_Ready }, { "A_PARTSET", ControlState.PC_Ready }, { "A_PARTSET2", ControlState.PC2_Ready },
            { "A_UNSET", ControlState.UC_Ready }, { "A_WALKTST", ControlState.WC_Ready }, { "A_CNFALARM", ControlState.CC_Ready },
            { "ZONE", ControlState.ZIC_Active }, { "DEVICE", ControlState.DIC_Active }, { "OUTTEST", ControlState.Out_Active },
            { "OUTPUT", ControlState.OC_Active }, { "ENGRESET", ControlState.ERC_Ready }, { "TIMEDATE", ControlState.TDC_Active },
            { "PCC", ControlState.PCSC_Active }, { "TESTCALL", ControlState.CTS_Ready }
        };

        // The set objects: the area flag each one sets, and its state once the areas are set.
        private static readonly Dictionary<string, KeyValuePair<string, ControlState>> setModes = new Dictionary<string, KeyValuePair<string, ControlState>>
        {
            { "A_FULLSET", new KeyValuePair<string, ControlState>("SET", ControlState.FC_Set) },
            { "A_PARTSET", new KeyValuePair<string, ControlState>("PARTSET", ControlState.PC_Set) },
            { "A_PARTSET2", new KeyValuePair<string, ControlState>("PARTSET", ControlState.PC2_Set) }
        };

        // The steps in which an object waits for the zones its list names.
        private static readonly ControlState[] problemSteps =
        {
            ControlState.Shunting, ControlState.ShuntingFailed, ControlState.BreakSystemSVC, ControlState.ShuntingActive,
            ControlState.ShuntingActiveFailed, ControlState.BreakSystemSVCActive, ControlState.NotHandledFaults,
            ControlState.NotHandledFaultsFailed, ControlState.BreakSystemSVCFaults, ControlState.UC_CnfAlarms
        };

        // Functions on the object they name (objectID): function (after the object's name) → status type, flag, on.
        private static readonly Effect[] effects =
        {
            new Effect("ZONE_ISOLATE", 0, "ISOLATED", true), new Effect("ZONE_UNISOLATE", 0, "ISOLATED", false),
            new Effect("ZONE_INHIBIT", 0, "INHIBITED", true), new Effect("ZONE_UNINHIBIT", 0, "INHIBITED", false),
            new Effect("OUTPUT_ACTIVATE", 14, "ACTIVE", true), new Effect("OUTPUT_DEACTIVATE", 14, "ACTIVE", false),
            new Effect("OUTTEST_ACTIVATE", 14, "ACTIVE", true), new Effect("OUTTEST_DEACTIVATE", 14, "ACTIVE", false),
            new Effect("INHIBITFAULT", 0, "INHIBITED", true), new Effect("INHIBITACTIVE", 0, "INHIBITED", true),
            new Effect("CNFALARM", 0, "ALARM", false)
        };

        private readonly Dictionary<int, ControlObject> controls = new Dictionary<int, ControlObject>();
        private int handles;

        private IMessage Control(IMessageFactory factory, string verb, string name, IMessage request, List<Action> after)
        {
            ControlObject control;
            var types = new HashSet<int>();
            switch (verb)
            {
                case "createCC.":
                    control = new ControlObject { Name = name, State = readyStates.ContainsKey(name) ? readyStates[name] : ControlState.Created };
                    for (int i = 1; i <= request.Count; i++)
                        control.Areas.Add((int)request.GetProperty("areaID", i, typeof(int)));
                    controls[++handles] = control;
                    return Reply(factory, "return.CC", new KeyValuePair<string, object>("ccID", handles), new KeyValuePair<string, object>("ccState", (int)control.State));
                case "getStateCC.":
                    control = FindControl(request, name);
                    // A waiting object goes on once its list is empty; a test call has ended when it is asked again.
                    if (problemSteps.Contains(control.State))
                        Proceed(factory, control, false, after, types);
                    else if (control.State == ControlState.Created && control.Name == "TESTCALL")
                    {
                        control.State = ControlState.CTS_Finished;
                        control.TestState = (int)TestCallState.CallSuccess;
                    }
                    Changed(factory, types, after);
                    return Reply(factory, "return.CC", new KeyValuePair<string, object>("ccState", (int)control.State));
                case "destroyCC.":
                    FindControl(request, name);
                    controls.Remove((int)request.GetProperty("ccID", 0, typeof(int)));
                    return factory.CreateMessage("return.void");
            }
            // A function of the object: its name starts with the object's.
            if (!controls.TryGetValue((int?)request.GetProperty("ccID", 0, typeof(int)) ?? 0, out control) || !name.StartsWith(control.Name + "_", StringComparison.Ordinal))
                throw Fault(AtsFaultCode.NoObject);
            string function = name.Substring(control.Name.Length + 1);
            IMessage reply;
            // A list function gives its next entry, or none at its end.
            if (request.GetPropertyStatus("next", 0) == PropertyStatus.Enabled)
                reply = ListEntry(factory, control, function, (bool)request.GetProperty("next", 0, typeof(bool)));
            else
                reply = Function(factory, control, name, function, request, after, types);
            Changed(factory, types, after);
            reply.SetProperty("ccState", 0, (int)control.State);
            return reply;
        }

        private IMessage Function(IMessageFactory factory, ControlObject control, string name, string function, IMessage request, List<Action> after, HashSet<int> types)
        {
            IMessage reply = factory.CreateMessage("return.bool");
            bool result = true;
            int objectId = (int?)request.GetProperty("objectID", 0, typeof(int)) ?? 0;
            foreach (Effect effect in effects.Where(e => e.Function == name || e.Function == function))
            {
                result = Exists(effect.Type, objectId);
                if (result && SetFlag(factory, effect.Type, objectId, effect.Flag, effect.On, after))
                    types.Add(effect.Type);
            }
            Record user;
            int userId = (int?)request.GetProperty("userID", 0, typeof(int)) ?? 0;
            state.Records(16).TryGetValue(userId, out user);
            switch (name)
            {
                case "A_FULLSET_SET":
                case "A_PARTSET_SET":
                case "A_PARTSET2_SET":
                case "A_UNSET_UNSET":
                case "A_FULLSET_FORCEDSET":
                case "A_PARTSET_FORCEDSET":
                case "A_PARTSET2_FORCEDSET":
                case "A_UNSET_SKIP":
                    result = control.Areas.All(area => Exists(1, area));
                    Proceed(factory, control, function != "SET" && function != "UNSET", after, types);
                    break;
                case "A_CNFALARM_START":
                case "A_CNFALARM_CNFALARM":
                    control.State = Zones(factory, "GETALARM").Count > 0 ? ControlState.CC_CnfAlarms : ControlState.CC_Confirmed;
                    break;
                case "A_WALKTST_START":
                    control.State = ControlState.WC_Active;
                    break;
                case "ENGRESET_GETCODE":
                    byte[] code = new byte[4];
                    random.GetBytes(code);
                    reply.SetProperty("code", 0, 10000 + (int)(BitConverter.ToUInt32(code, 0) % 90000));
                    break;
                case "TESTCALL_START":
                    // The call of a central station path runs until the object is asked again.
                    result = Exists(10, objectId);
                    if (result)
                    {
                        control.State = ControlState.Created;
                        control.TestState = (int)TestCallState.Dialing;
                    }
                    break;
                case "TESTCALL_GETSTATE":
                    reply.SetProperty("state", 0, control.TestState);
                    break;
                case "TIMEDATE_SET":
                    var wallClock = new DateTime((int)request.GetProperty("year", 0, typeof(int)), (int)request.GetProperty("month", 0, typeof(int)),
                        (int)request.GetProperty("day", 0, typeof(int)), (int)request.GetProperty("hour", 0, typeof(int)),
                        (int)request.GetProperty("minute", 0, typeof(int)), (int)request.GetProperty("second", 0, typeof(int)), DateTimeKind.Utc);
                    state.ClockOffset = (long)(wallClock - DateTime.UtcNow).TotalSeconds;
                    state.Save();
                    // The system status tells of the new time.
                    SetFlag(factory, 17, 1, "SYSEV_TIMECHG", true, after);
                    types.Add(17);
                    break;
                case "USER_GETPHONE":
                    if (user == null)
                        throw Fault(AtsFaultCode.NoObject);
                    reply = FromTokens(factory, "return.bool", user.Tokens.Where(t => TokenName(t) == "userPhoneNum#0"));
                    break;
                case "USER_SETPHONE":
                case "USER_SETCONTROL":
                case "USER_SETREPORT":
                    result = user != null;
                    if (result)
                    {
                        Merge(user.Tokens, Tokens(request).Where(t => TokenName(t) != "ccID#0" && TokenName(t) != "userID#0"));
                        state.Save();
                    }
                    break;
            }
            reply.SetProperty("result", 0, result);
            return reply;
        }

        /// <summary>
        /// Sets (or unsets) the areas, unless the zones hold it up and it is not forced: then the
        /// object waits in the step whose list names them.
        /// </summary>
        private void Proceed(IMessageFactory factory, ControlObject control, bool forced, List<Action> after, HashSet<int> types)
        {
            bool unset = control.Name == "A_UNSET";
            if (!forced && unset && Zones(factory, "GETALARM").Count > 0)
                control.State = ControlState.UC_CnfAlarms;
            else if (!forced && !unset && Zones(factory, "GETFAULT").Count > 0)
                control.State = ControlState.Shunting;
            else if (!forced && !unset && Zones(factory, "GETACTIVE").Count > 0)
                control.State = ControlState.ShuntingActive;
            else
            {
                foreach (int area in control.Areas.Where(area => Exists(1, area)))
                {
                    foreach (string flag in unset ? new[] { "SET", "PARTSET" } : new[] { setModes[control.Name].Key })
                        if (SetFlag(factory, 1, area, flag, !unset, after))
                            types.Add(1);
                }
                control.State = unset ? ControlState.UC_Unset : setModes[control.Name].Value;
            }
        }

        /// <summary>
        /// The next entry of a list (the first one when next is false): a zone, by its index.
        /// </summary>
        private IMessage ListEntry(IMessageFactory factory, ControlObject control, string function, bool next)
        {
            IMessage reply = factory.CreateMessage("return.list");
            int position = next && control.Cursors.ContainsKey(function) ? control.Cursors[function] : 0;
            List<KeyValuePair<int, string>> zones = Zones(factory, function);
            control.Cursors[function] = position + 1;
            if (position < zones.Count)
            {
                reply.SetProperty("eventID", 0, zones[position].Key);
                reply.SetProperty("classID", 0, (int)ClassID.Zone);
                reply.SetProperty("objectID", 0, zones[position].Key);
                reply.SetProperty("text", 0, zones[position].Value);
            }
            return reply;
        }

        /// <summary>
        /// The zones a list names, with their names: the faults, the active zones (and the walk
        /// test's events and results), the inhibited zones, the alarms, or every zone (the walk list).
        /// </summary>
        private List<KeyValuePair<int, string>> Zones(IMessageFactory factory, string list)
        {
            Func<int, string, bool> has = (index, flag) => state.Status.ContainsKey("0:" + index) && state.Status["0:" + index].Contains(flag);
            Func<int, bool> named;
            switch (list)
            {
                case "GETFAULT":
                    named = index => has(index, "FAULT") && !has(index, "INHIBITED");
                    break;
                case "GETACTIVE":
                case "GETEV":
                case "GETRES":
                    named = index => has(index, "ACTIVE") && !has(index, "INHIBITED");
                    break;
                case "GETINHIBITED":
                    named = index => has(index, "INHIBITED");
                    break;
                case "GETALARM":
                    named = index => has(index, "ALARM");
                    break;
                default:
                    named = index => true;
                    break;
            }
            return state.Records(0).Where(zone => named(zone.Key)).Select(zone => new KeyValuePair<int, string>(zone.Key,
                (string)FromTokens(factory, "return.record", zone.Value.Tokens).GetProperty("ZNA_NAME", 0, typeof(string)))).ToList();
        }

        private ControlObject FindControl(IMessage request, string name)
        {
            ControlObject control;
            if (!controls.TryGetValue((int?)request.GetProperty("ccID", 0, typeof(int)) ?? 0, out control) || control.Name != name)
                throw Fault(AtsFaultCode.NoObject);
            return control;
        }

        /// <summary>
        /// Tells of the status types whose objects have changed (msgCOS.ALL).
        /// </summary>
        private void Changed(IMessageFactory factory, HashSet<int> types, List<Action> after)
        {
            if (types.Count > 0)
                after.Add(() => SendEvent(factory, "msgCOS.ALL", statusObjects.Select(s => new KeyValuePair<string, object>(s.CosFlag, types.Contains(s.Type)))));
        }

        private sealed class Effect
        {
            internal Effect(string function, int type, string flag, bool on)
            {
                Function = function;
                Type = type;
                Flag = flag;
                On = on;
            }

            internal string Function { get; private set; }

            internal int Type { get; private set; }

            internal string Flag { get; private set; }

            internal bool On { get; private set; }
        }

        private sealed class ControlObject
        {
            internal string Name;
            internal ControlState State;
            internal List<int> Areas = new List<int>();
            internal int TestState = (int)TestCallState.Ready;
            // List function → the position of its next entry.
            internal Dictionary<string, int> Cursors = new Dictionary<string, int>();
        }
    }
}
