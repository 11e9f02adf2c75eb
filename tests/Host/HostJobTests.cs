/*
 * Drives the host API's offline jobs on a throwaway database. Each test creates systems and opens
 * editors to add or convert panels. It then checks the result through the API's own browser and
 * enumerators or by querying the file directly. Each test instance owns one temp database, deleted
 * in Dispose. Panel-template backups written to the documents folder during a conversion are
 * removed by comparing the file list before and after. Message boxes a conversion opens are closed
 * by a one-minute guard, so a stuck dialog fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DL500.Api;
using DL500.DB;
using DL500.DB.SqlServerCE;
using DL500.Tests.Database;
using DL500.Utilities.Configuration;
using Xunit;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The offline jobs of the host example (Host/), made as it makes them: through the real
    /// DL500Api, on a database file in the temp folder that CreateSystem creates.
    /// </summary>
    public class HostJobTests : IDisposable
    {
        private readonly IDL500Api api = new DL500GUI.Api.DL500Api();
        private readonly TempDatabase database = new TempDatabase();

        public void Dispose()
        {
            database.Dispose();
        }

        [Fact]
        public void TwoSystemsAreBrowsedWithTheirPanelsAndDeletingOneKeepsTheOther()
        {
            // There are two systems on one file, and each gets one panel whose index is 1 within
            // its own system.
            api.CreateSystem(database.Path, null, 1, "first");
            api.CreateSystem(database.Path, null, 2, "second");
            Assert.Equal(1, AddPanel(1));
            Assert.Equal(1, AddPanel(2));
            Assert.Equal("1 first [1]; 2 second [1]", Browse());

            api.DeleteSystem(database.Path, null, 2);

            // System 2 and its panel are gone, while system 1 keeps its name and its panel.
            Assert.Equal("1 first [1]", Browse());
        }

        [Fact]
        public void EverySecurityItemIsTheItemOfAListedGroup()
        {
            // Group ids are collected first so every item can be checked against the full list.
            var groups = new List<string>();
            ISecurityMenuGroupsEnumerator groupList = api.EnumSecurityMenuGroups();
            while (groupList.MoveNext())
                groups.Add(groupList.Current.GroupId);
            var items = new List<ISecurityMenuItem>();
            ISecurityMenuItemsEnumerator itemList = api.EnumSecurityMenuItems();
            while (itemList.MoveNext())
                items.Add(itemList.Current);

            Assert.Contains("ZonesDev", groups);
            Assert.Contains(items, item => item.Id == "cmiEdit.ZonesDev");
            Assert.All(items, item => Assert.Contains(item.GroupId, groups));
            // An item id is its own name followed by a dot and its group id, as in
            // cmiEdit.ZonesDev.
            Assert.All(items, item => Assert.EndsWith("." + item.GroupId, item.Id));
        }

        [Fact]
        public void CreatePanelTakesTheFreeIndexUntilTheSystemIsFull()
        {
            api.CreateSystem(database.Path, null, 1, "first");

            Assert.Equal(1, AddPanel(1));
            // A second panel in a system limited to one is refused with -1, and the system is left
            // unchanged.
            Assert.Equal(-1, AddPanel(1));
            Assert.Equal("1 first [1]", Browse());
        }

        [Fact]
        public void ConvertKeepsTheProgrammingUnderTheGivenFirmware()
        {
            api.CreateSystem(database.Path, null, 1, "first");
            IDBEditor editor = api.OpenSystem(database.Path, null, 1);
            string[] backups = Backups();
            string firmware;
            try
            {
                editor.ActivateSystem(null);
                Assert.Equal(1, editor.CreatePanel());
                // The target firmware is the latest of the model the new panel got, read before
                // the row is changed.
                firmware = PanelModelData.ValueOf((string)Sql(database, "SELECT ID_MODEL FROM PANELS")).LatestFirmware;
                // The panel gets a name and a different firmware string, so the conversion has one
                // value to keep and one to change.
                Sql(database, "UPDATE PANELS SET ID_NAME='north', ID_FIRMWARE='PR_021.021.0001'");

                // A conversion that stalls in a message box is cut off after a minute and fails
                // here instead of hanging.
                bool timedOut = RunGuarded(() => editor.Convert(1, firmware));

                Assert.False(timedOut);
            }
            finally
            {
                editor.Close();
                // Only backups that appeared during this test are deleted; files already in the
                // folder are left alone.
                foreach (string backup in Backups().Except(backups))
                    File.Delete(backup);
            }
            // This is read after the editor is closed: the name survives and the firmware is the
            // target one.
            Assert.Equal("north " + firmware, Sql(database, "SELECT ID_NAME || ' ' || ID_FIRMWARE FROM PANELS"));
        }

        [Fact]
        public void ConvertTakesThePanelGivenAndNotTheOneTheWindowShows()
        {
            api.CreateSystem(database.Path, null, 1, "first");
            IDBEditor editor = api.OpenSystem(database.Path, null, 1);
            // The window makes one panel a system; a database may hold more.
            DL500GUI.Reflection.GlobalData.maxPanelNumber = 2;
            try
            {
                editor.CreatePanel();
                editor.CreatePanel();
            }
            finally
            {
                DL500GUI.Reflection.GlobalData.maxPanelNumber = 1;
            }
            editor.Close();
            // Panel 2 is made a different model with another firmware string while the editor is
            // closed.
            Sql(database, "UPDATE PANELS SET ID_MODEL='ATS2000A', ID_FIRMWARE='PR_021.021.0001' WHERE ID_INDEX = 2");
            editor = api.OpenSystem(database.Path, null, 1);
            string[] backups = Backups();
            try
            {
                editor.ActivateSystem(null);

                Assert.False(RunGuarded(() => editor.Convert(2, PanelModelData.ValueOf("ATS2000A").LatestFirmware)));
            }
            finally
            {
                editor.Close();
                foreach (string backup in Backups().Except(backups))
                    File.Delete(backup);
            }
            // Panel 1 keeps its model, so only the panel given by index was converted; the inner
            // ORDER BY fixes the order that group_concat joins in.
            Assert.Equal("1 ATS1000A, 2 ATS2000A", Sql(database, "SELECT group_concat(ID_INDEX || ' ' || ID_MODEL, ', ') FROM (SELECT * FROM PANELS ORDER BY ID_INDEX)"));
        }

        [Theory]
        [InlineData("User groups", "1. Panel, User groups, 1. Installer, 2. Master")]
        [InlineData("zon*", "1. Panel, Zones")]
        [InlineData("", "1. Panel, Zones, Areas, User groups, 1. Installer, 2. Master, DGPs")]
        public void TreeFilterKeepsTheMatchingDevicesAndAnEmptyFilterShowsAll(string filter, string shown)
        {
            api.CreateSystem(database.Path, null, 1, "first");
            IDBEditor editor = api.OpenSystem(database.Path, null, 1);
            try
            {
                editor.CreatePanel();
                Control window = (Control)editor;
                TreeView tree = Controls(window).OfType<TreeView>().Single();
                // The filter box sits in a tool strip under the tree's grandparent.
                ToolStripTextBox filterBox = Controls(tree.Parent.Parent).OfType<ToolStrip>().SelectMany(strip => strip.Items.OfType<ToolStripTextBox>()).Single();

                // Setting Text to its current value raises no TextChanged, so the box first gets
                // another text; that way every filter, the empty one included, is a change.
                filterBox.Text = "Areas";
                filterBox.Text = filter;

                // StartsWith is used because nodes after the listed ones are not part of the
                // check.
                Assert.StartsWith(shown, string.Join(", ", Nodes(tree.Nodes)));
            }
            finally
            {
                editor.Close();
            }
        }

        internal static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first, each control before its children, with the parent itself included.
            yield return parent;
            foreach (Control child in parent.Controls)
                foreach (Control control in Controls(child))
                    yield return control;
        }

        internal static IEnumerable<string> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // Pre-order: a node's text, then its whole subtree, then its next sibling.
                yield return node.Text;
                foreach (string child in Nodes(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>
        /// Returns what CreatePanel returns: the new index, or -1 when the system is full, as the
        /// tests above expect. The editor is closed even if the call throws.
        /// </summary>
        private int AddPanel(int system)
        {
            IDBEditor editor = api.OpenSystem(database.Path, null, system);
            try
            {
                return editor.CreatePanel();
            }
            finally
            {
                editor.Close();
            }
        }

        private string Browse()
        {
            var systems = new List<string>();
            IDBBrowser browser = api.Browse(database.Path, null);
            try
            {
                ISystemsEnumerator systemList = browser.EnumSystems();
                while (systemList.MoveNext())
                {
                    var panels = new List<int>();
                    IPanelsEnumerator panelList = systemList.Current.EnumPanels();
                    while (panelList.MoveNext())
                        panels.Add(panelList.Current.Index);
                    // One entry per system in the form "index name [panel indexes]", e.g. "1 first
                    // [1]"; systems are joined with "; ".
                    systems.Add(string.Format("{0} {1} [{2}]", systemList.Current.Index, systemList.Current.Name, string.Join(",", panels)));
                }
            }
            finally
            {
                browser.Close();
            }
            return string.Join("; ", systems);
        }

        internal static object Sql(TempDatabase database, string sql)
        {
            // Each query opens and closes its own provider, so nothing stays open between queries.
            DBProvider provider = database.Open(DBCreationDisposition.OpenExisting);
            try
            {
                return TempDatabase.Scalar(provider, sql);
            }
            finally
            {
                provider.Close();
            }
        }

        /// <summary>
        /// The backups that a conversion writes to the documents folder.
        /// </summary>
        internal static string[] Backups()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // An empty list is returned when the documents folder is missing, so the before/after
            // comparison still works.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "PanelTemplate*.dtl") : new string[0];
        }

        /// <summary>
        /// Runs a job that reports its errors in a message box; a box still open after a minute is
        /// closed and the job counts as timed out.
        /// </summary>
        private static bool RunGuarded(Action job)
        {
            bool timedOut = false;
            // A Windows Forms timer ticks on this thread's message loop, so it can only fire while
            // the job pumps messages, as a modal message box does.
            using (var guard = new Timer { Interval = 60000 })
            {
                guard.Tick += (s, e) =>
                {
                    timedOut = true;
                    // The forms are copied to an array first because closing a form changes the
                    // OpenForms collection.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        form.Close();
                };
                guard.Start();
                // Leaving the using block disposes and stops the timer once the job returns, so it
                // cannot fire during a later test.
                job();
            }
            return timedOut;
        }
    }
}
