using System;
using System.Linq;
using DL500.Api;
using DL500.Panel.Connection;
using DL500.Tests.PanelConnection;
using Xunit;
using Xunit.Abstractions;

namespace DL500.Tests.StandIn
{
    public class ScratchSync
    {
        private readonly ITestOutputHelper output;
        public ScratchSync(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void UploadThenReport()
        {
            var login = new LoginTests();
            try
            {
                using (var database = new PanelDatabase())
                {
                    var manager = new PanelConnectionManager(null, database.Connection, 1, null, null);
                    try
                    {
                        manager.SetupEncryptionKey(1, "00112233445566778899AABBCCDDEEFF");
                        manager.SetUser(1, "5678");
                        var m = typeof(LoginTests).GetMethod("Dial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        manager.Connect(1, m.Invoke(login, null), 2000, 0);
                        try { manager.Synchronize(1, SynchronizeMaster.Database, new P(), true); } catch (Exception e) { output.WriteLine("down: " + e); }
                        try { manager.Synchronize(1, SynchronizeMaster.Panel, new P(), true); } catch (Exception e) { output.WriteLine("up: " + e); }
                        var report = manager.SynchronizeReport(1, new P());
                        output.WriteLine("report: " + (report == null ? "null" : string.Join(",", report.Select(r => r.ToString()))));
                        output.WriteLine("zones: " + database.Scalar("SELECT COUNT(*) FROM ZONES") + " stamps " + database.Scalar("SELECT COUNT(*) FROM SYNC_STAMP"));
                        manager.Disconnect(1);
                    }
                    finally { manager.Dispose(); }
                }
            }
            finally { login.Dispose(); }
        }
        class P : IProgressIndicator { public void Progress(int p, string m) { } }
    }
}
