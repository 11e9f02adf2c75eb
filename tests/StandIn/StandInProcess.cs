using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ace.Communication;
using Xunit;

namespace DL500.Tests.StandIn
{
    /// <summary>
    /// The panel stand-in (stubs/PanelStandIn) started as a process with its own state file:
    /// listening on a free loopback port (or dialling the given port, as a Titan panel), ready
    /// once it has printed its first line; killed and its state file deleted on Dispose.
    /// </summary>
    internal sealed class StandInProcess : IDisposable
    {
        private static readonly TimeSpan ReadyWait = TimeSpan.FromSeconds(30);
        private readonly Process process;

        /// <summary>
        /// The port it listens on (0 when it dials).
        /// </summary>
        internal int Port { get; private set; }

        internal string StateFile { get; private set; }

        /// <param name="state">The state file's XML text.</param>
        /// <param name="dialPort">0: listen on a free port; else dial this loopback port.</param>
        internal StandInProcess(string state, int dialPort = 0, string pin = null)
        {
            StateFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(StateFile, state);
            string exe = Path.Combine(Path.GetDirectoryName(typeof(StandInProcess).Assembly.Location),
                "..", "..", "..", "..", "stubs", "PanelStandIn", "bin", "Debug", "net48", "PanelStandIn.exe");
            string arguments = "\"" + exe + "\" " + (dialPort == 0 ? "--listen 127.0.0.1:0" : "--dial 127.0.0.1:" + dialPort)
                + " --state \"" + StateFile + "\"" + (pin == null ? "" : " --pin " + pin);
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true }
            };
            string first = null;
            var ready = new ManualResetEvent(false);
            {
                process.OutputDataReceived += (sender, e) =>
                {
                    if (first == null && e.Data != null)
                    {
                        first = e.Data;
                        ready.Set();
                    }
                };
                process.Start();
                process.BeginOutputReadLine();
                bool started = ready.WaitOne(ReadyWait);
                if (!started)
                    Dispose();
                Assert.True(started, "the stand-in did not start");
            }
            if (dialPort == 0)
                Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
        }

        /// <summary>
        /// A channel connected to the stand-in's port.
        /// </summary>
        internal TcpCommunicationChannel Dial()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(new IPEndPoint(IPAddress.Loopback, Port));
            return new TcpCommunicationChannel(socket);
        }

        /// <summary>
        /// The state file's text as the stand-in last saved it.
        /// </summary>
        internal string State
        {
            get { return File.ReadAllText(StateFile); }
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
            File.Delete(StateFile);
        }
    }
}
