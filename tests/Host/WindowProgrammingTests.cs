/*
 * Each test starts from a main window holding one new panel, which the constructor creates by
 * clicking the toolstrip's new-record button. Tests work the window by selecting tree nodes,
 * editing property grid items and calling context menu handlers. Answers for the dialogs the
 * window opens are registered with Answer or AnswerBox before the action that opens them. Most
 * tests end with AssertDialogsAnswered. Results are read back from the database with SQL, and from
 * the tree's node texts and image marks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The programming jobs of the main window, opened through the real DL500Api as the host
    /// example opens it, on a database in the temp folder. The window is driven through its own
    /// handlers (toolstrip buttons, context menu handlers, the property grid's change event) and
    /// the results are read back from the database.
    /// </summary>
    public class WindowProgrammingTests : WindowTest
    {
        /// <summary>
        /// The window's only tree. Its node texts are the record number, a dot and the name, as in
        /// 2. Master.
        /// </summary>
        private readonly TreeViewMS tree;

        public WindowProgrammingTests()
        {
            // Shown, not modal: the tree only selects with a handle.
            Show();
            tree = Controls(window).OfType<TreeViewMS>().Single();
            // The new button sits on a toolstrip in the tree's grandparent. Single fails the
            // constructor unless exactly one item has that name.
            ToolStripItem newButton = Controls(tree.Parent.Parent).OfType<ToolStrip>().SelectMany(strip => strip.Items.Cast<ToolStripItem>()).Single(item => item.Name == GlobalData.addNewRecBtnName);
            // This creates the panel every test works on; the first test checks what it contains.
            newButton.PerformClick();
        }

        [Fact]
        public void NewPanelButtonFillsThePanelFromTheBuiltInTemplate()
        {
            AssertDialogsAnswered();
            // The built-in template gives an ATS1000A panel named Panel, with 2 user groups and 84
            // SIA event rows.
            Assert.Equal("ATS1000A Panel 2 84", Sql(database, "SELECT p.ID_MODEL || ' ' || p.ID_NAME || ' ' || (SELECT COUNT(*) FROM USER_GROUPS) || ' ' || (SELECT COUNT(*) FROM SIA_EVENTS) FROM PANELS p"));
            Assert.Equal("1. Panel", tree.Nodes[0].Text);
        }

        [Fact]
        public void EditingAPropertyInTheGridStoresItAndRenamesTheNode()
        {
            // Selecting the node loads its record into the property grid.
            tree.SelectedNode = Node("User groups", "2. Master");

            Edit("UGA_NAME", "Boss");

            AssertDialogsAnswered();
            Assert.Equal("Boss", Sql(database, "SELECT UGA_NAME FROM USER_GROUPS WHERE ID_INDEX = 2"));
            // The node text follows the stored name, so it becomes 2. Boss.
            Assert.Equal("2. Boss", tree.SelectedNode.Text);
        }

        [Fact]
        public void ResetStoresTheDefaultNumberAndTheDefaultNameText()
        {
            tree.SelectedNode = Node("User groups", "2. Master");
            // The name is changed first so that resetting it has something to undo.
            Edit("UGA_NAME", "Boss");
            PropertyGrid grid = Controls(window).OfType<PropertyGrid>().First();

            foreach (string property in new[] { "UGA_TYPE", "UGA_NAME" })
            {
                // Select makes the item the grid's selected property, which is the one
                // ResetSelectedProperty acts on.
                GridItem(property).Select();
                grid.ResetSelectedProperty();
                // Pumping events lets each reset be stored before the next item is selected.
                Application.DoEvents();
            }

            AssertDialogsAnswered();
            Assert.Equal("User group 0", Sql(database, "SELECT UGA_NAME || ' ' || UGA_TYPE FROM USER_GROUPS WHERE ID_INDEX = 2"));
            Assert.Equal(0, GridItem("UGA_TYPE").Value);
            // The default name is User group and the default type is 0; the node text follows the
            // name.
            Assert.Equal("2. User group", tree.SelectedNode.Text);
        }

        [Fact]
        public void AMonthChosenInTheGridIsStoredAndShownAgain()
        {
            tree.SelectedNode = tree.Nodes[0];

            // The month is passed as the property's own enum type, built from the value 5.
            Edit("SYSM_DST1_MTH", Enum.ToObject(GridItem("SYSM_DST1_MTH").PropertyDescriptor.PropertyType, 5));

            // Leaving the panel and selecting it again reloads the grid, so the second check reads
            // the stored month.
            tree.SelectedNode = Node("Zones");
            tree.SelectedNode = tree.Nodes[0];
            AssertDialogsAnswered();
            Assert.Equal(5, Sql(database, "SELECT SYSM_DST1_MTH FROM PANELS"));
            Assert.Equal(5, Convert.ToInt32(GridItem("SYSM_DST1_MTH").Value));
        }

        /// <summary>
        /// An empty name, a name of 44 characters against 32 allowed, and a door access of 2
        /// against a range of 0 to 1 are each refused.
        /// </summary>
        [Theory]
        [InlineData("UGA_NAME", "")]
        [InlineData("UGA_NAME", "A user group name of 44 characters, over 32.")]
        [InlineData("UGN_DOORACCESS", 2)]
        public void AValueOutsideItsBoundsIsNotStored(string property, object value)
        {
            tree.SelectedNode = Node("User groups", "2. Master");

            Edit(property, value);

            AssertDialogsAnswered();
            // Both columns keep Master and 0, whichever property was edited.
            Assert.Equal("Master 0", Sql(database, "SELECT UGA_NAME || ' ' || UGN_DOORACCESS FROM USER_GROUPS WHERE ID_INDEX = 2"));
            Assert.StartsWith("Valid range: 0 - 1", GridItem("UGN_DOORACCESS").PropertyDescriptor.Description);
        }

        /// <summary>
        /// In an empty panel, the first mode makes zone 1 and the position mode makes zone 5. The
        /// range 3 to 6 makes four zones, each named Zone plus its number.
        /// </summary>
        [Theory]
        [InlineData("firstRadio", 0, 0, "1")]
        [InlineData("posRadio", 5, 5, "5")]
        [InlineData("rangeRadio", 3, 6, "3,4,5,6")]
        public void NewAddsTheZonesTheDialogAsksFor(string mode, int from, int to, string zones)
        {
            AddZones(mode, from, to);

            AssertDialogsAnswered();
            Assert.Equal(zones, Sql(database, "SELECT group_concat(ID_INDEX) FROM (SELECT ID_INDEX FROM ZONES ORDER BY ID_INDEX)"));
            Assert.Equal(string.Join(",", zones.Split(',').Select(zone => "Zone " + zone)), Sql(database, "SELECT group_concat(ZNA_NAME) FROM (SELECT ZNA_NAME FROM ZONES ORDER BY ID_INDEX)"));
            // The Zones folder shows one node per zone created.
            Assert.Equal(zones.Split(',').Length, Node("Zones").Nodes.Count);
        }

        [Fact]
        public void NewAtLocationAddsTheCheckedNumbersOfThePanel()
        {
            tree.SelectedNode = Node("Zones");
            Answer<AddNewRecOnLocation>(form =>
            {
                // Checking slots 2 and 3 creates those two zones, and the last one created is left
                // selected.
                Find<CheckBox>(form, "slot2").Checked = true;
                Find<CheckBox>(form, "slot3").Checked = true;
                Click(form, "okBtn");
            });

            Popup("popup_NewOnLocation");

            AssertDialogsAnswered();
            Assert.Equal("2,3", Sql(database, "SELECT group_concat(ID_INDEX) FROM (SELECT ID_INDEX FROM ZONES ORDER BY ID_INDEX)"));
            Assert.Equal("3. Zone 3", tree.SelectedNode.Text);
        }

        [Fact]
        public void DeletingADgpDeletesItsZonesAfterAsking()
        {
            // Zones 15 to 17 exist before the DGP is added with the dialog's default answer.
            AddZones("rangeRadio", 15, 17);
            tree.SelectedNode = Node("DGPs");
            Answer<AddNewRecord>(form => Click(form, "okBtn"));
            Popup("popup_New");
            tree.SelectedNode = Node("DGPs", "1. DGP 1");
            // The delete brings up two message boxes, and both are answered OK.
            AnswerBox(DialogResult.OK);
            AnswerBox(DialogResult.OK);

            Popup("popup_Delete");

            AssertDialogsAnswered();
            // Zone 17 is deleted together with DGP 1, while zones 15 and 16 remain and no DGP is
            // left.
            Assert.Equal("15,16 0", Sql(database, "SELECT group_concat(ID_INDEX) || ' ' || (SELECT COUNT(*) FROM DGPS) FROM (SELECT ID_INDEX FROM ZONES ORDER BY ID_INDEX)"));
            Assert.Equal(0, Node("DGPs").Nodes.Count);
        }

        [Theory]
        [InlineData("popup_New", "1 1")]
        [InlineData("popup_Clear", "0 0")]
        public void AFilterOnAMissingZoneIsMarkedUntilTheZoneIsAddedOrTheFilterCleared(string mend, string zonesAndConditions)
        {
            tree.SelectedNode = Node("Condition filters");
            Answer<AddNewRecord>(form => Click(form, "okBtn"));
            Popup("popup_New");
            Answer<FilterDlg>(form =>
            {
                ComboBox source = Controls(form).OfType<ComboBox>().First();
                // The filter's first source is set to the name of FilterEventSources value 1, with
                // object number 3, a zone that does not exist yet.
                source.SelectedIndex = source.FindStringExact(Enum.GetName(((SystemExplorer)window).mCurrentTypeMaker.GetDefType("FilterEventSources"), 1));
                Controls(form).OfType<NumericUpDown>().First().Text = "3";
                Click(form, "okBtn");
            });

            // The FilterDlg answer registered above is used when FLT_LOGIC's editor opens.
            EditWithEditor("FLT_LOGIC");

            AssertDialogsAnswered();
            Assert.Equal("1 3", Sql(database, "SELECT FLT_EV_SRC_CLASS1 || ' ' || FLT_EV_OBJ_NO1 FROM CONDITION_FILTERS"));
            // The filter on the missing zone 3 is marked with the BulletWarning image.
            Assert.Equal("BulletWarning", Mark(Node("Condition filters").Nodes[0]));

            // Adding zone 3 gives one zone and keeps the condition. Clearing, after its
            // confirmation box, removes the condition source, so COUNT gives 0. Either way the
            // warning mark gives way to BulletUnsync.
            if (mend == "popup_New")
            {
                AddZones("posRadio", 3, 3);
            }
            else
            {
                AnswerBox(DialogResult.OK);
                Popup(mend);
            }

            AssertDialogsAnswered();
            Assert.Equal(zonesAndConditions, Sql(database, "SELECT (SELECT COUNT(*) FROM ZONES) || ' ' || COUNT(FLT_EV_SRC_CLASS1) FROM CONDITION_FILTERS"));
            Assert.Equal("BulletUnsync", Mark(Node("Condition filters").Nodes[0]));
        }

        [Fact]
        public void ActionsSelectorOfACalendarShowsItsButtonsAtTheirSize()
        {
            tree.SelectedNode = Node("Calendar", "Calendars");
            Answer<AddNewRecord>(form => Click(form, "okBtn"));
            Popup("popup_New");
            // Selecting the new calendar puts its MonActions item into the grid.
            tree.SelectedNode = Node("Calendar", "Calendars").Nodes[0];
            string buttons = null;
            Answer<UISelectRelatedItems>(form =>
            {
                buttons = string.Join(" ", new[] { "ok", "cancel" }.Select(name => Find<Button>(form, name)).Select(button => button.Text + " " + button.Size));
                Click(form, "cancel");
            });
            // The item's own editor is called directly, with the grid item serving as both its
            // context and its service provider. The related-items dialog it opens is answered
            // above.
            GridItem item = GridItem("MonActions");

            ((UITypeEditor)item.PropertyDescriptor.GetEditor(typeof(UITypeEditor))).EditValue((ITypeDescriptorContext)item, (IServiceProvider)item, item.Value);

            // Mono draws a button's text only where it fits: scaled down to 66 x 20, they showed none.
            Assert.Equal("OK {Width=75, Height=23} Cancel {Width=75, Height=23}", buttons);
            AssertDialogsAnswered();
        }

        [Theory]
        [InlineData(2, 1, "1 1 1234 1 2 3 4;2 1 1234 1 2 3 4")]
        [InlineData(1, 2, "1 1 1234 1 2 3 4")]
        public void AFobCopiedFromA1235DgpIsPastedOnAnotherDgpButNotTwiceOnItsOwn(int dgp, int slot, string fobs)
        {
            // Two 1235 DGPs as the panel gave them, the first with a fob.
            for (int index = 1; index <= 2; index++)
            {
                // The DGP rows and their WDGP_GENERAL rows go in by SQL; the first DGP also gets
                // fob 1 with sensor 1234.
                Sql(database, "INSERT INTO DGPS (ID_PANEL, ID_INDEX, DGPA_NAME, DGP_TYPE) SELECT ID_PANEL, " + index + ", 'DGP " + index + "', 3 FROM PANELS");
                Sql(database, "INSERT INTO WDGP_GENERAL (ID_DGP, DGP_MODE, BACK_TAMPER, LONG_SUPERVISION) SELECT ID_DGP, 0, 0, 0 FROM DGPS WHERE ID_INDEX = " + index);
            }
            Sql(database, "INSERT INTO WDGP_FOB (ID_DGP, ID_INDEX, SENSOR_TYPE, SENSOR_ID, BS1_TYPE, BS1_VALUE, BS2_TYPE, BS2_VALUE) SELECT ID_DGP, 1, 1, 1234, 1, 2, 3, 4 FROM DGPS WHERE ID_INDEX = 1");
            // The rows were written behind the editor's back, so it must be refreshed before the
            // tree shows them.
            editor.RefreshEditor();
            tree.SelectedNode = Node("DGPs", "1. DGP 1");
            // Menu item 0 copies the fob in the selected slot, and item 1 pastes onto the selected
            // slot.
            FobMenu(1).MenuItems[0].PerformClick();
            tree.SelectedNode = Node("DGPs", dgp + ". DGP " + dgp);
            // Pasting onto the DGP the fob came from brings up a message box, answered OK, and the
            // fob stays single.
            if (dgp == 1)
                AnswerBox(DialogResult.OK);

            FobMenu(slot).MenuItems[1].PerformClick();
            Application.DoEvents();

            // group_concat joins rows with commas, which are turned into semicolons to match the
            // data. Each row is the DGP index, the slot, the sensor id, and the BS1 and BS2
            // values.
            Assert.Equal(fobs, Sql(database, "SELECT group_concat(f) FROM (SELECT d.ID_INDEX || ' ' || f.ID_INDEX || ' ' || SENSOR_ID || ' ' || BS1_TYPE || ' ' || BS1_VALUE || ' ' || BS2_TYPE || ' ' || BS2_VALUE AS f FROM WDGP_FOB f JOIN DGPS d ON d.ID_DGP = f.ID_DGP ORDER BY d.ID_INDEX)").ToString().Replace(",", ";"));
            AssertDialogsAnswered();
        }

        /// <summary>
        /// The copy and paste menu of the fob grid of the selected DGP, with the given fob slot
        /// selected.
        /// </summary>
        private ContextMenu FobMenu(int slot)
        {
            // The fob grid is the one whose Text is DgpSubDevFobs, and the entry chosen is the one
            // whose property id equals the slot number.
            PropertyGrid fobs = Controls(window).OfType<PropertyGrid>().Single(grid => grid.Text == "DgpSubDevFobs");
            GridItems(Root(fobs)).Single(entry => ((PropBag.PropertySpecDescriptor)entry.PropertyDescriptor).GetPropId == slot.ToString()).Select();
            // The menu's items act on the entry just selected.
            return fobs.ContextMenu;
        }

        /// <summary>
        /// Adds zones with New on the zones folder, answering its dialog with the given mode.
        /// </summary>
        private void AddZones(string mode, int from, int to)
        {
            tree.SelectedNode = Node("Zones");
            Answer<AddNewRecord>(form =>
            {
                // The mode names a radio button: firstRadio, posRadio or rangeRadio.
                Find<RadioButton>(form, mode).Checked = true;
                Find<NumericUpDown>(form, "fromNumber").Value = from;
                Find<NumericUpDown>(form, "toNumber").Value = to;
                Click(form, "okBtn");
            });
            Popup("popup_New");
        }

        private static string Mark(TreeNode node)
        {
            // The mark is the image list key at the node's image index.
            return GlobalData.imageList.Images.Keys[node.ImageIndex];
        }

        private TreeNode Node(params string[] path)
        {
            // Paths start at this test's tree.
            return Node(tree, path);
        }

        /// <summary>
        /// Every form the window opens.
        /// </summary>
        protected override IEnumerable<Form> Dialogs()
        {
            // Any visible form other than the main window counts, modal or not.
            return Application.OpenForms.Cast<Form>().Where(form => form != window && form.Visible);
        }
    }
}
