using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// Picks the exceptions of a calendar, in order: the items move from the left list to the
	/// ordered list on the right, where Up and Down change their order.
	/// </summary>
	internal partial class AddCalendarItemsDlg : Form
	{
		private readonly int maxSelected;

		/// <param name="allItems">every item that can be picked</param>
		/// <param name="selectedIds">ids of the items picked so far, in their order</param>
		/// <param name="maxSelected">most items that can be picked; 0 means no limit</param>
		public AddCalendarItemsDlg(List<UIDeviceData> allItems, List<int> selectedIds, int maxSelected)
		{
			InitializeComponent();
			this.maxSelected = maxSelected;
			Text = CultureResources.GetString("CALENDAR_NAME");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			errorLabel.Text = string.Empty;
			addBtn.Image = new Bitmap(typeof(SystemExplorer), "Resources.right.gif");
			removeBtn.Image = new Bitmap(typeof(SystemExplorer), "Resources.left.gif");
			upBtn.Image = new Bitmap(typeof(SystemExplorer), "Resources.up.gif");
			downBtn.Image = new Bitmap(typeof(SystemExplorer), "Resources.down.gif");

			// The selected list keeps the stored order; ids no longer among the items are dropped.
			foreach (int id in selectedIds)
			{
				UIDeviceData item = allItems.Find(d => d.Id == id);
				if (item != null && !selectedList.Items.Contains(item))
				{
					selectedList.Items.Add(item);
				}
			}
			foreach (UIDeviceData item in allItems)
			{
				if (!selectedList.Items.Contains(item))
				{
					allList.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// Ids of the picked items, in the order of the list.
		/// </summary>
		public List<int> SelectedItems
		{
			get
			{
				List<int> ids = new List<int>();
				foreach (UIDeviceData item in selectedList.Items)
				{
					ids.Add(item.Id);
				}
				return ids;
			}
		}

		private void addBtn_Click(object sender, EventArgs e)
		{
			UIDeviceData item = allList.SelectedItem as UIDeviceData;
			if (item == null)
			{
				return;
			}
			if (maxSelected > 0 && selectedList.Items.Count >= maxSelected)
			{
				errorLabel.Text = string.Format(CultureResources.GetString("MAX_RECORDS_IS"), maxSelected);
				return;
			}
			errorLabel.Text = string.Empty;
			allList.Items.Remove(item);
			selectedList.Items.Add(item);
			selectedList.SelectedItem = item;
		}

		private void removeBtn_Click(object sender, EventArgs e)
		{
			UIDeviceData item = selectedList.SelectedItem as UIDeviceData;
			if (item == null)
			{
				return;
			}
			errorLabel.Text = string.Empty;
			selectedList.Items.Remove(item);
			allList.Items.Add(item);
		}

		private void upBtn_Click(object sender, EventArgs e)
		{
			MoveSelected(-1);
		}

		private void downBtn_Click(object sender, EventArgs e)
		{
			MoveSelected(1);
		}

		private void MoveSelected(int step)
		{
			int index = selectedList.SelectedIndex;
			int target = index + step;
			if (index < 0 || target < 0 || target >= selectedList.Items.Count)
			{
				return;
			}
			object item = selectedList.Items[index];
			selectedList.Items.RemoveAt(index);
			selectedList.Items.Insert(target, item);
			selectedList.SelectedIndex = target;
		}
	}
}
