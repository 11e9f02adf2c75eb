/*
 * Runs the panel login path against a StandInProcess built from a state XML that holds a serial
 * number, encryption on, a master key, an installer PIN and one event record. xUnit makes a new
 * instance for each test case, so each case gets its own process, and Dispose ends it. Each case
 * first discovers the panel on one channel. It then connects a PanelConnectionManager over a
 * PanelDatabase on a second channel and reads the event log. The event count and stored serial
 * number in the database are then checked.
 */
using System;
using DL500.Panel.Connection;
using DL500.Tests.PanelConnection;
using Xunit;

namespace DL500.Tests.StandIn
{
    /// <summary>
    /// The login path of 003 (discovery, connect, login with a session key) against the panel
    /// stand-in, started as a process on a free loopback port.
    /// </summary>
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The same text goes into the panel state and into SetupEncryptionKey.
        /// </summary>
        private const string MasterKey = "00112233445566778899AABBCCDDEEFF";
        /// <summary>
        /// The event's unique_id 7 and percent-encoded text 'Zone%203' are what the EVENT_LOG query
        /// later matches as COUNTER=7 and 'Zone 3'.
        /// </summary>
        private readonly StandInProcess standIn = new StandInProcess(
            "<panel serial='0000000ABCDE' encryption='1' masterKey='" + MasterKey + "'><installer pin='5678'/>"
            + "<event><p>timeStamp#0=l:1000</p><p>unique_id#0=i:7</p><p>logType#0=i:1</p><p>event_ID#0=i:40</p>"
            + "<p>event_source#0=i:1</p><p>source_ID#0=i:3</p><p>event_text#0=s:Zone%203</p><p>Area#0=i:1</p></event></panel>");

        public void Dispose()
        {
            standIn.Dispose();
        }

        [Theory]
        [InlineData("5678", 1)]
        [InlineData("1111", 0)]
        public void DiscoveredPanelIsConnectedAndLoggedIntoOnlyWithItsPin(string pin, int eventsRead)
        {
            using (var channel = standIn.Dial())
            {
                // The model is not in the state XML, so the reported model comes from the process
                // itself. This discovery channel is disposed before the manager connects.
                var info = PanelConnectionManager.Discover(channel, 5000, 0);
                Assert.Equal("ATS2000A", info.Model);
                Assert.Equal("0000000ABCDE", info.SerialNumber);
            }

            using (var database = new PanelDatabase())
            {
                // Panel id 1 is used by every call that follows.
                var manager = new PanelConnectionManager(null, database.Connection, 1, null, null);
                try
                {
                    manager.SetupEncryptionKey(1, MasterKey);
                    manager.SetUser(1, pin);
                    manager.Connect(1, standIn.Dial(), 2000, 0);
                    // Reading the event log logs in under a fresh session key first; the progress
                    // indicator may be null.
                    if (eventsRead == 0)
                        Assert.Throws<NoAccessOnConnectException>(() => manager.ReadLogEvents(1, null));
                    else
                        manager.ReadLogEvents(1, null);
                    Assert.Equal(eventsRead, Convert.ToInt32(database.Scalar("SELECT COUNT(*) FROM EVENT_LOG WHERE COUNTER=7 AND EVENT_TEXT='Zone 3'")));
                    // This also runs after a failed login, so the PANELS row with the serial
                    // number is expected either way.
                    Assert.Equal("0000000ABCDE", database.Scalar("SELECT ID_SERIALNO FROM PANELS"));
                    manager.Disconnect(1);
                }
                finally
                {
                    // Disposes the manager even when an assertion above fails.
                    manager.Dispose();
                }
            }
        }
    }
}
