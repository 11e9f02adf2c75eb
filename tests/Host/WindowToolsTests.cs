/*
 * Checks the tool strips of the programming tree, user list and event log pages, and the event log
 * filter. The first test gathers every ToolStripTextBox on those pages, opens the user page's
 * split-button drop-down and checks the box widths and the height of the checked group list. The
 * second test selects the second event and clicks the strip's C+F button, expecting the selection
 * to move to the first event shown.
 */
using System.Linq;
using System.Windows.Forms;
using DL500GUI;
using Xunit;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The tool strips of the left-hand pages as mono lays them out, and the event log's filter
    /// with an event selected.
    /// </summary>
    public partial class WindowUsersReportsTests
    {
        [Fact]
        public void FilterBoxesCanBeTypedInAndTheGroupListShowsItsGroups()
        {
            Control[] views = { Page<TreeViewMS>("programmingTree"), Page<ListView>("userTree"), Page<ListView>("eventLog") };
            ToolStripTextBox[] boxes = views.SelectMany(view => Controls(view.Parent.Parent).OfType<ToolStrip>().SelectMany(TextBoxes)).ToArray();
            ToolStripSplitButton selector = Controls(views[1].Parent.Parent).OfType<ToolStrip>().SelectMany(strip => strip.Items.OfType<ToolStripSplitButton>()).Single();
            CheckedListBox groups = (CheckedListBox)((ToolStripControlHost)selector.DropDownItems[0]).Control.Controls[0];

            selector.ShowDropDown();
            Application.DoEvents();

            // The three pages together must give six text boxes, each laid out between 30 and 200
            // pixels wide.
            Assert.Equal(6, boxes.Length);
            Assert.All(boxes, box => Assert.InRange(box.Control.Width, 30, 200));
            Assert.Equal(2, groups.Items.Count);
            // The list must be at least two items tall, so both groups fit without scrolling.
            Assert.InRange(groups.ClientSize.Height, 2 * groups.ItemHeight, 1000);
            selector.HideDropDown();
        }

        [Fact]
        public void EventLogFilterWithAnEventSelectedSelectsTheFirstShownEvent()
        {
            AddEvents();
            ListView log = Page<ListView>("eventLog");
            log.SelectedIndices.Add(1);

            Button(Controls(log.Parent.Parent).OfType<ToolStrip>().Single(), "C+F").PerformClick();

            // After filtering, only index 0 is selected, although index 1 was selected before the
            // click.
            Assert.Equal(new[] { 0 }, log.SelectedIndices.Cast<int>());
            Assert.Empty(unexpected);
        }
    }
}
