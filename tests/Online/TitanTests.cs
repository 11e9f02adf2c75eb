/*
 * Checks that a panel dialling in over TCP can be kept alive and controlled with a key made from 2
 * or 4 passwords. The test class is itself the host. Accept stores the socket the panel dialled in
 * on; the test then opens a channel on it and starts the keep-alive. ConnectAcquire connects each
 * command-and-control session over that same channel. KeptAliveApi counts the keep-alive's
 * answered discoveries, and it and OnError collect failures into errors, which must stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ace.Ats;
using DL500.Api;
using DL500.Tests.Database;
using DL500.Tests.StandIn;
using DL500.Titan;
using Xunit;

namespace DL500.Tests.Online
{
    /// <summary>
    /// A Titan panel calls in: the host listens through TitanUtilities on a loopback port, the
    /// panel stand-in dials it, and the called-in channel is kept alive and connected with the
    /// key made from the passwords, as a host does it.
    /// </summary>
    public class TitanTests : IApplicationControl, ITitanServerSocketEvents, ITitanErrorHandler
    {
        private readonly ITitanUtilities titan = new TitanUtilities();
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Set by Accept when the panel dials in; the test waits for it before opening the channel.
        /// </summary>
        private object socket;
        /// <summary>
        /// The called-in channel, shared by the keep-alive and by every connection ConnectAcquire
        /// makes.
        /// </summary>
        private object channel;

        [Theory]
        [InlineData(2)]
        [InlineData(4)]
        public void PanelCallsInIsKeptAliveAndConnectsWithTheKeyFromThePasswords(int passwords)
        {
            // The panel starts with the key from the first passwords words.
            // ConvertPasswordToEncryptionKey gets the count and all four words, so with a count of
            // 2 the connection works only if the last two are ignored.
            string[] words = { "north", "gate", "7734", "x" };
            byte[] key = AtsAdvancedPanel.MakeEncryptionKey(words.Take(passwords).ToArray());
            var api = new KeptAliveApi(errors);
            ITitanServerSocket listener = titan.CreateServerSocket(this, this);
            // Listens on a free loopback port, which the panel process is then told to dial.
            int port = FreePort();
            listener.Listen(port, 1);
            using (var database = new TempDatabase())
            using (new StandInProcess("<panel model='ATS1000A' encryption='1' masterKey='" + BitConverter.ToString(key).Replace("-", "")
                + "'><installer pin='" + ControlFixture.Pin + "'/></panel>", port))
            {
                // Waits for the panel's dial to be accepted.
                Assert.True(ControlFixture.Until(() => socket != null));
                channel = titan.OpenChannel(socket, this);
                // The keep-alive discovers through api over the channel at the interval 1000 given
                // here; its answers are counted in api.Answered.
                object keepAlive = titan.KeepPanelAlive(api, channel, 1000);
                api.CreateSystem(database.Path, null, 1, "titan");
                IDBEditor editor = api.OpenSystem(database.Path, null, 1);
                try
                {
                    editor.CreatePanel();
                    IActiveSystemControl control = editor.ActivateSystem(this);
                    // The host sets up the key from the passwords for this panel before any
                    // connection is acquired.
                    control.SetupEncryptionKey(ControlFixture.Panel,
                        titan.ConvertPasswordToEncryptionKey(passwords, words[0], words[1], words[2], words[3]));
                    var observer = new RecordingObserver();

                    control.StartCommandAndControl(ControlFixture.Panel, observer);

                    // Passes once the observer has recorded a time and the keep-alive has had at
                    // least two answers, so both worked over the one channel.
                    Assert.True(ControlFixture.Until(() => observer.Times.Count > 0 && api.Answered >= 2));
                    control.StopCommandAndControl(ControlFixture.Panel);
                    Assert.Empty(errors);
                }
                finally
                {
                    // The keep-alive, which uses the channel, is closed before the channel, and
                    // the listener is closed last.
                    titan.CloseObject(keepAlive);
                    editor.Close();
                    titan.CloseObject(channel);
                    titan.CloseObject(listener);
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the probe is stopped so that Listen can
            // take the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        string IApplicationControl.ConnectAcquire(IActiveSystemControl sender, int panel)
        {
            // Until the panel has called in there is no channel, so a message is returned instead
            // of connecting.
            if (channel == null)
                return "The panel has not called in yet.";
            sender.Connect(panel, channel, 5000, 0);
            sender.SetUser(panel, ControlFixture.Pin);
            return null;
        }

        void IApplicationControl.ConnectRelease(IActiveSystemControl sender, int panel)
        {
        }

        void IApplicationControl.ConnectionState(IActiveSystemControl sender, int panel, bool online)
        {
        }

        void ITitanServerSocketEvents.Accept(ITitanServerSocket sender, object socket)
        {
            this.socket = socket;
        }

        void ITitanErrorHandler.OnError(object sender, int errorCode, string message)
        {
            // Locked because KeptAliveApi adds to the same list from the keep-alive's thread.
            lock (errors)
                errors.Add(message);
        }

        /// <summary>
        /// The real DL500Api, counting the discoveries the panel answers (the keep-alive's) and keeping
        /// their failures.
        /// </summary>
        private sealed class KeptAliveApi : IDL500Api
        {
            /// <summary>
            /// Every member except Discover forwards to this API unchanged.
            /// </summary>
            private readonly IDL500Api api = new DL500GUI.Api.DL500Api();
            private readonly List<string> errors;
            private int answered;

            internal KeptAliveApi(List<string> errors)
            {
                this.errors = errors;
            }

            internal int Answered
            {
                get { return answered; }
            }

            public IDeviceDiscoveryData Discover(object channel, int timeout, int retries)
            {
                try
                {
                    IDeviceDiscoveryData info = api.Discover(channel, timeout, retries);
                    // Only answers from ATS1000A, the model the panel process was started with,
                    // are counted. Interlocked keeps the count right while the test reads Answered
                    // from its own thread.
                    if (info.Model == "ATS1000A")
                        System.Threading.Interlocked.Increment(ref answered);
                    return info;
                }
                catch (Exception exception)
                {
                    // Kept for the test: thrown on the keep-alive's timer thread, it would end the process.
                    lock (errors)
                        errors.Add(exception.Message);
                    // The keep-alive gets null for a failed discovery, and the message stays in
                    // errors for the test's final check.
                    return null;
                }
            }

            public IDBBrowser Browse(string databasePath, string password)
            {
                return api.Browse(databasePath, password);
            }

            public void CreateSystem(string databasePath, string password, int system, string description)
            {
                api.CreateSystem(databasePath, password, system, description);
            }

            public IDBEditor OpenSystem(string databasePath, string password, int system)
            {
                return api.OpenSystem(databasePath, password, system);
            }

            public ISecurityMenuItemsEnumerator EnumSecurityMenuItems()
            {
                return api.EnumSecurityMenuItems();
            }

            public ISecurityMenuGroupsEnumerator EnumSecurityMenuGroups()
            {
                return api.EnumSecurityMenuGroups();
            }

            public void DeleteSystem(string databasePath, string password, int system)
            {
                api.DeleteSystem(databasePath, password, system);
            }
        }
    }
}
