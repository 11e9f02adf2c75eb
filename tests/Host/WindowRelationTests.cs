/*
 * Drives the main window's programming grid end to end. Each test seeds rows with raw SQL against
 * the temp database, selects a record in a left-hand page, and queues answers for the dialogs that
 * the grid's property editors open. It then runs the editor through EditWithEditor and checks the
 * relation rows read back by SQL as well as the text the grid shows. The conversion tests run
 * ConvertToTheLatestFirmware and then re-read the links by joining names, so they pass only if
 * converted records still point at the same named records. Dialogs narrows the base timer to the
 * topmost modal form that is not a ProgressDialog, so queued answers are used one dialog per tick
 * in order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DL500.Utilities.Configuration;
using DL500GUI;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The related lists and functions of the programming grid, opened through the real DL500Api
    /// as the host example opens it: a user's groups, a calendar's and an action list's actions,
    /// an action's function. Each is edited with its editor in the grid and read back from the
    /// database.
    /// </summary>
    public class WindowRelationTests : WindowTest
    {
        /// <summary>
        /// CreatePanel adds the panel that every seeding INSERT ... SELECT ... FROM PANELS selects
        /// from, giving one row per panel. Show starts the dialog timer before the window appears,
        /// so a dialog raised while it loads is answered or noted.
        /// </summary>
        public WindowRelationTests()
        {
            editor.CreatePanel();
            Show();
        }

        [Fact]
        public void AUserIsPutInTheGroupChosenInItsGridBesidesTheGroupItHas()
        {
            // Links users to the Installer group through a cross join of PANELUSERS and
            // USER_GROUPS filtered by name; the expected result below shows user 1 as the only
            // user, already in Installer.
            Sql(database, "INSERT INTO UsersUsersGroups (ID_PANELUSER, ID_USER_GROUP) SELECT u.ID_PANELUSER, g.ID_USER_GROUP FROM PANELUSERS u, USER_GROUPS g WHERE g.UGA_NAME = 'Installer'");
            ListView users = Page<ListView>("userTree");
            // The grid shows the selected user's properties, and GridItem looks them up in the
            // window's first PropertyGrid, so the selection must come before EditWithEditor.
            users.SelectedIndices.Add(0);
            // Queued before the editor runs, because EditValue shows the selection dialog modally
            // and only returns once the timer has answered it.
            Answer<UISelectRelatedItems>(form => Choose(form, "Master"));

            EditWithEditor("UserGroups");

            // An empty queue proves the queued dialog was shown, and an empty unexpected list
            // proves no other dialog was closed.
            AssertDialogsAnswered();
            // group_concat joins every link row as "index name"; both groups must be present, so
            // the edit added Master without dropping Installer.
            Assert.Equal("1 Installer,1 Master", Sql(database, "SELECT group_concat(u.ID_INDEX || ' ' || g.UGA_NAME) FROM UsersUsersGroups x JOIN PANELUSERS u ON u.ID_PANELUSER = x.ID_PANELUSER JOIN USER_GROUPS g ON g.ID_USER_GROUP = x.ID_USER_GROUP"));
            Assert.Equal("1- Installer  2- Master", GridItem("UserGroups").Value.ToString().Trim());
        }

        /// <summary>
        /// Each row gives the tree folder, the grid property, the label of the category holding
        /// that property (empty for the action list's Actions), the query of its relation table,
        /// the expected row and the grid text. For example, TuActions gives calendar 1, weekday 2,
        /// action 2, while SunActionLists stores weekday 7 for Sunday.
        /// </summary>
        [Theory]
        [InlineData("Calendars", "TuActions", "Tuesday", "SELECT ID_CALENDAR || ' ' || WEEKDAY || ' ' || ID_ACTION FROM REL_CALENDAR_ACTION", "1 2 2", "2- Close")]
        [InlineData("Calendars", "SunActionLists", "Sunday", "SELECT ID_CALENDAR || ' ' || WEEKDAY || ' ' || ID_LIST FROM REL_CALENDAR_ACTION_LIST", "1 7 1", "1- Night")]
        [InlineData("Action lists", "Actions", "", "SELECT ID_LIST || ' ' || ID_ACTION FROM REL_LIST_ACTION", "1 2", "2- Close")]
        public void ARelationListChosenInTheGridIsStoredUnderItsDay(string folder, string property, string day, string stored, string rows, string shown)
        {
            // The expected rows assume that Week and Night get identity 1 and Close gets identity
            // 2.
            Sql(database, "INSERT INTO CALENDARS (ID_PANEL, ID_INDEX, CALENDAR_NAME, START_DAY, STOP_DAY, START_MONTH, STOP_MONTH, ACTIVE) SELECT ID_PANEL, 1, 'Week', 1, 31, 1, 12, 1 FROM PANELS");
            Sql(database, "INSERT INTO ACTIONS (ID_PANEL, ID_INDEX, ACTION_NAME, ACTIVATION, START_TIME) SELECT ID_PANEL, 1, 'Open', 1, 570 FROM PANELS UNION ALL SELECT ID_PANEL, 2, 'Close', 1, 1080 FROM PANELS");
            Sql(database, "INSERT INTO ACTION_LISTS (ID_PANEL, ID_INDEX, LIST_NAME, ACTIVATION) SELECT ID_PANEL, 1, 'Night', 0 FROM PANELS");
            // Reloads the tree from the database, so that rows inserted behind the window's back
            // appear as nodes before one is selected.
            editor.RefreshEditor();
            TreeViewMS tree = Page<TreeViewMS>("programmingTree");
            tree.SelectedNode = Node(tree, "Calendar", folder).Nodes[0];
            // Substring(3) drops the "n- " prefix: "2- Close" gives "Close" and "1- Night" gives
            // "Night", which Choose matches as a suffix.
            Answer<UISelectRelatedItems>(form => Choose(form, shown.Substring(3)));

            EditWithEditor(property);

            AssertDialogsAnswered();
            Assert.Equal(rows, Sql(database, stored));
            // The property must sit under its day's category, for example under Tuesday for
            // TuActions.
            Assert.Equal(day, GridItem(property).Parent.Label);
            Assert.Equal(shown, GridItem(property).Value.ToString().Trim());
        }

        [Fact]
        public void TheFunctionOfANewActionIsStoredShownAgainAndKeptByAConversion()
        {
            // The folder itself is selected, not a record, so that the popup_New handler adds an
            // action under it.
            TreeViewMS tree = Page<TreeViewMS>("programmingTree");
            tree.SelectedNode = Node(tree, "Calendar", "Actions");
            // Queued before Popup invokes the handler by reflection, since the handler shows
            // AddNewRecord modally.
            Answer<AddNewRecord>(form => Click(form, "okBtn"));
            Popup("popup_New");
            // Nodes[0] is the new action, the only one under the folder, since this test seeds no
            // actions.
            tree.SelectedNode = Node(tree, "Calendar", "Actions").Nodes[0];
            string function = null;
            // The combo exists only inside the dialog, so its text is captured in the answer; the
            // grid value is later checked to start with it.
            Answer<CalendarFunctionsForm>(form =>
            {
                ComboBox functions = Find<ComboBox>(form, "functionCombo");
                functions.SelectedIndex = 2;
                function = functions.Text;
                Click(form, "okBtn");
            });

            EditWithEditor("function");

            AssertDialogsAnswered();
            // The row holds relation 1 for the new action, index 1, and FUNCTION_TYPE 2, which
            // matches the SelectedIndex chosen above.
            Assert.Equal("1 1 2", Sql(database, "SELECT ID_RELATION || ' ' || ID_INDEX || ' ' || FUNCTION_TYPE FROM FUNCTIONS"));
            // Selecting the folder and then the record again makes the grid read the action anew,
            // so the check sees the stored function rather than the value just typed.
            tree.SelectedNode = Node(tree, "Calendar", "Actions");
            tree.SelectedNode = Node(tree, "Calendar", "Actions").Nodes[0];
            Assert.StartsWith(function, GridItem("function").Value.ToString());

            // A conversion goes through the panel's template.
            ConvertToTheLatestFirmware();
            Assert.Equal("1 1 2", Sql(database, "SELECT ID_RELATION || ' ' || ID_INDEX || ' ' || FUNCTION_TYPE FROM FUNCTIONS"));
            // The ProgressDialog is skipped by Dialogs; any other dialog raised by the conversion
            // would be listed here.
            Assert.Empty(unexpected);
        }

        [Fact]
        public void TheLinksOfCalendarsExceptionsAndActionListsAreKeptByAConversion()
        {
            Sql(database, "INSERT INTO CALENDARS (ID_PANEL, ID_INDEX, CALENDAR_NAME) SELECT ID_PANEL, 1, 'Week' FROM PANELS");
            Sql(database, "INSERT INTO EXCEPTIONS (ID_PANEL, ID_INDEX, EXCEPTION_NAME) SELECT ID_PANEL, 1, 'Holiday' FROM PANELS");
            Sql(database, "INSERT INTO ACTIONS (ID_PANEL, ID_INDEX, ACTION_NAME) SELECT ID_PANEL, 1, 'Open' FROM PANELS UNION ALL SELECT ID_PANEL, 2, 'Close' FROM PANELS");
            Sql(database, "INSERT INTO ACTION_LISTS (ID_PANEL, ID_INDEX, LIST_NAME) SELECT ID_PANEL, 1, 'Night' FROM PANELS");
            // Identities 1 and 2 are the records just made; after the conversion the links are read by number.
            Sql(database, "INSERT INTO REL_CALENDAR_ACTION (ID_CALENDAR, WEEKDAY, ID_ACTION) VALUES (1, 1, 1)");
            Sql(database, "INSERT INTO REL_CALENDAR_ACTION_LIST (ID_CALENDAR, WEEKDAY, ID_LIST) VALUES (1, 7, 1)");
            // Holiday gets action 2 (Close) and list 1 (Night), and the list Night gets Close, so
            // each of the five link tables has one row.
            Sql(database, "INSERT INTO REL_EXCEPTION_ACTION (ID_EXCEPTION, ID_ACTION) VALUES (1, 2)");
            Sql(database, "INSERT INTO REL_EXCEPTION_ACTION_LIST (ID_EXCEPTION, ID_LIST) VALUES (1, 1)");
            Sql(database, "INSERT INTO REL_LIST_ACTION (ID_LIST, ID_ACTION) VALUES (1, 2)");
            ConvertToTheLatestFirmware();

            // Each branch of the UNION ALL turns one link table into "owner [weekday] target" by
            // joining names. The check holds only if the converted ids still point at the same
            // named records, and the weekdays 1 and 7 must survive unchanged.
            Assert.Equal("Week 1 Open,Week 7 Night,Holiday Close,Holiday Night,Night Close", Sql(database, "SELECT group_concat(link) FROM ("
                + "SELECT c.CALENDAR_NAME || ' ' || r.WEEKDAY || ' ' || a.ACTION_NAME AS link FROM REL_CALENDAR_ACTION r JOIN CALENDARS c ON c.ID_CALENDAR = r.ID_CALENDAR JOIN ACTIONS a ON a.ID_ACTION = r.ID_ACTION"
                + " UNION ALL SELECT c.CALENDAR_NAME || ' ' || r.WEEKDAY || ' ' || l.LIST_NAME FROM REL_CALENDAR_ACTION_LIST r JOIN CALENDARS c ON c.ID_CALENDAR = r.ID_CALENDAR JOIN ACTION_LISTS l ON l.ID_LIST = r.ID_LIST"
                + " UNION ALL SELECT e.EXCEPTION_NAME || ' ' || a.ACTION_NAME FROM REL_EXCEPTION_ACTION r JOIN EXCEPTIONS e ON e.ID_EXCEPTION = r.ID_EXCEPTION JOIN ACTIONS a ON a.ID_ACTION = r.ID_ACTION"
                + " UNION ALL SELECT e.EXCEPTION_NAME || ' ' || l.LIST_NAME FROM REL_EXCEPTION_ACTION_LIST r JOIN EXCEPTIONS e ON e.ID_EXCEPTION = r.ID_EXCEPTION JOIN ACTION_LISTS l ON l.ID_LIST = r.ID_LIST"
                + " UNION ALL SELECT l.LIST_NAME || ' ' || a.ACTION_NAME FROM REL_LIST_ACTION r JOIN ACTION_LISTS l ON l.ID_LIST = r.ID_LIST JOIN ACTIONS a ON a.ID_ACTION = r.ID_ACTION)"));
            Assert.Empty(unexpected);
        }

        /// <summary>
        /// Converts panel 1 to its model's latest firmware, as the window does, and deletes the backup it writes.
        /// </summary>
        private void ConvertToTheLatestFirmware()
        {
            // Activates the system with no application control before Convert is called.
            editor.ActivateSystem(null);
            // Lists the backups that exist beforehand, so that only files written by this
            // conversion are deleted; the finally runs even if Convert throws.
            string[] backups = Backups();
            try
            {
                // Reads the model id of the single row in PANELS as a string, maps it through
                // PanelModelData.ValueOf to its LatestFirmware, and converts panel 1 to that
                // firmware.
                editor.Convert(1, PanelModelData.ValueOf((string)Sql(database, "SELECT ID_MODEL FROM PANELS")).LatestFirmware);
            }
            finally
            {
                foreach (string backup in Backups().Except(backups))
                    File.Delete(backup);
            }
        }

        /// <summary>
        /// Moves the item of the given name to the chosen list and clicks OK, after this answer, so
        /// that a message box the save shows is answered too.
        /// </summary>
        private static void Choose(Form form, string name)
        {
            ListBox records = Find<ListBox>(form, "recordList");
            // Single throws unless exactly one list item ends with the name, so each name must be
            // a unique suffix among the records.
            records.SelectedItem = records.Items.Cast<object>().Single(item => item.ToString().EndsWith(name));
            Click(form, "add");
            // BeginInvoke posts the click to the message loop, so it runs after this answer and
            // this tick of the timer have returned.
            form.BeginInvoke((MethodInvoker)(() => Click(form, "ok")));
        }

        /// <summary>
        /// The dialog on top, if any, but for the progress of a conversion.
        /// </summary>
        protected override IEnumerable<Form> Dialogs()
        {
            // Reverse().Take(1) keeps the last matching form in Application.OpenForms, so nested
            // dialogs are answered from the top down, one per tick.
            return Application.OpenForms.Cast<Form>().Where(open => open.Modal && open.Visible && !(open is ProgressDialog)).Reverse().Take(1);
        }
    }
}
