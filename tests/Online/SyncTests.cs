/*
 * Runs each synchronisation job against a panel process through OnlineSystem, and every test first
 * adds the panel online, which downloads the database's template to it. Each test then edits one
 * side and checks the other. The panel side is changed by restarting its process from an edited
 * XML state (ChangeRecord, AddUser), which gives an edited record a new stamp. The database side
 * is changed by SQL: deleting a record's SYNC_FLAG row marks it as changed in the database, while
 * an update alone leaves it unmarked. Record and Find read the panel's state back so assertions
 * can search a record's properties.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Ace.Ats;
using DL500.Api;
using DL500.DB;
using DL500.DB.SqlServerCE;
using DL500.Utilities;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;

namespace DL500.Tests.Online
{
    /// <summary>
    /// The synchronisation jobs, through the API as a host calls it and the window where the
    /// window starts them, against the panel stand-in: each adds the panel online first (the
    /// template downloaded to it), then changes the panel's state file or the database.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// A panel that has only a serial, for the tests that start from an empty panel; KeyTests
        /// use it too.
        /// </summary>
        internal const string NewPanel = "<panel serial='0000000ABCDE'/>";
        /// <summary>
        /// Two log events that differ only in time stamp, unique_id and event ID. The event log
        /// test expects each stored once, and expects the one with unique_id 7 under COUNTER 7 with
        /// its text stored as Zone 3.
        /// </summary>
        private const string PanelWithEvents = "<panel serial='0000000ABCDE'>"
            + "<event><p>timeStamp#0=l:1000</p><p>unique_id#0=i:7</p><p>logType#0=i:1</p><p>event_ID#0=i:40</p><p>event_source#0=i:1</p>"
            + "<p>source_ID#0=i:3</p><p>event_text#0=s:Zone%203</p><p>Area#0=i:1</p></event>"
            + "<event><p>timeStamp#0=l:1100</p><p>unique_id#0=i:8</p><p>logType#0=i:1</p><p>event_ID#0=i:41</p><p>event_source#0=i:1</p>"
            + "<p>source_ID#0=i:3</p><p>event_text#0=s:Zone%203</p><p>Area#0=i:1</p></event></panel>";

        [Fact]
        public void DiscoveredPanelIsAddedOnlineAndTheTemplateDownloadedToIt()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                IDeviceDiscoveryData info = system.AddOnline();

                // Discovery reports the model. Adding the panel online stores its serial in PANELS
                // and downloads the template, which leaves an Installer record at kind 16 index 1
                // and 84 records in the kind 13 block.
                Assert.Equal("ATS2000A", info.Model);
                Assert.Equal("0000000ABCDE", system.Sql("SELECT ID_SERIALNO FROM PANELS"));
                Assert.Contains("name#0=s:Installer", Record(system.Panel.State, 16, 1));
                Assert.Equal(84, XElement.Parse(system.Panel.State).Elements("block").Single(b => (int)b.Attribute("kind") == 13).Elements("record").Count());
            });
        }

        [Fact]
        public void HostIsAskedForTheConnectionAndToldItsState()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // Clearing after AddOnline leaves only the calls caused by the read and the
                // disconnect: one acquire to connect, then online, then offline.
                system.Calls.Clear();

                system.Control.ReadLogEvents(1, system);
                system.Control.Disconnect(1);

                Assert.Equal("acquire 1, online 1, offline 1", string.Join(", ", system.Calls));
            });
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 5)]
        public void UploadStoresWhatChangedInThePanelAndAFullOneAlsoTheRest(bool full, int unmarkedDelay)
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // Changed in the database without its sync flag being removed, so index 21 is not
                // marked as changed there.
                system.Sql("UPDATE SIA_EVENTS SET DELAY=5 WHERE ID_INDEX=21");
                // The panel's record 20 gets DELAY 7 and a new stamp, which marks it as changed in
                // the panel.
                system.RestartPanel(state => ChangeRecord(state, 13, 20, "DELAY#0=i:7", 1000));

                Assert.True(system.Control.Synchronize(1, SynchronizeMaster.Panel, system, full));

                // Worked example: both uploads store the panel's 7 for index 20. A full upload
                // also copies index 21 from the panel, which replaces the unmarked 5 with the
                // panel's 0 (full=true, expected 0). A partial upload leaves the 5 in place.
                Assert.Equal(7, system.Sql("SELECT DELAY FROM SIA_EVENTS WHERE ID_INDEX=20"));
                Assert.Equal(unmarkedDelay, system.Sql("SELECT DELAY FROM SIA_EVENTS WHERE ID_INDEX=21"));
            });
        }

        [Theory]
        [InlineData(true, "i:5")]
        [InlineData(false, "i:0")]
        public void DownloadSendsWhatChangedInTheDatabaseAndAFullOneAlsoTheRest(bool full, string unmarkedDelay)
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                system.Sql("UPDATE SIA_EVENTS SET DELAY=7 WHERE ID_INDEX=20");
                // Removing the flag marks index 20 as changed in the database; index 21 is updated
                // without this, so it stays unmarked.
                system.Sql("DELETE FROM SYNC_FLAG WHERE ID_TYPE=13 AND ID_INDEX=20");
                system.Sql("UPDATE SIA_EVENTS SET DELAY=5 WHERE ID_INDEX=21");

                Assert.True(system.Control.Synchronize(1, SynchronizeMaster.Database, system, full));

                // Both downloads send 7 for index 20. Only the full one also sends index 21's 5,
                // and the partial one leaves the panel's i:0.
                Assert.Contains("DELAY#0=i:7", Record(system.Panel.State, 13, 20));
                Assert.Contains("DELAY#0=" + unmarkedDelay, Record(system.Panel.State, 13, 21));
            });
        }

        [Fact]
        public void DownloadRecordsTheTypeOfADgpThatTheDatabaseHadNoneFor()
        {
            OnlineSystem.Run("<panel serial='0000000ABCDE'><device target='dgp:1' version='ATS1201 V01' unit='1'/></panel>", system =>
            {
                system.AddOnline();

                // A DGPS row is added for the panel with no DGP_TYPE given, and its flag is
                // removed so the download treats it as changed; afterwards the row must hold type
                // 0.
                system.Sql("INSERT INTO DGPS (ID_PANEL, ID_INDEX, DGPA_NAME) SELECT ID_PANEL, 1, 'Dgp' FROM PANELS");
                system.Sql("DELETE FROM SYNC_FLAG WHERE ID_TYPE=3 AND ID_INDEX=1");

                Assert.True(system.Control.Synchronize(1, SynchronizeMaster.Database, system, false));

                Assert.Equal(0, system.Sql("SELECT DGP_TYPE FROM DGPS WHERE ID_INDEX=1"));
            });
        }

        [Fact]
        public void ReportListsTheRecordsChangedInThePanelTheDatabaseOrBoth()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // Records 20 and 40 are changed in the panel, with stamps 1000 and 1001, and
                // records 30 and 40 are marked changed in the database. So 20 is Panel only, 30 is
                // Database only and 40 is Both.
                system.RestartPanel(state => ChangeRecord(ChangeRecord(state, 13, 20, "DELAY#0=i:7", 1000), 13, 40, "DELAY#0=i:7", 1001));
                system.Sql("DELETE FROM SYNC_FLAG WHERE ID_TYPE=13 AND ID_INDEX IN (30, 40)");

                // SynchronizeReport is called on the concrete ActiveSystemControl type, so the
                // cast requires Control to be that type.
                var report = ((DL500GUI.Api.ActiveSystemControl)system.Control).SynchronizeReport(1);

                // Each block gives its record type and each item its index and status, flattened
                // as type:index status in report order.
                Assert.Equal("13:20 Panel, 13:30 Database, 13:40 Both", string.Join(", ",
                    report.SelectMany(block => block.GetItems().Select(item => block.RecordType + ":" + item.Index + " " + item.Status))));
            });
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("panel", true)]
        [InlineData("database", true)]
        public void SyncIsRequiredOnlyWhenTheDatabaseOrThePanelChanged(string changed, bool required)
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // Worked cases: no change gives false; a panel record given a new stamp gives
                // true, and so does a database record whose flag is removed.
                if (changed == "panel")
                    system.RestartPanel(state => ChangeRecord(state, 13, 20, "DELAY#0=i:7", 1000));
                if (changed == "database")
                    system.Sql("DELETE FROM SYNC_FLAG WHERE ID_TYPE=13 AND ID_INDEX=30");

                // As the window checks at the start of command and control.
                DBProvider provider = system.Database.Open(DBCreationDisposition.OpenExisting);
                // The check is begun within command and control, which is started here with an
                // observer that ignores everything.
                system.Control.StartCommandAndControl(1, new Observer());
                try
                {
                    // The null is cast so that the argument has a type. The check reads the
                    // database over a connection the test opens itself.
                    using (var check = system.Control.BeginControl<ISynchronizationRequiredCheck>(1, (int[])null))
                    using (DbConnection connection = provider.CreateConnection())
                    {
                        connection.Open();
                        Assert.Equal(required, check.Check(connection));
                    }
                }
                finally
                {
                    // These run in finally, so a failed assertion still stops command and control
                    // and closes the provider.
                    system.Control.StopCommandAndControl(1);
                    provider.Close();
                }
            });
        }

        [Fact]
        public void UsersUploadStoresThePanelsUsers()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // The panel process restarts with a second user, Anna, in its state.
                system.RestartPanel(AddUser);

                system.Control.TransferUsersData(1, SynchronizeMaster.Panel, system);

                Assert.Equal("Anna", system.Sql("SELECT USER_NAME FROM PANELUSERS WHERE ID_INDEX=2"));
                // Anna's userGroup1 value of 2 must become a UsersUsersGroups link to the user
                // group with ID_INDEX 2.
                Assert.Equal(2, system.Sql("SELECT G.ID_INDEX FROM UsersUsersGroups X JOIN USER_GROUPS G ON G.ID_USER_GROUP=X.ID_USER_GROUP JOIN PANELUSERS U ON U.ID_PANELUSER=X.ID_PANELUSER WHERE U.ID_INDEX=2"));
            });
        }

        [Fact]
        public void UsersDownloadSendsTheDatabasesUsersWithTheirPins()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                system.RestartPanel(AddUser);
                // An upload first brings Anna into the database, so the download has a user 2 to
                // rename and send.
                system.Control.TransferUsersData(1, SynchronizeMaster.Panel, system);
                system.Sql("UPDATE PANELUSERS SET USER_NAME='Berta' WHERE ID_INDEX=2");

                system.Control.TransferUsersData(1, SynchronizeMaster.Database, system);

                // After the rename, the panel must get Berta and keep PIN 5678. The installer's
                // token must be exactly userPIN#0=s:, so the record is split into tokens, because
                // a substring check would also match any PIN.
                string user = Record(system.Panel.State, 16, 2);
                Assert.Contains("name#0=s:Berta", user);
                Assert.Contains("userPIN#0=s:5678", user);
                // The installer, stored by the upload with a zero-length PIN, gets none.
                Assert.Contains("userPIN#0=s:", Record(system.Panel.State, 16, 1).Split(' '));
            });
        }

        /// <summary>
        /// Adds a kind 16 block with user record 2 at stamp 500: name Anna, PIN 5678, userGroup1
        /// set to 2, and userGroup2 to userGroup8 set to 0, since Enumerable.Range(2, 7) yields 2
        /// to 8.
        /// </summary>
        internal static string AddUser(string state)
        {
            XElement root = XElement.Parse(state);
            root.Add(new XElement("block", new XAttribute("kind", 16), new XElement("record", new XAttribute("index", 2), new XAttribute("stamp", 500),
                new[] { "name#0=s:Anna", "userPIN#0=s:5678", "userCARD#0=n:", "userLanguage#0=i:1", "userPhoneNum#0=s:", "userGroup1#0=i:2" }
                    .Concat(Enumerable.Range(2, 7).Select(group => "userGroup" + group + "#0=i:0")).Select(token => new XElement("p", token)))));
            return root.ToString();
        }

        [Fact]
        public void EventLogIsReadIntoTheDatabaseAndAnEventAlreadyReadIsNotStoredAgain()
        {
            OnlineSystem.Run(PanelWithEvents, system =>
            {
                system.AddOnline();

                // Read twice from the same panel: on the second read, events 7 and 8 are already
                // stored, so EVENT_LOG must still have two rows.
                system.Control.ReadLogEvents(1, system);
                system.Control.ReadLogEvents(1, system);

                Assert.Equal(2, system.Sql("SELECT COUNT(*) FROM EVENT_LOG"));
                Assert.Equal("Zone 3", system.Sql("SELECT EVENT_TEXT FROM EVENT_LOG WHERE COUNTER=7"));
            });
        }

        [Fact]
        public void KeyChangedInTheWindowIsToldToTheHostAndTheNextConnectionUsesIt()
        {
            OnlineSystem.Run(NewPanel, system =>
            {
                system.AddOnline();
                // The window's "change key" command, its dialog answered as the user does.
                Form window = (Form)system.Editor;
                // A Windows Forms timer fires on this thread's message loop, so it keeps ticking
                // while the command's dialog is up. Every 100 ms it answers the key dialog with
                // two keys and OK. It closes any other form it finds and logs that form as shown,
                // which then fails the final assertion.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    // Copied to an array first, because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form is ChangeEncryptionKeyForm)
                        {
                            form.Controls.Find("keyOneBox", true)[0].Text = "first";
                            form.Controls.Find("keyTwoBox", true)[0].Text = "second";
                            ((Button)form.Controls.Find("okBtn", true)[0]).PerformClick();
                        }
                        else if (form != window)
                        {
                            system.Calls.Add("shown " + form.Text);
                            form.Close();
                        }
                    }
                };
                // The OnlineSystem receives the key change: it logs key changed and passes the
                // keys on to Control.ChangeEncryptionKey. The field is cleared in finally so that
                // no later test reaches it.
                GlobalData.encryptionKey = system;
                timer.Start();
                try
                {
                    // The command's handler is non-public, so it is invoked on the window by
                    // reflection, with a null sender.
                    typeof(SystemExplorer).GetMethod("popup_ChangeKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                }
                finally
                {
                    timer.Dispose();
                    GlobalData.encryptionKey = null;
                }
                // The link is lost (the panel restarts): the next connection starts in clear.
                system.RestartPanel(state => state);
                system.Control.ReadLogEvents(1, system);

                // Calls starting with o (online and offline) are dropped, while any shown form
                // stays in the list and breaks the match. Expected: one acquire before the key
                // change and a fresh one after the restart.
                Assert.Equal("acquire 1, key changed 1, acquire 1", string.Join(", ", system.Calls.Where(call => !call.StartsWith("o", StringComparison.Ordinal))));
                // The panel's masterKey must be MakeEncryptionKey of the two entered words as hex.
                // BitConverter.ToString separates the byte pairs with dashes, which are removed.
                Assert.Equal(BitConverter.ToString(AtsAdvancedPanel.MakeEncryptionKey("first", "second")).Replace("-", ""),
                    (string)XElement.Parse(system.Panel.State).Attribute("masterKey"));
            });
        }

        private static XElement Find(XElement root, int kind, int index)
        {
            // Single throws when the kind has no block or several, or the index has no record or
            // several, so every lookup also asserts exactly one match.
            return root.Elements("block").Single(b => (int)b.Attribute("kind") == kind)
                .Elements("record").Single(r => (int)r.Attribute("index") == index);
        }

        private static string Record(string state, int kind, int index)
        {
            // A record's properties are joined by single spaces, so tests can search them with
            // Contains or split them back into tokens.
            return string.Join(" ", Find(XElement.Parse(state), kind, index).Elements("p").Select(p => p.Value));
        }

        /// <summary>
        /// The panel's state with a property of a record set, and the record's stamp (as the panel
        /// gives a changed record a new one).
        /// </summary>
        private static string ChangeRecord(string state, int kind, int index, string token, int stamp)
        {
            XElement root = XElement.Parse(state);
            XElement record = Find(root, kind, index);
            // The property name runs up to and including the first '='; for DELAY#0=i:7 it is
            // DELAY#0=. The one p starting with that name is replaced whole, and Single throws if
            // the record lacks it.
            string name = token.Substring(0, token.IndexOf('=') + 1);
            record.Elements("p").Single(p => p.Value.StartsWith(name, StringComparison.Ordinal)).Value = token;
            record.SetAttributeValue("stamp", stamp);
            return root.ToString();
        }

        /// <summary>
        /// Ignores every status update, and LogEvent returns true. It exists only so that command
        /// and control can be started for the check.
        /// </summary>
        private sealed class Observer : IPanelStatusObserver
        {
            public void UpdateDeviceFlags(int deviceType, int deviceIndex, IDictionary<string, bool> deviceFlags)
            {
            }

            public void UpdateAlarms(PanelStatusEvent[] alarms)
            {
            }

            public void UpdateLiveEvents(PanelStatusEvent[] events)
            {
            }

            public void UpdateTime(TimeSpan timeSpan, int startMonth, int startWeek, int endMonth, int endWeek, int utc)
            {
            }

            public bool LogEvent(DateTime timeStamp, int uniqueId, int type, int eventId, int eventSource, int sourceId, string eventText, int? area, long? details)
            {
                return true;
            }

            public void Cancelled(Exception reason)
            {
            }
        }
    }
}
