/*
 * These tests drive the main window against a panel whose state is given as XML to
 * OnlineSystem.Run, which passes the running system to the test body. Each test first brings the
 * panel online, or creates it, and then finds WinForms controls by walking the window's control
 * tree with the Controls and Find helpers. Anything filled in later from panel replies is wrapped
 * in ControlFixture.Until and its result asserted. Anything set synchronously is asserted at once.
 * Page is shared by both classes: it shows the window and selects a left-hand tab by the id kept
 * in the tab's Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DL500.CommandControl;
using DL500.Utilities;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Online
{
    /// <summary>
    /// The window's Control tab, opened as the user opens it, on a panel added online from the
    /// panel stand-in.
    /// </summary>
    public class ControlTabTests
    {
        [Fact]
        public void ControlTabOpensOnZonesListedAsItsFilterShowsTheCalendarAsAnLedAndEachDevicesNamesInFull()
        {
            // The panel state carries one status entry flagged ACTIVE, which the window is
            // expected to show as an LED tagged "ACTIVE".
            OnlineSystem.Run("<panel serial='0000000ABCDE'><status type='20' index='1' flags='ACTIVE'/></panel>", system =>
            {
                // The panel is added online before its page is opened, so the Control tab loads
                // from a connected panel.
                system.AddOnline();
                // A new user: no column layout saved by an earlier run.
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "columnsOrder.bin"));
                TabPage page = Page(system, "commandControl");
                // LEDLabel's private static ledOn image is read by reflection. Image has no
                // equality operator, so the check below is true only when the label holds this
                // exact object.
                object ledOn = typeof(LEDLabel).GetField("ledOn", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                LEDLabel calendar = null;
                // The lambda assigns calendar on each poll, so once Until succeeds it holds the
                // matched label. SingleOrDefault throws if two LEDs carry the same tag.
                Assert.True(ControlFixture.Until(() => (calendar = Controls(page.FindForm()).OfType<LEDLabel>().SingleOrDefault(led => (string)led.Tag == "ACTIVE")) != null
                    && calendar.Image == ledOn));
                // The device selector has no looked-up name, so it is picked as the one strip
                // combo that lists "Users".
                ToolStripComboBox devices = Controls(page.FindForm()).OfType<ToolStrip>().SelectMany(strip => strip.Items.OfType<ToolStripComboBox>())
                    .Single(combo => combo.Items.Cast<object>().Any(item => item.ToString() == "Users"));
                DataGridView grid = Controls(page.FindForm()).OfType<DataGridView>().Single(view => view.Columns.Contains("devName"));

                ToolStripComboBox method = Controls(page.FindForm()).OfType<ToolStrip>().Select(strip => strip.Items["filterMethod"]).OfType<ToolStripComboBox>().Single();

                Assert.Equal("Zones", devices.SelectedItem.ToString());
                Assert.True(grid.Columns.Contains("ISOLATED"));
                // The filter shown lists the configured zones, and the template synchronised has none.
                Assert.Equal("Configured", method.SelectedItem.ToString());
                Assert.Equal(0, grid.RowCount);
                // Users (one named row) after DGPs (none): the name column fits the name as the grid is made.
                devices.SelectedItem = devices.Items.Cast<object>().Single(item => item.ToString() == "DGPs");
                devices.SelectedItem = devices.Items.Cast<object>().Single(item => item.ToString() == "Users");
                Assert.Equal("1. Installer", grid.Rows[0].Cells["devName"].Value);
                // The name column must be at least as wide as the cell's preferred width, so "1.
                // Installer" is not cut off.
                Assert.True(grid.Columns["devName"].Width >= grid.Rows[0].Cells["devName"].PreferredSize.Width);
                // Both sides are typed object, so != compares references. The assertion waits
                // until column 1 holds a value other than its NullValue, which only arrives from
                // the panel later.
                Assert.True(ControlFixture.Until(() => grid.Rows[0].Cells[1].Value != grid.Columns[1].DefaultCellStyle.NullValue));
            });
        }

        [Fact]
        public void ARangeTypedInTheFromAndToBoxesListsOnlyThoseRows()
        {
            OnlineSystem.Run("<panel serial='0000000ABCDE'/>", system =>
            {
                system.AddOnline();
                // Zones the panel has (the template synchronised has none), zone 4 active.
                system.RestartPanel(state => state.Replace("</panel>", "<block kind='0'><record index='3' stamp='1'/><record index='4' stamp='1'/><record index='5' stamp='1'/></block>"
                    + "<status type='0' index='4' flags='ACTIVE'/></panel>"));
                Form window = Page(system, "commandControl").FindForm();
                // Statuses are asked for once the panel's time is shown.
                Assert.True(ControlFixture.Until(() => Controls(window).OfType<TextBox>().Any(box => box.Name == "dateTimeTextBox" && box.Text.Length > 0)));
                DataGridView grid = Controls(window).OfType<DataGridView>().Single(view => view.Columns.Contains("devName"));
                // The strip is found by holding an item keyed "fromTextBox"; filterMethod and the
                // range boxes are then read by key from it.
                ToolStrip strip = Controls(window).OfType<ToolStrip>().Single(tools => tools.Items.ContainsKey("fromTextBox"));
                ToolStripComboBox method = (ToolStripComboBox)strip.Items["filterMethod"];
                ToolStripTextBox[] range = { (ToolStripTextBox)strip.Items["fromTextBox"], (ToolStripTextBox)strip.Items["toTextBox"] };

                // "Selected" is the filter method that uses the from and to boxes.
                method.SelectedItem = method.Items.Cast<object>().Single(item => item.ToString() == "Selected");
                range[0].Text = "3";
                range[1].Text = "5";
                // The button key is used exactly as the window names it.
                strip.Items["startFiltrtingBtn"].PerformClick();

                Assert.All(range, box => Assert.InRange(box.Control.Width, 30, 200));
                // Rows must be exactly indexes 3, 4 and 5, in that order, each labelled "N. Panel
                // - ".
                Assert.Equal(new[] { "3. Panel - ", "4. Panel - ", "5. Panel - " }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells["devName"].Value));
                // Row 1 is index 4, the only active one, so its ACTIVE cell should end up a
                // different object from row 0's once statuses load.
                Assert.True(ControlFixture.Until(() => grid.Rows[1].Cells["ACTIVE"].Value != grid.Rows[0].Cells["ACTIVE"].Value));
            });
        }

        [Fact]
        public void WalkTestDialogIsDisposedOnceClosed()
        {
            OnlineSystem.Run("<panel serial='0000000ABCDE'/>", system =>
            {
                system.AddOnline();
                Form window = Page(system, "commandControl").FindForm();
                Assert.True(ControlFixture.Until(() => Controls(window).OfType<TextBox>().Any(box => box.Name == "dateTimeTextBox" && box.Text.Length > 0)));
                AreaWalkTestDlg shown = null;
                // A WinForms Timer ticks only while messages are pumped. The test therefore relies
                // on the click handler running a message loop while the dialog is open, so the 100
                // ms tick can close it before Invoke returns.
                using (var closer = new Timer { Interval = 100 })
                {
                    closer.Tick += delegate
                    {
                        // Ticks before the dialog exists or becomes visible do nothing.
                        AreaWalkTestDlg dialog = Application.OpenForms.OfType<AreaWalkTestDlg>().FirstOrDefault();
                        if (dialog != null && dialog.Visible)
                            (shown = dialog).Close();
                    };
                    closer.Start();

                    // The handler is private, so it is invoked by reflection on the window's
                    // single CommandControl, with a null sender.
                    typeof(DL500.CommandControl.CommandControl).GetMethod("tsmiWalkTest_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(Controls(window).OfType<DL500.CommandControl.CommandControl>().Single(), new object[] { null, EventArgs.Empty });
                }

                // If the dialog never appeared, shown stays null and this line throws instead of
                // failing the assertion.
                Assert.True(shown.IsDisposed);
            });
        }

        /// <summary>
        /// Shows the window and selects its left-hand page of the given id, as a click on its tab does.
        /// </summary>
        internal static TabPage Page(OnlineSystem system, string id)
        {
            Form window = (Form)system.Editor;
            window.Show();
            TabControl tabs = Find<TabControl>(window, "treeTabControl");
            // Single throws if no tab, or more than one, has this id as its Tag.
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => (string)page.Tag == id);
            return tabs.SelectedTab;
        }
    }

    /// <summary>
    /// The panel stand-in's own events (a zone isolated through command and control) read into
    /// the database and shown in the window's event log.
    /// </summary>
    public class StandInEventTests
    {
        [Fact]
        public void ZoneIsolatedShowsInTheEventLogWithItsTypeAndCategory()
        {
            // The panel state has model ATS1000A and one record at index 1, which is the index
            // isolated below.
            OnlineSystem.Run("<panel model='ATS1000A'><block kind='0'><record index='1' stamp='1'/></block></panel>", system =>
            {
                system.Editor.CreatePanel();
                // Command and control is started on panel 1 before BeginControl, and stopped
                // before the log is read.
                system.Control.StartCommandAndControl(1, new RecordingObserver());
                // The using block disposes the control handle before command and control is
                // stopped.
                using (var control = system.Control.BeginControl<IControlZone>(1, "UGP_ISOLATE"))
                    Assert.True(control.Isolate(1));
                system.Control.StopCommandAndControl(1);
                system.Control.ReadLogEvents(1, system);

                ListView log = Controls(ControlTabTests.Page(system, "eventLog")).OfType<ListView>().Single();

                // The list is virtual, so its size is the event count: exactly one event.
                Assert.Equal(1, log.VirtualListSize);
                // Subitem 2 holds the event type text and subitem 6 its category.
                Assert.Equal("Zone isolated", log.Items[0].SubItems[2].Text);
                Assert.Equal("Information", log.Items[0].SubItems[6].Text);
            });
        }
    }
}
