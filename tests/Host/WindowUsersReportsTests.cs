/*
 * Tests the main window's users list, event log, reports, templates and scheduler on a window
 * shown over a temp database. It clicks the window's context menu items and toolbar buttons, or
 * calls its private popup handlers. Before each action the test queues answers to the dialogs that
 * action will open; the base timer answers them in order. Afterwards the test checks that no
 * dialog was unexpected and, where it matters, that the queue is empty. Results are read from the
 * window's virtual lists and grids and from the database by SQL, with PINs decrypted for
 * comparison. Report and template files go through Temp and are deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DL500GUI;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The users list, template, report, scheduler and event log jobs of the main window, opened
    /// through the real DL500Api on a database in the temp folder and driven through its own menu
    /// items and handlers; the dialogs they open are answered as a user would answer them.
    /// </summary>
    public partial class WindowUsersReportsTests : WindowTest
    {
        /// <summary>
        /// Holds the report and template files made by Temp; they are deleted after the window and
        /// database are disposed.
        /// </summary>
        private readonly List<string> files = new List<string>();

        public WindowUsersReportsTests()
        {
            // Every test starts with one panel and the window shown while dialogs are being
            // answered.
            editor.CreatePanel();
            Show();
        }

        public override void Dispose()
        {
            // The window and database go first, then the temp files.
            base.Dispose();
            foreach (string file in files)
                File.Delete(file);
        }

        [Fact]
        public void NewUsersGetUnusedPinsOfThePanelsLength()
        {
            ListView users = Page<ListView>("userTree");

            // Adds users 2 and 3; user 1 already exists, so the list shows 1,2,3.
            AddUsers(users, 2, 3);

            Assert.Equal("1,2,3", Shown(users));
            string[] pins = Pins();
            // Each stored pin is exactly four digits, and the first two pins read back differ.
            Assert.All(pins, pin => Assert.Matches("^[0-9]{4}$", pin));
            Assert.NotEqual(pins[0], pins[1]);
            Assert.Empty(unexpected);
        }

        [Fact]
        public void DeleteRemovesTheSelectedUserAfterAskingButNeverUserOne()
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 3);
            users.SelectedIndices.Clear();
            // Index 1 is the second row, which is user 2.
            users.SelectedIndices.Add(1);
            // Queued before the click, because the confirmation opens inside the click and blocks
            // until the timer answers it.
            AnswerBox(DialogResult.OK);

            Click(users, "cmiDelete");

            Assert.Equal("1,3", Shown(users));
            // Checked in the table as well as the list, so the user is gone from the database and
            // not just hidden.
            Assert.Equal("1,3", Sql("SELECT group_concat(ID_INDEX) FROM (SELECT ID_INDEX FROM PANELUSERS ORDER BY ID_INDEX)"));
            users.SelectedIndices.Clear();
            users.SelectedIndices.Add(0);
            // With user 1 selected, the menu does not offer Delete as enabled.
            Assert.DoesNotContain("cmiDelete", Enabled(users));
            Assert.Empty(unexpected);
        }

        [Fact]
        public void CutUserIsPastedBackWithItsPin()
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 2);
            string[] pins = Pins();
            // Cut asks once and paste asks once; both questions are answered OK.
            AnswerBox(DialogResult.OK);
            Click(users, "cmiCut");
            Assert.Equal("1", Shown(users));
            AnswerBox(DialogResult.OK);

            Click(users, "cmiPaste");

            Assert.Equal("1,2", Shown(users));
            // The pasted user comes back with the very pin it had.
            Assert.Equal(pins, Pins());
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        public void CopiedUserIsNotPastedWhileItsPinOrWithDuressTheNextPinIsInUse(int duress, int step)
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 2);
            Click(users, "cmiCopy");
            string pin = Pins()[0];
            // The pin in use is the first pin read, with its last digit raised by step and wrapped
            // past 9. For 4589, step 0 gives 4589 and step 1 gives 4580; the duress case tests the
            // next pin.
            string inUse = pin.Substring(0, 3) + (pin[3] - '0' + step) % 10;
            Sql(string.Format("UPDATE PANELS SET SYO_DURESS = {0}", duress));
            // The in-use pin is stored on user 2 as a 0x literal of its encrypted bytes.
            Sql("UPDATE PANELUSERS SET USER_PIN = 0x" + BitConverter.ToString(DL500.Utilities.EncryptDecrypt.EncryptData(inUse)).Replace("-", "") + " WHERE ID_INDEX = 2");
            AnswerBox(DialogResult.OK);
            AnswerBox(DialogResult.OK);

            Click(users, "cmiPaste");

            // Both queued boxes were shown, and the list is unchanged. The only pin left is the
            // in-use one, so the paste wrote nothing.
            Assert.Empty(answers);
            Assert.Equal("1,2", Shown(users));
            Assert.Equal(new[] { inUse }, Pins());
            Assert.Empty(unexpected);
        }

        [Fact]
        public void PasteThatFailsToInsertKeepsTheUserItWasToOverwrite()
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 2);
            Click(users, "cmiCopy");
            // User 2 loses its pin, so no pin clash stops the paste before it reaches the insert.
            Sql("UPDATE PANELUSERS SET USER_PIN = NULL WHERE ID_INDEX = 2");
            // The trigger aborts every insert into PANELUSERS, so the paste's insert fails.
            Sql("CREATE TRIGGER refused BEFORE INSERT ON PANELUSERS BEGIN SELECT RAISE(ABORT, 'refused'); END");
            AnswerBox(DialogResult.OK);
            AnswerBox(DialogResult.OK);
            AnswerBox(DialogResult.OK);

            Click(users, "cmiPaste");

            // All three boxes came, and user 2, which the paste was to overwrite, is still listed.
            Assert.Empty(answers);
            Assert.Equal("1,2", Shown(users));
            Assert.Empty(unexpected);
        }

        [Fact]
        public void PinTypedInTheGridIsStoredEncryptedAndRefusedToASecondUser()
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 3);
            string[] pins = Pins();
            // Takes the first of 1000, 1001 and 1002 that no user has as a pin.
            string pin = Enumerable.Range(1000, 3).Select(number => number.ToString()).First(free => !pins.Contains(free));
            AnswerBox(DialogResult.OK);

            // Rows 1 and 2 are users 2 and 3, and the same pin is typed for both; the one queued
            // box answers the refusal for the second.
            foreach (int user in new[] { 1, 2 })
            {
                users.SelectedIndices.Clear();
                users.SelectedIndices.Add(user);
                // The grid is picked by its text "UserDev" rather than taken as the first grid in
                // the window.
                PropertyGrid grid = Controls(window).OfType<PropertyGrid>().Single(shown => shown.Text == "UserDev");
                Edit(GridItems(Root(grid)).Single(item => ((PropBag.PropertySpecDescriptor)item.PropertyDescriptor).GetPropId == "USER_PIN"), pin);
            }

            // The first user now has the typed pin, decrypted back; the second user kept its own.
            Assert.Equal(new[] { pin, pins[1] }, Pins());
            Assert.Empty(answers);
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData("3", "", "", "", "3,4")]
        [InlineData("", "2", "", "", "1,2")]
        [InlineData("", "", "Inst*", "", "1")]
        [InlineData("", "", "", "Master", "2,4")]
        public void FiltersShowTheMatchingUsersUntilCleared(string from, string to, string name, string group, string shown)
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 4);
            // Users 2 and 4 join the group named Master, so the group case shows 2,4.
            Sql("INSERT INTO UsersUsersGroups (ID_PANELUSER, ID_USER_GROUP) SELECT u.ID_PANELUSER, g.ID_USER_GROUP FROM PANELUSERS u, USER_GROUPS g WHERE u.ID_INDEX IN (2, 4) AND g.UGA_NAME = 'Master'");
            // The filter strip is the one with more than one item under the list's grandparent.
            ToolStrip filters = Controls(users.Parent.Parent).OfType<ToolStrip>().Single(strip => strip.Items.Count > 1);
            // The text boxes come in this order: from number, to number, name.
            TextBoxes(filters)[0].Text = from;
            TextBoxes(filters)[1].Text = to;
            TextBoxes(filters)[2].Text = name;
            CheckedListBox groups = (CheckedListBox)((ToolStripControlHost)filters.Items.OfType<ToolStripSplitButton>().Single().DropDownItems[0]).Control.Controls[0];
            // Contains("") is true for every item, so without the length check an empty group
            // would check them all; with it, every item is unchecked.
            for (int i = 0; i < groups.Items.Count; i++)
                groups.SetItemChecked(i, groups.Items[i].ToString().Contains(group) && group.Length > 0);

            // The buttons are found by their Tag: C+F applies the filters and C+L clears them.
            Button(filters, "C+F").PerformClick();

            Assert.Equal(shown, Shown(users));
            Button(filters, "C+L").PerformClick();
            Assert.Equal("1,2,3,4", Shown(users));
            Assert.Empty(unexpected);
        }

        [Fact]
        public void PanelSavedAsTemplateFileIsRestoredFromIt()
        {
            TreeView tree = Page<TreeView>("programmingTree");
            tree.SelectedNode = tree.Nodes[0];
            // Group 2 is renamed before saving, so the template holds a value the later rename
            // changes.
            Sql("UPDATE USER_GROUPS SET UGA_NAME = 'Boss' WHERE ID_INDEX = 2");
            string file = Temp(".dtl");
            AnswerFile(file);

            // The template is written to the temp file through the queued file dialog answer.
            Popup("popup_SaveAsTemplate");

            // Renamed again after saving, so a restore that kept the old rows would show Other.
            Sql("UPDATE USER_GROUPS SET UGA_NAME = 'Other' WHERE ID_INDEX = 2");
            // As the window restores a panel from its backup file: the record goes, the file comes back.
            DataStoreMgr.DeletePanelRec(1, (int)Sql("SELECT ID_SYS FROM SYSTEMS"), ((SystemExplorer)window).mDbCommand);
            // The private method is called by reflection with the file and panel index 1.
            window.GetType().GetMethod("ReadTemplateFromFileToDB", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { file, 1 });
            // Gives the group names in index order, the panel count and the user's name. Group 2
            // comes back as Boss from the file, and exactly one panel exists.
            Assert.Equal("Installer,Boss 1 Installer", Sql("SELECT group_concat(UGA_NAME) || ' ' || (SELECT COUNT(*) FROM PANELS) || ' ' || (SELECT USER_NAME FROM PANELUSERS) FROM (SELECT UGA_NAME FROM USER_GROUPS ORDER BY ID_INDEX)"));
            Assert.Empty(unexpected);
        }

        [Fact]
        public void PanelComparedWithTheBuiltInTemplateGivesTheDifferencesInAReport()
        {
            Sql("UPDATE USER_GROUPS SET UGA_NAME = 'Boss' WHERE ID_INDEX = 2");
            string file = Temp(".html");
            Answer<CompareTemplatesDialog>(form =>
            {
                // Mono draws a label's text only where its line fits.
                Assert.All(Controls(form).OfType<Label>(), label => Assert.InRange(TextRenderer.MeasureText(label.Text, label.Font).Height, 1, label.Height));
                Find<ComboBox>(form, "comboBoxRight").SelectedIndex = 2;
                // The click is posted with BeginInvoke, so it runs only after this answer has
                // returned.
                form.BeginInvoke(new MethodInvoker(Find<Button>(form, "buttonCompare").PerformClick));
            });
            AnswerFile(file);
            // No program opens the report on the test machine, so the dialog shows why.
            AnswerBox(DialogResult.OK);

            ToolStrip main = Find<ToolStrip>(window, "mainToolStrip");
            // The toolbar button opens the compare dialog; the queued answers then handle it, the
            // file dialog and the box, in that order.
            main.Items["toolStripButtonCompare"].PerformClick();

            string report = File.ReadAllText(file);
            // Both the changed name Boss and Master appear in the report.
            Assert.Contains("Boss", report);
            Assert.Contains("Master", report);
            Assert.Empty(answers);
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData("1", "", "", "2021-01-01 Alarm 1,2020-01-10 Alarm 1")]
        [InlineData("", "Tamper alarm", "", "2020-06-01 Tamper alarm 2")]
        [InlineData("", "", "2020-12-31", "2020-06-01 Tamper alarm 2,2020-01-10 Alarm 1")]
        public void EventLogFilterShowsTheMatchingEventsUntilCleared(string area, string type, string end, string shown)
        {
            AddEvents();
            ListView log = Page<ListView>("eventLog");
            ToolStrip filters = Controls(log.Parent.Parent).OfType<ToolStrip>().Single();
            ((ToolStripTextBox)filters.Items["areaId"]).Text = area;
            ToolStripComboBox types = (ToolStripComboBox)filters.Items["eventType"];
            // Index 0 is used when the row gives no type; otherwise the type's position in the
            // combo is used.
            types.SelectedIndex = type.Length > 0 ? types.Items.IndexOf(type) : 0;
            // The end date is set only when given, in the picker hosted at compHost2.
            if (end.Length > 0)
                ((DateTimePicker)((ToolStripControlHost)filters.Items["compHost2"]).Control).Value = DateTime.Parse(end);

            Button(filters, "C+F").PerformClick();

            // Events are shown newest first; area 1, for instance, lists the later of its two
            // events before the earlier one.
            Assert.Equal(shown, Events(log));
            Button(filters, "C+L").PerformClick();
            // After clearing, all three events are back.
            Assert.Equal(3, log.VirtualListSize);
            Assert.Empty(unexpected);
        }

        [Fact]
        public void EventLogIsDeletedUpToTheChosenDay()
        {
            AddEvents();
            ListView log = Page<ListView>("eventLog");
            Answer<EventTimeDlg>(form =>
            {
                // The chosen day lies between the two older events and the newest one, so only the
                // newest should remain.
                Find<DateTimePicker>(form, "datePicker").Value = new DateTime(2020, 12, 31);
                Find<Button>(form, "okBtn").PerformClick();
            });
            // The box after the date is answered No. The count in the table then confirms the rows
            // are gone and not only hidden.
            AnswerBox(DialogResult.No);

            Click(log, "cmiDelete");

            Assert.Equal("2021-01-01 Alarm 1", Events(log));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EVENT_LOG")));
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData(".html", "<td>Tamper alarm</td>")]
        [InlineData(".csv", ";Tamper alarm;")]
        public void EventLogReportWritesTheShownEvents(string extension, string line)
        {
            AddEvents();
            ListView log = Page<ListView>("eventLog");
            string file = Temp(extension);
            AnswerFile(file);

            Click(log, "cmiReport");

            string report = File.ReadAllText(file);
            Assert.Contains(line, report);
            // Split count minus one is the number of times Installer occurs: once per event, three
            // in all, so every shown event is written.
            Assert.Equal(3, report.Split(new[] { "Installer" }, StringSplitOptions.None).Length - 1);
            Assert.Empty(unexpected);
        }

        [Fact]
        public void ReportOfTheSelectedNodeListsItsDevices()
        {
            TreeViewMS tree = Page<TreeViewMS>("programmingTree");
            // The User groups node directly under the panel.
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "User groups");
            string file = Temp(".html");
            AnswerFile(file);

            Popup("popup_ViewReport");

            string report = File.ReadAllText(file);
            Assert.Contains("Installer", report);
            Assert.Contains("Master", report);
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UsersReportListsTheUsers(bool ofThePanel)
        {
            ListView users = Page<ListView>("userTree");
            AddUsers(users, 2, 2);
            string file = Temp(".html");
            AnswerFile(file);

            // The same report is reached either from the panel node's popup or from the list's own
            // menu.
            if (ofThePanel)
            {
                TreeViewMS tree = Page<TreeViewMS>("programmingTree");
                tree.SelectedNode = tree.Nodes[0];
                Popup("popup_ViewUserReport");
            }
            else
                Click(users, "cmiReport");

            string report = File.ReadAllText(file);
            Assert.Contains("Installer", report);
            Assert.Contains("User 2", report);
            Assert.Empty(unexpected);
        }

        [Fact]
        public void SchedulerViewShowsTheWeekAndMonthOfTheCalendar()
        {
            TreeViewMS tree = Page<TreeViewMS>("programmingTree");
            // A calendar is added with the dialog's defaults, then selected as the first child
            // under Calendars.
            tree.SelectedNode = Node(tree, "Calendar", "Calendars");
            Answer<AddNewRecord>(form => Find<Button>(form, "okBtn").PerformClick());
            Popup("popup_New");
            tree.SelectedNode = Node(tree, "Calendar", "Calendars").Nodes[0];
            string week = null, month = null;
            int grid = 0;
            Answer<SchedulerForm>(form =>
            {
                DataGridView days = Controls(form).OfType<DataGridView>().Single();
                // The grid height as a whole percent of the form's client area.
                grid = days.Height * 100 / form.ClientSize.Height;
                week = Days(days.Rows[0]);
                ((ToolStripComboBox)Find<ToolStrip>(form, "toolStrip1").Items["periode"]).SelectedIndex = 1;
                // After the period is switched to index 1 the rows show a month, so all of them
                // are read.
                month = string.Join(" ", days.Rows.Cast<DataGridViewRow>().Select(Days));
                form.Close();
            });

            Popup("popup_SchedulerView");

            // Days back to Monday: (DayOfWeek + 6) % 7 maps Monday to 0 and Sunday (0) to 6; a
            // Wednesday (3) goes back 2 days.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            // The first row shows Monday to Sunday of this week by day number.
            Assert.Equal(string.Join(",", Enumerable.Range(0, 7).Select(day => monday.AddDays(day).Day)), week);
            Assert.StartsWith("1,2", month.Trim());
            // The month view ends on this month's last day.
            Assert.EndsWith(DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month).ToString(), month.Trim());
            // In percent of the window: more than the half it had, the details below it the rest.
            Assert.InRange(grid, 70, 75);
            Assert.Empty(unexpected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SchedulerWeekViewShowsTheActionOfAnActiveCalendarOnItsWeekday(bool acrossTheYearEnd)
        {
            TreeViewMS tree = Page<TreeViewMS>("programmingTree");
            tree.SelectedNode = Node(tree, "Calendar", "Calendars");
            Answer<AddNewRecord>(form => Find<Button>(form, "okBtn").PerformClick());
            Popup("popup_New");
            // The new calendar is made active so the view shows its actions.
            Sql("UPDATE CALENDARS SET ACTIVE = 1");
            if (acrossTheYearEnd)
            {
                // From this week's Monday on to the day before it, the start after the stop.
                DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                Sql(string.Format("UPDATE CALENDARS SET START_MONTH = {0}, START_DAY = {1}, STOP_MONTH = {2}, STOP_DAY = {3}",
                    monday.Month, monday.Day, monday.AddDays(-1).Month, monday.AddDays(-1).Day));
            }
            // Action Open starts at 570, which the view shows as 09:30, since 570 = 9 × 60 + 30.
            Sql("INSERT INTO ACTIONS (ID_PANEL, ID_INDEX, ACTION_NAME, ACTIVATION, START_TIME) SELECT ID_PANEL, 1, 'Open', 1, 570 FROM PANELS");
            // On Wednesdays, the third day of the week.
            Sql("INSERT INTO REL_CALENDAR_ACTION (ID_CALENDAR, WEEKDAY, ID_ACTION) SELECT ID_CALENDAR, 3, ID_ACTION FROM CALENDARS, ACTIONS");
            tree.SelectedNode = Node(tree, "Calendar", "Calendars").Nodes[0];
            string shown = null;
            Answer<SchedulerForm>(form =>
            {
                DataGridView days = Controls(form).OfType<DataGridView>().Single();
                // Collects every non-empty cell after the first row, as "row,column value".
                shown = string.Join(";", days.Rows.Cast<DataGridViewRow>().Skip(1).SelectMany(row => row.Cells.Cast<DataGridViewCell>())
                    .Where(cell => Convert.ToString(cell.Value).Length > 0).Select(cell => cell.RowIndex + "," + cell.ColumnIndex + " " + cell.Value));
                form.Close();
            });

            Popup("popup_SchedulerView");

            // Exactly one cell is filled: row 10, column 2, which is the third weekday when
            // counting from column 0.
            Assert.Equal("10,2 09:30 Open", shown);
            Assert.Empty(unexpected);
        }

        /// <summary>
        /// Three events of the panel: two in 2020 and one in 2021, in areas 1 and 2, from user 1.
        /// </summary>
        private void AddEvents()
        {
            // Counters 1 to 3. The middle event has event id 2 and area 2; the other two have id 1
            // and area 1.
            Sql("INSERT INTO EVENT_LOG (ID_PANEL, COUNTER, TIMESTAMP, EVENT_ID, SRC_OBJECT, SRC_ID, CATEGORY, AREA_INDEX) " +
                "SELECT ID_PANEL, 1, '2020-01-10 10:00:00', 1, 6, 1, 1, 1 FROM PANELS UNION ALL " +
                "SELECT ID_PANEL, 2, '2020-06-01 10:00:00', 2, 6, 1, 2, 2 FROM PANELS UNION ALL " +
                "SELECT ID_PANEL, 3, '2021-01-01 10:00:00', 1, 6, 1, 1, 1 FROM PANELS");
        }

        /// <summary>
        /// The day, type and area of the events the log shows, as it shows them.
        /// </summary>
        private static string Events(ListView log)
        {
            // The item text is the time, sub item 2 the type and sub item 1 the area, e.g. "...
            // Tamper alarm 2".
            return string.Join(",", Enumerable.Range(0, log.VirtualListSize).Select(i => log.Items[i]).Select(item =>
                DateTime.Parse(item.Text).ToString("yyyy-MM-dd") + " " + item.SubItems[2].Text + " " + item.SubItems[1].Text));
        }

        /// <summary>
        /// The day numbers a row of the scheduler shows once painted.
        /// </summary>
        private static string Days(DataGridViewRow row)
        {
            // Refreshed first so the cells have been painted before they are read; empty cells are
            // dropped.
            row.DataGridView.Refresh();
            return string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => Convert.ToString(cell.Value)).Where(text => text.Length > 0));
        }

        /// <summary>
        /// Adds the users of the given range through New, as the user does in the dialog.
        /// </summary>
        private void AddUsers(ListView users, int from, int to)
        {
            // Queued before the click, because the click opens the dialog modally.
            Answer<AddNewRecord>(form =>
            {
                Find<RadioButton>(form, "rangeRadio").Checked = true;
                Find<NumericUpDown>(form, "fromNumber").Value = from;
                Find<NumericUpDown>(form, "toNumber").Value = to;
                Find<Button>(form, "okBtn").PerformClick();
            });
            Click(users, "cmiNew");
        }

        /// <summary>
        /// The numbers of the users the list shows, as it shows them.
        /// </summary>
        internal static string Shown(ListView list)
        {
            // Items are fetched by index up to VirtualListSize, as the list is virtual.
            return string.Join(",", Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].Text));
        }

        /// <summary>
        /// The users' PINs in number order, decrypted.
        /// </summary>
        private string[] Pins()
        {
            var pins = new List<string>();
            // Returns the hex of each stored pin, comma-joined in index order; the result is null
            // when no user has a pin, hence the ?? "".
            string hex = (string)Sql("SELECT group_concat(pin) FROM (SELECT hex(USER_PIN) AS pin FROM PANELUSERS WHERE USER_PIN IS NOT NULL ORDER BY ID_INDEX)");
            // Each pair of hex digits becomes one byte, e.g. "0A1F" gives 0x0A and 0x1F; the
            // decrypted text has its trailing NULs trimmed.
            foreach (string pin in (hex ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                pins.Add(DL500.Utilities.EncryptDecrypt.DecryptData(Enumerable.Range(0, pin.Length / 2).Select(i => Convert.ToByte(pin.Substring(i * 2, 2), 16)).ToArray()).TrimEnd('\0'));
            return pins.ToArray();
        }

        private static ToolStripTextBox[] TextBoxes(ToolStrip strip)
        {
            return strip.Items.OfType<ToolStripTextBox>().ToArray();
        }

        private static ToolStripButton Button(ToolStrip strip, string shortcut)
        {
            return strip.Items.OfType<ToolStripButton>().Single(button => (string)button.Tag == shortcut);
        }

        /// <summary>
        /// Opens the list's context menu and clicks the item of the given action.
        /// </summary>
        internal static void Click(ListView list, string action)
        {
            // Fails unless the action is enabled, just as a user can only click an enabled item.
            Assert.Contains(action, Enabled(list));
            // Items are matched by Tag, not by text; DoEvents then runs pending window messages
            // before the test goes on.
            list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(entry => (string)entry.Tag == action).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Opens and closes the list's context menu; gives the actions it offered enabled.
        /// </summary>
        private static string[] Enabled(ListView list)
        {
            ContextMenuStrip menu = list.ContextMenuStrip;
            // The menu is shown at a point inside the list and closed at once; the enabled states
            // are read after that.
            menu.Show(list, 5, 5);
            menu.Close();
            return menu.Items.Cast<ToolStripItem>().Where(item => item.Enabled).Select(item => (string)item.Tag).ToArray();
        }

        /// <summary>
        /// A file name in the temp folder, deleted at the end.
        /// </summary>
        private string Temp(string extension)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            files.Add(file);
            return file;
        }

        /// <summary>
        /// Answers the next file dialog: types the file name and clicks its Save or Open button.
        /// </summary>
        private void AnswerFile(string file)
        {
            answers.Enqueue(form =>
            {
                // The form on top is the dialog's window, and its private owner field leads to the
                // FileDialog. That dialog's private name box is filled in and its Save/Open button
                // clicked.
                FileDialog dialog = (FileDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = file;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
            });
        }

        private static object Field(object owner, string name)
        {
            // Fields are looked up on FileDialog itself, so save and open dialogs both work.
            return typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The dialog on top, if any.
        /// </summary>
        protected override IEnumerable<Form> Dialogs()
        {
            // Gives only the newest visible modal form, leaving out the splash form.
            return Application.OpenForms.Cast<Form>().Where(open => open.Modal && open.Visible && !(open is SplashForm)).Reverse().Take(1);
        }

        private object Sql(string sql)
        {
            return HostJobTests.Sql(database, sql);
        }
    }
}
