/*
 * Tests the pickers for new records on locations, for calendar items and for sync types. The
 * location dialog is fed a fake used-number callback. UsedMask records every call the dialog makes
 * and marks the requested numbers that are listed as used. Locations supplies a panel and one DGP.
 * Each test sets check boxes, list selections or combo items on the form, presses its buttons, and
 * then compares the callback log, the created numbers or the selected items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;

namespace DL500.Tests.GUI
{
    public class PickerDialogTests
    {
        /// <summary>
        /// Used mask as SystemExplorer builds it: bit n-1 for the n-th number asked for.
        /// </summary>
        private static SystemExplorer.OnAddNewLocationChanged UsedMask(int[] used, List<string> calls)
        {
            // Example: the panel asks for 1 to 8 with no second block, and used number 2 sets bit
            // 1. DGP 2 asks for 33 to 48, and used number 34 also sets bit 1.
            return (from, to, second) =>
            {
                // A missing second block prints nothing after the slash, giving log entries such
                // as 1-8/.
                calls.Add(string.Format("{0}-{1}/{2}", from, to, second));
                var numbers = Enumerable.Range(from, to - from + 1).ToList();
                if (second != null)
                {
                    // The second block adds 17 numbers, but bits stop at 32. With 16 first
                    // numbers, the last number of the second block gets no bit.
                    numbers.AddRange(Enumerable.Range(second.Value, 17));
                }
                var mask = new BitVector32(0);
                for (int bit = 0; bit < numbers.Count && bit < 32; bit++)
                {
                    mask[1 << bit] = used.Contains(numbers[bit]);
                }
                return mask;
            };
        }

        /// <summary>
        /// The calls the form makes show that the panel asks for 8 numbers starting at 1, and DGP 2
        /// for 16 numbers starting at 33.
        /// </summary>
        private static Dictionary<string, DeviceLocation> Locations()
        {
            return new Dictionary<string, DeviceLocation>
            {
                { "Panel", new DeviceLocation(ELocation.liPanel, 0, 8, 1) },
                { "DGP 2", new DeviceLocation(ELocation.liDGP, 2, 16, 33) },
            };
        }

        [Fact]
        public void NewOnLocationCreatesTheFreeNumbersPickedOnEachLocation()
        {
            var calls = new List<string>();
            Dictionary<int, string> created = null;
            // 2 records already exist, with room for 100. The callback keeps the numbers the form
            // creates.
            using (var form = new AddNewRecOnLocation(Locations(), UsedMask(new[] { 2, 34 }, calls),
                (indexes, source) => created = indexes, 2, 100, false, "ZonesDev"))
            {
                form.Show();
                // Number 2 is used, so its box is shown checked and cannot be changed.
                Assert.False(Find<CheckBox>(form, "slot2").Enabled);
                Assert.True(Find<CheckBox>(form, "slot2").Checked);
                Find<CheckBox>(form, "slot3").Checked = true;
                Find<ComboBox>(form, "locationCombo").SelectedItem = "DGP 2";
                Assert.False(Find<CheckBox>(form, "slot34").Enabled);
                Find<CheckBox>(form, "slot40").Checked = true;
                Click(form, "okBtn");

                // The mask is asked for once per location: the panel first, then DGP 2 when it is
                // chosen.
                Assert.Equal(new[] { "1-8/", "33-48/" }, calls);
                // Only the free numbers the user checked are created: 3 on the panel and 40 on the
                // DGP, in that order. The last of them, 40, is remembered.
                Assert.Equal(new[] { 3, 40 }, created.Keys.ToArray());
                Assert.Equal(40, form.LastCreatedIndex);
            }
        }

        [Theory]
        [InlineData(false, 16)]
        [InlineData(true, 32)]
        public void NewOnLocationShowsTheSecondDgpBlockOnlyWithBoost(bool boost, int slots)
        {
            var calls = new List<string>();
            var locations = new Dictionary<string, DeviceLocation> { { "DGP 2", new DeviceLocation(ELocation.liDGP, 2, 16, 33) } };
            // With boost, the second block starts at 273. That is the 17th number in the list, so
            // it maps to bit 16, the first box of the second block.
            using (var form = new AddNewRecOnLocation(locations, UsedMask(new[] { 273 }, calls), (indexes, source) => { }, 0, 0, boost, "ZonesDev"))
            {
                var panel = Find<FlowLayoutPanel>(form, "slotsPanel");
                // One block shows 16 boxes; with the second block there are 32.
                Assert.Equal(slots, panel.Controls.Count);
                Assert.Equal(boost ? "33-48/273" : "33-48/", calls.Single());
                if (boost)
                {
                    Assert.False(Find<CheckBox>(form, "slot273").Enabled);
                }
            }
        }

        [Fact]
        public void NewOnLocationStopsAtTheRecordLimit()
        {
            // 6 existing records and a limit of 8 leave room for two more.
            using (var form = new AddNewRecOnLocation(Locations(), UsedMask(new int[0], new List<string>()), (indexes, source) => { }, 6, 8, false, "ZonesDev"))
            {
                form.Show();
                Find<CheckBox>(form, "slot1").Checked = true;
                Find<CheckBox>(form, "slot2").Checked = true;
                Find<CheckBox>(form, "slot3").Checked = true;

                // Checking a third box would make 9, so the form unchecks it and the count stays
                // at the limit.
                Assert.False(Find<CheckBox>(form, "slot3").Checked);
                Assert.Equal("8 / 8", Find<Label>(form, "countLabel").Text);
            }
        }

        [Fact]
        public void CalendarItemsKeepTheirOrderAndLimit()
        {
            var all = new List<UIDeviceData> { new UIDeviceData(10, 1, "A"), new UIDeviceData(11, 2, "B"), new UIDeviceData(12, 3, "C") };
            // 99 is not among the items, so only 12 and 10 start out selected, in the given order.
            // At most 3 may be chosen.
            using (var form = new AddCalendarItemsDlg(all, new List<int> { 12, 10, 99 }, 3))
            {
                form.Show();
                Assert.Equal(new[] { 12, 10 }, form.SelectedItems);

                var selected = Find<ListBox>(form, "selectedList");
                selected.SelectedIndex = 1;
                // Moving 10 up gives 10, 12. The all list then starts with 11, the only item not
                // selected, and adding it puts it at the end.
                Click(form, "upBtn");
                Find<ListBox>(form, "allList").SelectedIndex = 0;
                Click(form, "addBtn");
                Assert.Equal(new[] { 10, 12, 11 }, form.SelectedItems);

                selected.SelectedIndex = 0;
                // Removing 10 returns it to the all list, and adding it puts it behind 11. The
                // second add click adds nothing, so three items remain.
                Click(form, "removeBtn");
                Find<ListBox>(form, "allList").SelectedIndex = 0;
                Click(form, "addBtn");
                Click(form, "addBtn");
                Assert.Equal(new[] { 12, 11, 10 }, form.SelectedItems);
            }
        }

        [Fact]
        public void CalendarItemsRefuseMoreThanTheMaximum()
        {
            var all = new List<UIDeviceData> { new UIDeviceData(10, 1, "A"), new UIDeviceData(11, 2, "B") };
            using (var form = new AddCalendarItemsDlg(all, new List<int> { 10 }, 1))
            {
                form.Show();
                Find<ListBox>(form, "allList").SelectedIndex = 0;
                // With a maximum of 1 and item 10 already chosen, the add is refused and an error
                // text is shown.
                Click(form, "addBtn");
                Assert.Equal(new[] { 10 }, form.SelectedItems);
                Assert.NotEqual(string.Empty, Find<Label>(form, "errorLabel").Text);
            }
        }

        [Fact]
        public void SyncPanelDialogGivesOneKindPerPanel()
        {
            using (var form = new SelectSyncPanelDlg(false))
            {
                form.AddColumns(new Dictionary<string, string> { { "None", "None" }, { "PanelMaster", "Panel" }, { "Upload", "Upload" } });
                form.AddPanels(new ArrayList { new DeviceItemData("Site A", 1, 11), new DeviceItemData("Site B", 2, 12) });
                form.SelectSyncType(1, "Upload");
                // The later choice replaces the earlier one, so panel 1 holds a single kind,
                // PanelMaster.
                form.SelectSyncType(1, "PanelMaster");

                string first, second, missing;
                // Panel 2 was never set and reports None. Panel 3 was never added, so GetResult
                // returns false for it.
                Assert.True(form.GetResult(1, out first));
                Assert.True(form.GetResult(2, out second));
                Assert.False(form.GetResult(3, out missing));
                Assert.Equal(new[] { "None", "PanelMaster" }, new[] { first, second });
            }
        }
    }
}
