using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ace.Communication;
using DL500.Api;
using DL500.Tests.Database;
using DL500.Tests.StandIn;

namespace DL500.Tests.Online
{
    /// <summary>
    /// Command and control as a host runs it: the real DL500Api on a new database with one panel
    /// (an ATS1000A, as CreatePanel makes it), the system activated with this host's
    /// IApplicationControl, which connects the panel stand-in when asked, and the session started
    /// with a recording observer.
    /// </summary>
    internal sealed class ControlFixture : IApplicationControl, IDisposable
    {
        internal const int Panel = 1;
        internal const string Pin = "1234";
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(20);

        internal readonly StandInProcess StandIn;
        internal readonly RecordingObserver Observer = new RecordingObserver();
        internal IActiveSystemControl Control;
        private readonly TempDatabase database = new TempDatabase();
        private readonly List<TcpCommunicationChannel> channels = new List<TcpCommunicationChannel>();
        private IDBEditor editor;

        /// <param name="records">The stand-in's records, status and devices (state file elements).</param>
        /// <param name="privileges">The installer's privileges in every area (null: the stand-in's own).</param>
        internal ControlFixture(string records, string privileges = null)
        {
            StandIn = new StandInProcess("<panel model='ATS1000A'><installer pin='" + Pin + "'"
                + (privileges == null ? "" : " privileges='" + privileges + "'") + "/>" + records + "</panel>");
            IDL500Api api = new DL500GUI.Api.DL500Api();
            api.CreateSystem(database.Path, null, 1, "control");
            editor = api.OpenSystem(database.Path, null, 1);
            editor.CreatePanel();
            Control = editor.ActivateSystem(this);
            Control.StartCommandAndControl(Panel, Observer);
        }

        string IApplicationControl.ConnectAcquire(IActiveSystemControl sender, int panel)
        {
            TcpCommunicationChannel channel = StandIn.Dial();
            channels.Add(channel);
            sender.Connect(panel, channel, 5000, 0);
            sender.SetUser(panel, Pin);
            return null;
        }

        void IApplicationControl.ConnectRelease(IActiveSystemControl sender, int panel)
        {
        }

        void IApplicationControl.ConnectionState(IActiveSystemControl sender, int panel, bool online)
        {
        }

        /// <summary>
        /// The stand-in's stored status flags of an object ("type:index"), or "" for none.
        /// </summary>
        internal string StoredFlags(int type, int index)
        {
            var status = System.Xml.Linq.XDocument.Parse(StandIn.State).Root.Elements("status")
                .FirstOrDefault(s => (string)s.Attribute("type") == type.ToString() && (string)s.Attribute("index") == index.ToString());
            return status == null ? "" : (string)status.Attribute("flags");
        }

        /// <summary>
        /// Runs the window's message loop (and with it the controllers' state timers) until the
        /// condition holds, for 20 seconds at most.
        /// </summary>
        internal static bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > Limit)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                Control.StopCommandAndControl(Panel);
                editor.Close();
            }
            finally
            {
                channels.ForEach(channel => channel.Dispose());
                StandIn.Dispose();
                database.Dispose();
            }
        }
    }

    /// <summary>
    /// An observer of the panel status that keeps what it is told.
    /// </summary>
    internal sealed class RecordingObserver : IPanelStatusObserver
    {
        private readonly Dictionary<string, string> flags = new Dictionary<string, string>();
        private readonly List<string> events = new List<string>();
        private readonly List<TimeSpan> times = new List<TimeSpan>();

        /// <summary>
        /// The flags that are on in the last update of an object, in order ("" for none; null: no update).
        /// </summary>
        internal string Flags(int type, int index)
        {
            string on;
            lock (flags)
                return flags.TryGetValue(type + ":" + index, out on) ? on : null;
        }

        /// <summary>
        /// "source:index text" for each live event.
        /// </summary>
        internal List<string> Events
        {
            get { lock (events) return new List<string>(events); }
        }

        internal List<TimeSpan> Times
        {
            get { lock (times) return new List<TimeSpan>(times); }
        }

        public void UpdateDeviceFlags(int deviceType, int deviceIndex, IDictionary<string, bool> deviceFlags)
        {
            string on = string.Join(" ", deviceFlags.Where(flag => flag.Value).Select(flag => flag.Key).OrderBy(flag => flag));
            lock (flags)
                flags[deviceType + ":" + deviceIndex] = on;
        }

        public void UpdateAlarms(PanelStatusEvent[] alarms)
        {
        }

        public void UpdateLiveEvents(PanelStatusEvent[] events)
        {
        }

        public void UpdateTime(TimeSpan timeSpan, int startMonth, int startWeek, int endMonth, int endWeek, int utc)
        {
            lock (times)
                times.Add(timeSpan);
        }

        public bool LogEvent(DateTime timeStamp, int uniqueId, int type, int eventId, int eventSource, int sourceId, string eventText, int? area, long? details)
        {
            lock (events)
                events.Add(eventSource + ":" + sourceId + " " + eventText);
            return true;
        }

        public void Cancelled(Exception reason)
        {
        }
    }
}
