/*
 * Runs LogEventsReader twice against a FakePanel that reports a three-entry log and serves entry i
 * for select.LOG index i, with the counter-102 entry already stored in EVENT_LOG. The assertions
 * check that each entry is stored once under its unique_id, that progress reaches 100, and that
 * reading starts with device.getConnect and selects indexes 1 to 3 in order. They also check how
 * each reply field lands in its column.
 */
using System;
using System.Linq;
using Ace;
using DL500.Api;
using DL500.Panel.Connection.Events;
using Xunit;

namespace DL500.Tests.PanelConnection
{
    /// <summary>
    /// Reading the panel's event log into EVENT_LOG.
    /// </summary>
    public class LogEventsReaderTests : IDisposable
    {
        private readonly PanelDatabase database = new PanelDatabase();
        private readonly FakePanel panel = new FakePanel();
        private readonly DL500.Panel.Connection.PanelConnection connection;
        private readonly IMessage[] events;

        public LogEventsReaderTests()
        {
            events = new[] {
                panel.Reply("return.LOG", "unique_id", 103, "timeStamp", 3600L, "logType", 2, "event_ID", 17, "event_source", 1, "source_ID", 12, "event_text", "Hall", "Area", 2, "event_details", 5L),
                panel.Reply("return.LOG", "unique_id", 102, "timeStamp", 60L, "logType", 2, "event_ID", 18, "event_source", 5, "source_ID", 1),
                panel.Reply("return.LOG", "unique_id", 101, "timeStamp", 0L, "logType", 1, "event_ID", 19, "event_source", 2, "source_ID", 3) };
            // open.LOG reports the count; select.LOG indexes are 1-based, so index 1 gives
            // events[0], counter 103; other requests get return.void.
            panel.Answer = request =>
                request.Info.Id == "open.LOG" ? panel.Reply("return.LOG", "count", events.Length) :
                request.Info.Id == "select.LOG" ? events[(int)request.GetProperty("index", 0, typeof(int)) - 1] : null;
            connection = panel.Connect(database.PanelId);
        }

        public void Dispose()
        {
            connection.Dispose();
            database.Dispose();
        }

        /// <summary>
        /// Keeps only the latest percent reported.
        /// </summary>
        private sealed class LastProgress : IProgressIndicator
        {
            internal int Last;

            public void Progress(int percent, string message)
            {
                Last = percent;
            }
        }

        [Fact]
        public void EventsAreStoredOnceUnderTheirPanelCounter()
        {
            // This row already holds counter 102; if the reader stored it again, or the second run
            // stored anything, the count would exceed 3.
            database.Execute(string.Format("INSERT INTO EVENT_LOG (ID_PANEL, COUNTER, EVENT_ID) VALUES ({0}, 102, 18)", database.PanelId));
            var progress = new LastProgress();

            new LogEventsReader(database.Connection, connection, progress).Execute(null);
            new LogEventsReader(database.Connection, connection, progress).Execute(null);

            Assert.Equal(100, progress.Last);
            // Three rows after two runs: 101, 102 and 103, each once.
            Assert.Equal(3, Convert.ToInt32(database.Scalar("SELECT COUNT(*) FROM EVENT_LOG")));
            Assert.Equal("device.getConnect", panel.Requests.First().Split('\t')[0]);
            Assert.Equal(new[] { "select.LOG\tindex#0=i:1", "select.LOG\tindex#0=i:2", "select.LOG\tindex#0=i:3" },
                panel.Requests.Where(r => r.StartsWith("select.LOG")).Take(3));
            using (var command = database.Connection.CreateCommand())
            {
                command.CommandText = "SELECT TIMESTAMP, EVENT_ID, SRC_OBJECT, SRC_ID, CATEGORY, EXTRA_DATA, AREA_INDEX, EVENT_TEXT FROM EVENT_LOG WHERE COUNTER=103";
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // timeStamp 3600 is read as 2000-01-01 01:00, so the panel's time counts
                    // seconds from the start of 2000.
                    Assert.Equal(new DateTime(2000, 1, 1, 1, 0, 0), reader.GetDateTime(0));
                    // event_ID goes to EVENT_ID, event_source to SRC_OBJECT, source_ID to SRC_ID,
                    // logType 2 to CATEGORY, event_details to EXTRA_DATA as a long, Area to
                    // AREA_INDEX and event_text to EVENT_TEXT.
                    Assert.Equal(new object[] { 17, 1, 12, 2, 5L, 2, "Hall" },
                        new object[] { reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3), reader.GetInt32(4), reader.GetInt64(5), reader.GetInt32(6), reader.GetString(7) });
                }
                // Entry 101 sent no event_text, Area or event_details, and those columns stay NULL
                // rather than taking defaults.
                command.CommandText = "SELECT COUNT(*) FROM EVENT_LOG WHERE COUNTER=101 AND EXTRA_DATA IS NULL AND AREA_INDEX IS NULL AND EVENT_TEXT IS NULL";
                Assert.Equal(1, Convert.ToInt32(command.ExecuteScalar()));
            }
        }
    }
}
