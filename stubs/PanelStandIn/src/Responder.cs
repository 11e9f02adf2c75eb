// Stands in for the control panel (a device): answers the requests of one connection from the
// panel's state, stores what is written to it, and faults what it does not know.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ace;
using Ace.Ats;
using Ace.Utilities;
using DL500.Utilities;

namespace PanelStandIn
{
    internal sealed partial class Responder
    {
        // The properties of the global stamp reply and the record kinds they stand for.
        private static readonly Dictionary<string, int> globalKinds = new Dictionary<string, int>
        {
            { "system", 8 }, { "area", 1 }, { "user-group", 2 }, { "dgp", 3 }, { "ras", 9 }, { "zone", 0 }, { "cev-filter", 15 },
            { "user", 16 }, { "output", 14 }, { "cs", 10 }, { "pcc", 11 }, { "dl", 5 }, { "sia-event", 13 }, { "trigger", 19 },
            { "schedule-action", 21 }, { "schedule-action-list", 22 }, { "schedule-exception", 23 }, { "schedule", 20 }, { "fob", 25 }
        };

        // getSTAT.X / getCOS.X: the object X, its status type, its flag in msgCOS.ALL and its event source.
        private static readonly StatusObject[] statusObjects =
        {
            new StatusObject("SYS", 17, "APPOBJ_SYS", EventSourceType.SystemEventType),
            new StatusObject("DGP0", 8, "APPOBJ_DGP0", EventSourceType.PanelEventType),
            new StatusObject("SCAL", 20, "APPOBJ_SCHDL_CAL", EventSourceType.CalendarEventType),
            new StatusObject("ZONE", 0, "APPOBJ_ZN", EventSourceType.ZoneEventType),
            new StatusObject("AREA", 1, "APPOBJ_AREA", EventSourceType.AreaEventType),
            new StatusObject("RAS", 9, "APPOBJ_RAS", EventSourceType.RASEventType),
            new StatusObject("DGP", 3, "APPOBJ_DGP", EventSourceType.DGPEventType),
            new StatusObject("USER", 16, "APPOBJ_USER", EventSourceType.UserEventType),
            new StatusObject("OUT", 14, "APPOBJ_OUT", EventSourceType.OutputEventType),
            new StatusObject("FILTER", 15, "APPOBJ_CEVFLT", EventSourceType.FilterEventType),
            new StatusObject("UG", 2, "APPOBJ_UG", EventSourceType.UGEventType),
            new StatusObject("CS", 10, "APPOBJ_CS", EventSourceType.CSEventType),
            new StatusObject("PCC", 11, "APPOBJ_PCC", EventSourceType.None),
            new StatusObject("TRIGG", 19, "APPOBJ_TRIGG", EventSourceType.ExternalTriggerType),
            new StatusObject("EXCP", 23, "APPOBJ_SCHDL_EXC", EventSourceType.ExceptionEventType),
            new StatusObject("FOB", 25, "APPOBJ_FOB", EventSourceType.FobEventType)
        };

        // The event type (the definitions' EventType) logged for a zone flag change; any other change
        // logs as Generic fault, as the definitions name none for a set, an output or the clock.
        private static readonly Dictionary<string, int> flagEvents = new Dictionary<string, int>
        {
            { "ALARM", 1 }, { "ACTIVE", 31 }, { "INHIBITED", 35 }, { "ISOLATED", 40 }
        };

        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        private readonly PanelState state;
        private readonly Definitions definitions;
        private readonly FrameLink link;
        private readonly Dictionary<string, Route> routes = new Dictionary<string, Route>();
        // Status type → the objects changed since its getCOS was last read.
        private readonly Dictionary<int, HashSet<int>> changed = new Dictionary<int, HashSet<int>>();
        private Dictionary<int, SortedDictionary<int, Record>> pendingUsers;
        private byte[] sessionKey;
        private bool monitor;
        private bool encrypted;
        // Opened while the encryption was on: only the discovery request may come in clear.
        private readonly bool keyed;

        internal Responder(PanelState state, Definitions definitions, ICommunicationChannel channel, Action<Exception> closed)
        {
            this.state = state;
            this.definitions = definitions;
            link = new FrameLink(channel, Received, closed);
            if (state.EncryptionMode != 0)
                link.Key = state.MasterKey;
            keyed = state.EncryptionMode != 0;
            // Users and user groups are records too; a missing one is invalid data to the reader.
            var blocks = new List<SyncBlock>(definitions.Blocks)
            {
                new SyncBlock { Kind = 2, Minimum = 1, Maximum = 16, Test = "blockID.UserGroup", Reads = { "select.UserGroup" }, Missing = AtsFaultCode.InvalidData },
                new SyncBlock { Kind = 16, Minimum = 1, Maximum = 50, Test = "blockID.User", Reads = { "select.User" }, Missing = AtsFaultCode.InvalidData }
            };
            foreach (SyncBlock block in blocks)
            {
                AddRoute(block.Test, block, 'T');
                AddRoute(block.Available, block, 'A');
                AddRoute(block.MultiDelete, block, 'M');
                block.Reads.ForEach(name => AddRoute(name, block, 'R'));
                block.Updates.ForEach(name => AddRoute(name, block, 'U'));
                block.Deletes.ForEach(name => AddRoute(name, block, 'D'));
            }
        }

        internal void Start()
        {
            link.Attach();
        }

        private void AddRoute(string name, SyncBlock block, char role)
        {
            if (!string.IsNullOrEmpty(name))
                routes[name] = new Route { Block = block, Role = role };
        }

        private void Received(Frame frame)
        {
            if (frame.Kind != 'Q')
                return;
            var after = new List<Action>();
            lock (state)
            {
                bool device = frame.Target != "0";
                IMessageFactory factory = device ? Protocols.GetAts4000Factory() : Protocols.GetAts5MessageFactory();
                factory.Encoding = TextEncoding(state.Language);
                encrypted = frame.Encrypted;
                Frame reply;
                try
                {
                    IMessage request = WireCodec.DecodeMessage(factory, frame.Body);
                    if (keyed && !frame.Encrypted && request.Info.Id != "device.getDescription")
                        throw Fault(AtsFaultCode.NoAccess);
                    IMessage answer = device ? AnswerDevice(factory, frame.Target, request) : AnswerPanel(factory, request, after);
                    reply = new Frame('R', frame.Sequence, frame.Target, WireCodec.EncodeMessage(answer));
                }
                catch (AtsFaultException fault)
                {
                    after.Clear();
                    reply = new Frame('F', frame.Sequence, frame.Target, WireCodec.EncodeFault(fault.Code, fault.Message));
                }
                catch (Exception exception)
                {
                    // A request that does not hold what it must.
                    Console.Error.WriteLine(frame + ": " + exception.Message);
                    after.Clear();
                    reply = new Frame('F', frame.Sequence, frame.Target, WireCodec.EncodeFault((int)AtsFaultCode.InvalidData, "FAULT_INVALID_DATA"));
                }
                reply.Encrypted = frame.Encrypted;
                try
                {
                    link.Write(reply);
                    after.ForEach(action => action());
                }
                catch (Exception exception)
                {
                    // The link is gone; the channel reports it.
                    Console.Error.WriteLine(exception.Message);
                }
            }
        }

        private IMessage AnswerPanel(IMessageFactory factory, IMessage request, List<Action> after)
        {
            string id = request.Info.Id;
            Route route;
            if (routes.TryGetValue(id, out route))
                return AnswerRecord(factory, route, request);
            if (id == definitions.Global)
                return GlobalStamps(factory);
            switch (id)
            {
                case "device.getDescription":
                    return Description(factory);
                case "is.Alive":
                case "begin.InitKey":
                    return factory.CreateMessage("return.void");
                case "device.getConnect":
                    if ((string)request.GetProperty("userPIN", 0, typeof(string)) != state.Pin)
                        throw Fault(AtsFaultCode.NoAccess);
                    return factory.CreateMessage("return.void");
                case "get.UserInfo":
                    return UserInfo(factory);
                case "device.disconnect":
                    // The session ends: back to the master key.
                    monitor = false;
                    after.Add(() => link.Key = state.EncryptionMode != 0 ? state.MasterKey : null);
                    return factory.CreateMessage("return.void");
                case "begin.changeSessionKey":
                    return BeginSessionKey(factory, request);
                case "end.changeSessionKey":
                    if (sessionKey == null)
                        throw Fault(AtsFaultCode.InvalidData);
                    byte[] next = sessionKey;
                    sessionKey = null;
                    after.Add(() => link.Key = next);
                    return factory.CreateMessage("return.void");
                case "insert.InitKey":
                    state.MasterKey = AtsAdvancedPanel.MakeEncryptionKey(Password(request, "key1"), Password(request, "key2"));
                    state.EncryptionMode = 1;
                    state.Save();
                    return factory.CreateMessage("return.void");
                case "select.SYS0":
                    return Reply(factory, "return.SYS0", state.Sys0.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)));
                case "start.Users":
                    pendingUsers = new Dictionary<int, SortedDictionary<int, Record>> { { 2, new SortedDictionary<int, Record>() }, { 16, new SortedDictionary<int, Record>() } };
                    return factory.CreateMessage("return.void");
                case "stop.Users":
                    pendingUsers = null;
                    return factory.CreateMessage("return.void");
                case "commit.Users":
                    if (pendingUsers == null)
                        throw Fault(AtsFaultCode.InvalidData);
                    foreach (var users in pendingUsers)
                        state.Blocks[users.Key] = users.Value;
                    pendingUsers = null;
                    state.Save();
                    return factory.CreateMessage("return.void");
                case "add.UserGroups":
                    return AddUser(factory, 2, request);
                case "add.Users":
                    return AddUser(factory, 16, request);
                case "get.privileges":
                    // Every privilege the program asks for, held or not.
                    return Reply(factory, "return.privileges", new[] { "UGP_ISOLATE", "UGP_INHIBIT", "UGP_LOGSACC" }.Union(state.Privileges)
                        .Select(privilege => new KeyValuePair<string, object>(privilege, state.Privileges.Contains(privilege))));
                case "get.timedate":
                    return Reply(factory, "return.timedate", new KeyValuePair<string, object>("timeStamp", Now()));
                case "start.MONITOR":
                case "stop.MONITOR":
                case "pause.MONITOR":
                    monitor = id == "start.MONITOR";
                    return Reply(factory, "return.bool", new KeyValuePair<string, object>("result", true));
                case "open.LOG":
                    return Reply(factory, "return.LOG", new KeyValuePair<string, object>("count", state.Events.Count));
                case "select.LOG":
                    int entry = (int)request.GetProperty("index", 0, typeof(int));
                    if (entry < 1 || entry > state.Events.Count)
                        throw Fault(AtsFaultCode.NoObject);
                    return FromTokens(factory, "return.LOG", state.Events[entry - 1]);
                case "select.DL_INFO":
                    Dialer dialer;
                    if (!state.Dialers.TryGetValue((int)request.GetProperty("index", 0, typeof(int)), out dialer))
                        throw Fault(AtsFaultCode.NoObject);
                    return Reply(factory, "return.DL_INFO", new KeyValuePair<string, object>("type", dialer.Type),
                        new KeyValuePair<string, object>("address", dialer.Address), new KeyValuePair<string, object>("version", dialer.Version));
            }
            int dot = id.IndexOf('.');
            string verb = id.Substring(0, dot + 1);
            string name = id.Substring(dot + 1);
            switch (verb)
            {
                case "getSTAT.":
                    return Status(factory, name, (int)request.GetProperty("objectID", 0, typeof(int)));
                case "getCOS.":
                    return ChangedObjects(factory, name);
                case "createCC.":
                case "getStateCC.":
                case "destroyCC.":
                case "fnCC.":
                    return Control(factory, verb, name, request, after);
            }
            throw Fault(AtsFaultCode.NoObject);
        }

        private IMessage Description(IMessageFactory factory)
        {
            IMessage reply = factory.CreateMessage("device.Description");
            reply.SetProperty("sysPanelLang", 0, state.Language);
            reply.SetProperty("device.FWID_ProductName", 0, state.Model);
            reply.SetProperty("device.FWID_FirmwareVersion", 0, state.Firmware);
            reply.SetProperty("device.FWID_SerialNumber", 0, state.Serial);
            reply.SetProperty("device.name", 0, state.Name);
            reply.SetProperty("panelNorm", 0, state.Norm);
            reply.SetProperty("device.FWID_EncMode", 0, state.EncryptionMode);
            reply.SetProperty("device.FWID_MAC", 0, PanelState.FromHex(state.Mac));
            reply.SetProperty("SYSM_UTC_OFFSET", 0, state.UtcOffset);
            reply.SetProperty("SYSM_DST1_MTH", 0, state.Dst1Month);
            reply.SetProperty("SYSM_DST1_MODE", 0, state.Dst1Mode);
            reply.SetProperty("SYSM_DST2_MTH", 0, state.Dst2Month);
            reply.SetProperty("SYSM_DST2_MODE", 0, state.Dst2Mode);
            return reply;
        }

        private IMessage UserInfo(IMessageFactory factory)
        {
            IMessage reply = factory.CreateMessage("return.UserInfo");
            reply.SetProperty("userID", 0, state.UserId);
            reply.SetProperty("userName", 0, state.UserName);
            reply.SetProperty("userLang", 0, state.UserLanguage);
            foreach (string right in new[] { "UPLOAD", "DOWNLOAD", "LOGREAD", "CTRL", "DIAG", "MONITOR" })
                reply.SetProperty("SESSM_" + right, 0, state.Rights.Contains(right));
            return reply;
        }

        /// <summary>
        /// The session key is the first half (of the master key's length) of the PC's random
        /// bytes followed by as many of the panel's; it is used once end.changeSessionKey is answered.
        /// </summary>
        private IMessage BeginSessionKey(IMessageFactory factory, IMessage request)
        {
            byte[] master = state.MasterKey;
            byte[] theirs = (byte[])request.GetProperty("data", 0, typeof(byte[]));
            if (state.EncryptionMode == 0 || master == null)
                throw Fault(AtsFaultCode.NoAccess);
            if (theirs == null || theirs.Length < master.Length / 2)
                throw Fault(AtsFaultCode.InvalidData);
            byte[] ours = new byte[16];
            random.GetBytes(ours);
            sessionKey = new byte[master.Length];
            Buffer.BlockCopy(theirs, 0, sessionKey, 0, master.Length / 2);
            Buffer.BlockCopy(ours, 0, sessionKey, master.Length / 2, master.Length / 2);
            return Reply(factory, "return.changeSessionKey", new KeyValuePair<string, object>("data", ours));
        }

        private IMessage GlobalStamps(IMessageFactory factory)
        {
            IMessage reply = factory.CreateMessage("return.GLOBAL");
            foreach (var kind in globalKinds)
            {
                SyncBlock block = routes.Values.Select(r => r.Block).FirstOrDefault(b => b.Kind == kind.Value);
                int[] stamps = block == null ? null : Stamps(block);
                reply.SetProperty(kind.Key, 0, stamps == null ? 0 : Stamp(TopLevel(stamps.Length), 1, stamps));
            }
            return reply;
        }

        private IMessage AnswerRecord(IMessageFactory factory, Route route, IMessage request)
        {
            SyncBlock block = route.Block;
            SortedDictionary<int, Record> records = state.Records(block.Kind);
            Record record;
            IMessage reply = factory.CreateMessage("return.BlockId");
            switch (route.Role)
            {
                case 'T':
                    // The stamp of the node asked for, and of the nodes that follow it on its level (16 at most).
                    int level = (int)request.GetProperty("level", 0, typeof(int));
                    int first = (int)request.GetProperty("block", 0, typeof(int));
                    int[] stamps = Stamps(block);
                    reply.SetProperty("blockID", 0, Stamp(level, first, stamps));
                    int last = Math.Min(first + 15, MaxBlock(stamps.Length, level));
                    for (int i = first; i <= last; i++)
                        reply.SetProperty("blockIDM", i - first + 1, Stamp(level, i, stamps));
                    reply.Count = Math.Max(0, last - first + 1);
                    return reply;
                case 'A':
                    // Bit i-1 (the lowest bit of byte 0 first) is set for a record at index i.
                    byte[] bitset = new byte[(block.Maximum + 7) / 8];
                    foreach (int index in records.Keys.Where(i => i >= 1 && i <= block.Maximum))
                        bitset[(index - 1) / 8] |= (byte)(1 << ((index - 1) % 8));
                    return Reply(factory, "return.bitset", new KeyValuePair<string, object>("bitset", bitset));
                case 'M':
                    int start = (int)request.GetProperty("block", 0, typeof(int));
                    int mask = (int)request.GetProperty("objectBitmask", 0, typeof(int));
                    for (int i = 0; i < 16; i++)
                    {
                        if ((mask & (1 << i)) != 0)
                            records.Remove(start + i);
                        reply.SetProperty("blockIDM", i + 1, 0);
                    }
                    state.Save();
                    return reply;
                case 'R':
                    if (!records.TryGetValue(RecordIndex(block, request), out record))
                        throw Fault(block.Missing);
                    return FromTokens(factory, "return.record", record.Tokens);
                case 'U':
                    int updated = RecordIndex(block, request);
                    if (updated < block.Minimum || updated > block.Maximum)
                        throw Fault(AtsFaultCode.InvalidData);
                    if (!records.TryGetValue(updated, out record))
                        records[updated] = record = new Record();
                    Merge(record.Tokens, Tokens(request).Where(t => TokenName(t) != block.Key + "#0"));
                    record.Stamp = state.NewStamp();
                    state.Save();
                    reply.SetProperty("blockID", 0, record.Stamp);
                    return reply;
                default:
                    records.Remove(RecordIndex(block, request));
                    state.Save();
                    reply.SetProperty("blockID", 0, 0);
                    return reply;
            }
        }

        private IMessage AddUser(IMessageFactory factory, int kind, IMessage request)
        {
            if (pendingUsers == null)
                throw Fault(AtsFaultCode.InvalidData);
            var record = new Record { Stamp = state.NewStamp(), Tokens = Tokens(request).Where(t => TokenName(t) != "index#0").ToList() };
            pendingUsers[kind][(int)request.GetProperty("index", 0, typeof(int))] = record;
            return Reply(factory, "return.BlockId", new KeyValuePair<string, object>("blockID", record.Stamp));
        }

        private IMessage Status(IMessageFactory factory, string name, int index)
        {
            StatusObject status = statusObjects.FirstOrDefault(s => s.Name == name);
            // The system objects always exist; a device when its record does.
            if (status == null || (status.Type != (int)ATSDevices.SystemDev && status.Type != (int)ATSDevices.PanelDev && status.Type != (int)ATSDevices.CalendarDev && !Exists(status.Type, index)))
                throw Fault(AtsFaultCode.NoObject);
            List<string> flags;
            HashSet<string> on;
            definitions.Flags.TryGetValue(status.Type, out flags);
            state.Status.TryGetValue(status.Type + ":" + index, out on);
            on = on ?? new HashSet<string>();
            IEnumerable<string> names = (flags ?? new List<string>()).Union(on);
            return Reply(factory, "return.STAT", names.Select(flag => new KeyValuePair<string, object>(flag, on.Contains(flag))));
        }

        private IMessage ChangedObjects(IMessageFactory factory, string name)
        {
            StatusObject status = statusObjects.FirstOrDefault(s => s.Name == name);
            if (status == null)
                throw Fault(AtsFaultCode.NoObject);
            HashSet<int> indexes;
            changed.TryGetValue(status.Type, out indexes);
            changed.Remove(status.Type);
            // Bit i-1 is set for a changed object i; 368 objects at least (zones 257 to 368 from database version 19).
            int size = Math.Max(368, routes.Values.Where(r => r.Block.Kind == status.Type).Select(r => r.Block.Maximum).DefaultIfEmpty(0).Max());
            byte[] bitSet = new byte[(size + 7) / 8];
            foreach (int index in (IEnumerable<int>)indexes ?? new int[0])
                if (index >= 1 && index <= size)
                    bitSet[(index - 1) / 8] |= (byte)(1 << ((index - 1) % 8));
            return Reply(factory, "return.COS", new KeyValuePair<string, object>("bitSet", bitSet));
        }

        /// <summary>
        /// Sets or clears a status flag; a change is stored, marked for getCOS and logged.
        /// </summary>
        private bool SetFlag(IMessageFactory factory, int type, int index, string flag, bool on, List<Action> after)
        {
            HashSet<string> flags;
            string key = type + ":" + index;
            if (!state.Status.TryGetValue(key, out flags))
                state.Status[key] = flags = new HashSet<string>();
            if (!(on ? flags.Add(flag) : flags.Remove(flag)))
                return false;
            HashSet<int> indexes;
            if (!changed.TryGetValue(type, out indexes))
                changed[type] = indexes = new HashSet<int>();
            indexes.Add(index);
            IMessage logEvent = factory.CreateMessage("msg.MONITOR");
            logEvent.SetProperty("timeStamp", 0, Now());
            logEvent.SetProperty("unique_id", 0, ++state.EventCounter);
            // Category 4 is Information in the definitions' PanelEventCategory.
            logEvent.SetProperty("logType", 0, 4);
            logEvent.SetProperty("event_ID", 0, type == 0 && flagEvents.ContainsKey(flag) ? flagEvents[flag] : 16);
            logEvent.SetProperty("event_source", 0, (int)statusObjects.First(s => s.Type == type).Source);
            logEvent.SetProperty("source_ID", 0, index);
            logEvent.SetProperty("event_text", 0, flag + (on ? " on" : " off"));
            logEvent.SetProperty("Area", 0, type == 1 ? (object)index : null);
            List<string> tokens = Tokens(logEvent);
            state.Events.Add(tokens);
            state.Save();
            if (monitor)
                after.Add(() => link.Write(new Frame('E', 0, "0", WireCodec.EncodeMessage(FromTokens(factory, "msg.MONITOR", tokens))) { Encrypted = encrypted && link.Key != null }));
            return true;
        }

        private void SendEvent(IMessageFactory factory, string id, IEnumerable<KeyValuePair<string, object>> properties)
        {
            link.Write(new Frame('E', 0, "0", WireCodec.EncodeMessage(Reply(factory, id, properties))) { Encrypted = encrypted && link.Key != null });
        }

        private IMessage AnswerDevice(IMessageFactory factory, string target, IMessage request)
        {
            SubDevice device;
            string id = request.Info.Id;
            int colon = id.LastIndexOf(':');
            if (!state.Devices.TryGetValue(target, out device) || colon < 0)
                throw Fault(AtsFaultCode.NoObject);
            if (id == "version:request-unit")
                return Reply(factory, "version:response", new KeyValuePair<string, object>("char", device.Version), new KeyValuePair<string, object>("unit", device.Unit));
            string name = id.Substring(0, colon);
            List<string> tokens;
            switch (id.Substring(colon + 1))
            {
                case "request":
                    if (!device.Records.TryGetValue(name, out tokens))
                        throw Fault(AtsFaultCode.NoObject);
                    return FromTokens(factory, name + (name.EndsWith("-status", StringComparison.Ordinal) ? ":response" : ":record"), tokens);
                case "record":
                    device.Records[name] = Tokens(request);
                    state.Save();
                    if (name.StartsWith("chiron", StringComparison.Ordinal))
                        return Reply(factory, "chiron:record-ack", new KeyValuePair<string, object>("response", 1));
                    return factory.CreateMessage("wireless-dgp:record-ack");
            }
            throw Fault(AtsFaultCode.NoObject);
        }

        private bool Exists(int type, int index)
        {
            SortedDictionary<int, Record> records;
            return state.Blocks.TryGetValue(type, out records) && records.ContainsKey(index);
        }

        private int RecordIndex(SyncBlock block, IMessage request)
        {
            return (int)request.GetProperty(block.Key, 0, typeof(int));
        }

        /// <summary>
        /// The record stamps of a block as the program keeps them: index i in slot i-1, 0 for none.
        /// </summary>
        private int[] Stamps(SyncBlock block)
        {
            int[] stamps = new int[block.Maximum - block.Minimum + 1];
            foreach (var record in state.Records(block.Kind))
                if (record.Key >= 1 && record.Key <= stamps.Length)
                    stamps[record.Key - 1] = record.Value.Stamp;
            return stamps;
        }

        /// <summary>
        /// The stamp of a node of the stamp tree: on level 0 the record's own stamp (which the
        /// program stores as it comes, as it stores the stamp an update gives), above it the
        /// stamp calculated over the records.
        /// </summary>
        private static int Stamp(int level, int block, int[] stamps)
        {
            int stamp = AtsAdvancedPanel.CalculateSynchronizationStamp(level, block, stamps);
            return level == 0 ? stamps[block - 1] : stamp;
        }

        // The levels above the records: the base-16 digits of the count less one.
        private static int TopLevel(int count)
        {
            int level = 0;
            for (int rest = count - 1; rest > 0; rest /= 16)
                level++;
            return level;
        }

        private static int MaxBlock(int count, int level)
        {
            while (level-- > 0)
                count = (count + 15) / 16;
            return count;
        }

        private long Now()
        {
            return (long)(DateTime.UtcNow - EventLogUtils.DecodeDateTime(0)).TotalSeconds + state.ClockOffset;
        }

        private static string Password(IMessage request, string name)
        {
            return Encoding.ASCII.GetString((byte[])request.GetProperty(name, 0, typeof(byte[]))).TrimEnd('\0');
        }

        private static IMessage Reply(IMessageFactory factory, string id, params KeyValuePair<string, object>[] properties)
        {
            return Reply(factory, id, (IEnumerable<KeyValuePair<string, object>>)properties);
        }

        private static IMessage Reply(IMessageFactory factory, string id, IEnumerable<KeyValuePair<string, object>> properties)
        {
            IMessage reply = factory.CreateMessage(id);
            foreach (var property in properties)
                reply.SetProperty(property.Key, 0, property.Value);
            return reply;
        }

        /// <summary>
        /// The properties of a message as wire tokens, <c>name#index=t:value</c>.
        /// </summary>
        private static List<string> Tokens(IMessage message)
        {
            return WireCodec.EncodeMessage(message).Split('\t').Skip(1).Where(t => !t.StartsWith("@", StringComparison.Ordinal)).ToList();
        }

        private static IMessage FromTokens(IMessageFactory factory, string id, IEnumerable<string> tokens)
        {
            return WireCodec.DecodeMessage(factory, id + string.Concat(tokens.Select(t => "\t" + t)));
        }

        private static string TokenName(string token)
        {
            int equals = token.IndexOf('=');
            return equals < 0 ? token : token.Substring(0, equals);
        }

        private static void Merge(List<string> tokens, IEnumerable<string> updates)
        {
            foreach (string update in updates.ToList())
            {
                tokens.RemoveAll(t => TokenName(t) == TokenName(update));
                tokens.Add(update);
            }
        }

        private static AtsFaultException Fault(AtsFaultCode code)
        {
            // e.g. NoObject gives "FAULT_NO_OBJECT".
            return new AtsFaultException("FAULT" + Regex.Replace(code.ToString(), "([A-Z])", "_$1").ToUpperInvariant(), (int)code);
        }

        /// <summary>
        /// The text encoding of the panel's language (ASCII for a language without one).
        /// </summary>
        private static Encoding TextEncoding(int language)
        {
            string name;
            if (new[] { 4, 5, 24, 29, 85, 87 }.Contains(language))
                name = "iso-8859-5";
            else if (new[] { 7, 8, 16, 22, 23, 25, 26, 84, 86 }.Contains(language))
                name = "iso-8859-2";
            else if (new[] { 10, 20, 21 }.Contains(language))
                name = "iso-8859-4";
            else if (language == 12 || (language >= 192 && language <= 207))
                name = "iso-8859-6";
            else if (language == 14)
                name = "iso-8859-7";
            else if (language == 15)
                name = "iso-8859-8";
            else if (language == 27)
                name = "iso-8859-11";
            else if (language == 28)
                name = "iso-8859-9";
            else if ((language >= 1 && language <= 18) || (language >= 64 && language <= 71) || (language >= 76 && language <= 91)
                || (language >= 136 && language <= 151) || (language >= 208 && language <= 239))
                name = "iso-8859-1";
            else
                return Encoding.ASCII;
            return Encoding.GetEncoding(name);
        }

        private sealed class Route
        {
            internal SyncBlock Block;
            internal char Role;
        }

        private sealed class StatusObject
        {
            internal StatusObject(string name, int type, string cosFlag, EventSourceType source)
            {
                Name = name;
                Type = type;
                CosFlag = cosFlag;
                Source = source;
            }

            internal string Name { get; private set; }

            internal int Type { get; private set; }

            internal string CosFlag { get; private set; }

            internal EventSourceType Source { get; private set; }
        }
    }
}
