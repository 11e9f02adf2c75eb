using System;
using System.Collections.Generic;
using System.Threading;
using DL500.Api;
using DL500.DB;
using DL500.DB.SqlServerCE;
using DL500.Tests.Database;
using DL500.Tests.StandIn;
using Xunit;

namespace DL500.Tests.Online
{
    /// <summary>
    /// A system in a database in the temp folder, opened and activated through the real DL500Api
    /// by a host that does what the host example does: its ConnectAcquire dials the panel
    /// stand-in and connects with the PIN; it logs the calls it gets.
    /// </summary>
    internal sealed class OnlineSystem : IApplicationControl, IEncryptionKeyChanged, IProgressIndicator, IDisposable
    {
        internal const int Timeout = 5000;
        internal readonly IDL500Api Api = new DL500GUI.Api.DL500Api();
        internal readonly TempDatabase Database = new TempDatabase();
        internal readonly List<string> Calls = new List<string>();
        internal StandInProcess Panel;
        internal IDBEditor Editor;
        internal IActiveSystemControl Control;
        internal string Pin = "1234";
        // As the host example's --key: handed to SetupEncryptionKey before each connection.
        internal string Key;
        private IDisposable channel;

        /// <summary>
        /// Runs a job on the test's thread, where the window tests make their windows too (mono
        /// hands a BackgroundWorker's completion to the first thread that made one); after two
        /// minutes it stops the stand-in, so that a job waiting on it fails.
        /// </summary>
        internal static void Run(string state, Action<OnlineSystem> job)
        {
            using (var system = new OnlineSystem(state))
            using (new Timer(_ => system.Panel.Dispose(), null, TimeSpan.FromMinutes(2), System.Threading.Timeout.InfiniteTimeSpan))
                job(system);
        }

        private OnlineSystem(string state)
        {
            Panel = new StandInProcess(state);
            Api.CreateSystem(Database.Path, null, 1, "online");
            Editor = Api.OpenSystem(Database.Path, null, 1);
            Control = Editor.ActivateSystem(this);
        }

        /// <summary>
        /// Discovers the panel and adds it online (synchronised from the template), as panel 1.
        /// </summary>
        internal IDeviceDiscoveryData AddOnline()
        {
            IDeviceDiscoveryData info = Api.Discover(Dial(), Timeout, 0);
            Assert.Equal(1, Editor.CreateOnlinePanel(info, Dial(), Pin, Timeout, 0, this, true));
            return info;
        }

        /// <summary>
        /// Stops the stand-in and starts it again from its state file changed by edit.
        /// </summary>
        internal void RestartPanel(Func<string, string> edit)
        {
            Close();
            string state = edit(Panel.State);
            Panel.Dispose();
            Panel = new StandInProcess(state);
        }

        internal object Sql(string sql)
        {
            DBProvider provider = Database.Open(DBCreationDisposition.OpenExisting);
            try
            {
                return TempDatabase.Scalar(provider, sql);
            }
            finally
            {
                provider.Close();
            }
        }

        internal object Dial()
        {
            Close();
            var dialled = Panel.Dial();
            channel = dialled;
            return dialled;
        }

        private void Close()
        {
            if (channel != null)
                channel.Dispose();
            channel = null;
        }

        string IApplicationControl.ConnectAcquire(IActiveSystemControl sender, int panel)
        {
            Calls.Add("acquire " + panel);
            if (Key != null)
                sender.SetupEncryptionKey(panel, Key);
            sender.Connect(panel, Dial(), Timeout, 0);
            sender.SetUser(panel, Pin);
            return null;
        }

        void IApplicationControl.ConnectRelease(IActiveSystemControl sender, int panel)
        {
        }

        void IApplicationControl.ConnectionState(IActiveSystemControl sender, int panel, bool online)
        {
            lock (Calls)
                Calls.Add((online ? "online " : "offline ") + panel);
        }

        void IEncryptionKeyChanged.EncryptionKeyChanged(int panel, int keyCounter, string key1, string key2, string key3, string key4)
        {
            Calls.Add("key changed " + panel);
            Control.ChangeEncryptionKey(panel, keyCounter, key1, key2, key3, key4);
        }

        void IProgressIndicator.Progress(int percent, string message)
        {
        }

        public void Dispose()
        {
            Editor.Close();
            Close();
            Panel.Dispose();
            Database.Dispose();
        }
    }
}
