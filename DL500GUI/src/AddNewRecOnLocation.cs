using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// Adds records (zones, outputs, fobs) at chosen places of a module: the user picks a location
	/// (panel, expander, a DGP or a RAS) and checks the free numbers of it; the numbers already in
	/// use are shown checked and cannot be changed.
	/// </summary>
	/// <remarks>
	/// Numbers picked on several locations are all created on OK, through the callback of the
	/// caller, without going over the record limit of the device. With boost on, a DGP location
	/// also shows its second block of numbers, 240 above the first (zones 257 to 368).
	/// </remarks>
	internal partial class AddNewRecOnLocation : Form
	{
		/// <summary>
		/// Distance of the second block of a DGP from its first block when boost is on.
		/// </summary>
		private const int SecondGroupOffset = 240;

		private readonly Dictionary<string, DeviceLocation> locations;
		private readonly SystemExplorer.OnAddNewLocationChanged usedMask;
		private readonly SystemExplorer.OnNewRecAdding create;
		private readonly int deviceCount;
		private readonly int maxRecords;
		private readonly bool boost;
		private readonly string devType;
		private readonly SortedDictionary<int, string> picked = new SortedDictionary<int, string>();
		private bool filling;

		public AddNewRecOnLocation(Dictionary<string, DeviceLocation> locations, SystemExplorer.OnAddNewLocationChanged usedMask,
			SystemExplorer.OnNewRecAdding create, int deviceCount, int maxRecords, bool boost, string devType)
		{
			InitializeComponent();
			this.locations = locations ?? new Dictionary<string, DeviceLocation>();
			this.usedMask = usedMask;
			this.create = create;
			this.deviceCount = Math.Max(0, deviceCount);
			this.maxRecords = maxRecords;
			this.boost = boost;
			this.devType = devType;
			LastCreatedIndex = -1;

			Text = CultureResources.GetString("s_cmiNewAtLocation");
			locationLabel.Text = CultureResources.GetString("LOCATION");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			errorLabel.Text = string.Empty;

			foreach (string name in this.locations.Keys)
			{
				locationCombo.Items.Add(name);
			}
			if (locationCombo.Items.Count > 0)
			{
				locationCombo.SelectedIndex = 0;
			}
			UpdateState();
		}

		/// <summary>
		/// The highest number created on OK, or -1.
		/// </summary>
		public int LastCreatedIndex { get; private set; }

		/// <summary>
		/// Numbers of one location, in the order of the bits of the used mask: the first block, then
		/// (boost, DGP) the second block.
		/// </summary>
		private List<int> LocationNumbers(DeviceLocation location, out int? secondStart)
		{
			List<int> numbers = new List<int>();
			for (int i = 0; i < location.itemsCount; i++)
			{
				numbers.Add(location.startGlobalNo + i);
			}
			secondStart = null;
			if (boost && location.location == ELocation.liDGP)
			{
				secondStart = location.startGlobalNo + SecondGroupOffset;
				for (int i = 0; i < location.itemsCount; i++)
				{
					numbers.Add(secondStart.Value + i);
				}
			}
			return numbers;
		}

		private void locationCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			filling = true;
			slotsPanel.SuspendLayout();
			slotsPanel.Controls.Clear();
			DeviceLocation location = locations[(string)locationCombo.SelectedItem];
			int? secondStart;
			List<int> numbers = LocationNumbers(location, out secondStart);
			BitVector32 used = usedMask != null
				? usedMask(location.startGlobalNo, location.startGlobalNo + location.itemsCount - 1, secondStart)
				: new BitVector32(0);
			for (int bit = 0; bit < numbers.Count && bit < 32; bit++)
			{
				CheckBox slot = new CheckBox();
				slot.Name = "slot" + numbers[bit];
				slot.Text = numbers[bit].ToString();
				slot.Tag = numbers[bit];
				slot.Size = new Size(52, 20);
				bool inUse = used[1 << bit];
				slot.Checked = inUse || picked.ContainsKey(numbers[bit]);
				slot.Enabled = !inUse;
				slot.CheckedChanged += new EventHandler(slot_CheckedChanged);
				slotsPanel.Controls.Add(slot);
			}
			slotsPanel.ResumeLayout();
			filling = false;
			errorLabel.Text = string.Empty;
		}

		private void slot_CheckedChanged(object sender, EventArgs e)
		{
			if (filling)
			{
				return;
			}
			CheckBox slot = (CheckBox)sender;
			int number = (int)slot.Tag;
			if (slot.Checked)
			{
				if (maxRecords > 0 && deviceCount + picked.Count >= maxRecords)
				{
					// The device is full: the check is taken back.
					errorLabel.Text = string.Format(CultureResources.GetString("MAX_RECORDS_IS"), maxRecords);
					filling = true;
					slot.Checked = false;
					filling = false;
					return;
				}
				picked[number] = null;
			}
			else
			{
				picked.Remove(number);
			}
			errorLabel.Text = string.Empty;
			UpdateState();
		}

		private void UpdateState()
		{
			countLabel.Text = maxRecords > 0
				? string.Format("{0} / {1}", deviceCount + picked.Count, maxRecords)
				: (deviceCount + picked.Count).ToString();
			okBtn.Enabled = picked.Count > 0;
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			// A null name gives each record its default name with its number.
			Dictionary<int, string> indexesToCreate = new Dictionary<int, string>();
			foreach (KeyValuePair<int, string> number in picked)
			{
				indexesToCreate.Add(number.Key, number.Value);
				LastCreatedIndex = number.Key;
			}
			try
			{
				create(indexesToCreate, null);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// OK also after a failure, so the caller shows what was created.
			DialogResult = DialogResult.OK;
		}
	}
}
