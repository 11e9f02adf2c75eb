using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DL500.Utilities
{
    /// <summary>
    /// Check list shown in a tool strip drop-down (locations, user groups). Checking is done by
    /// the user; the callers read back what is checked.
    /// </summary>
    public class ToolStripCheckList : UserControl
    {
        private readonly CheckedListBox checkedList;

        public ToolStripCheckList()
        {
            checkedList = new CheckedListBox();
            checkedList.Dock = DockStyle.Fill;
            checkedList.CheckOnClick = true;
            checkedList.IntegralHeight = false;
            Controls.Add(checkedList);
            Size = new Size(180, 150);
        }

        /// <summary>
        /// Replaces the entries; they all start unchecked.
        /// </summary>
        public void UpdateList(List<LocationItemData> items)
        {
            checkedList.BeginUpdate();
            checkedList.Items.Clear();
            foreach (var item in items)
            {
                checkedList.Items.Add(item);
            }
            checkedList.EndUpdate();
        }

        /// <summary>
        /// Sets every entry to the given state (check all, uncheck all).
        /// </summary>
        public void ChangeSelectedList(CheckState state)
        {
            for (int i = 0; i < checkedList.Items.Count; i++)
            {
                checkedList.SetItemCheckState(i, state);
            }
        }

        /// <summary>
        /// The checked entries in list order; an empty array when none is checked.
        /// </summary>
        public LocationItemData[] GetSelectedItems
        {
            get
            {
                var items = new List<LocationItemData>();
                foreach (LocationItemData item in checkedList.CheckedItems)
                {
                    items.Add(item);
                }
                return items.ToArray();
            }
        }

        /// <summary>
        /// Ids of the checked entries.
        /// </summary>
        public IEnumerable<int> SelectedItems
        {
            get { return Array.ConvertAll(GetSelectedItems, item => item.Id); }
        }

        /// <summary>
        /// Captions of the checked entries, separated by commas.
        /// </summary>
        public string GetSelectedCaptions()
        {
            return string.Join(", ", Array.ConvertAll(GetSelectedItems, item => item.Caption));
        }

        public void Clear()
        {
            checkedList.Items.Clear();
        }
    }
}
