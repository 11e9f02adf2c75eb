using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window that picks which status flags the grid shows for each device type. The
	/// choice is kept in statusFlags.bin in the user's Personal folder.
	/// </summary>
	internal partial class SetupStatusesDlg : Form
	{
		private readonly List<StatusDeviceData> statusDeviceDataList;

		/// <summary>
		/// Choices made in the dialog; written to the StatusData entries only on OK.
		/// </summary>
		private readonly Dictionary<StatusData, bool> changes = new Dictionary<StatusData, bool>();

		public SetupStatusesDlg(List<StatusDeviceData> statusDeviceDataList, ATSDevices deviceType)
		{
			InitializeComponent();

			this.statusDeviceDataList = statusDeviceDataList;
			btnOK.Text = CultureResources.GetString("OK_NAME");
			btnCancel.Text = CultureResources.GetString("CANCEL_NAME");

			foreach (var deviceData in statusDeviceDataList)
			{
				if (deviceData.DeviceStatusList == null || deviceData.DeviceStatusList.Count == 0)
					continue;

				var index = cbDevice.Items.Add(new Wrapper<StatusDeviceData>(deviceData, x => x.Name));
				if (deviceData.Id == (int)deviceType)
					cbDevice.SelectedIndex = index;
			}

			if (cbDevice.SelectedIndex < 0 && cbDevice.Items.Count > 0)
				cbDevice.SelectedIndex = 0;
		}

		/// <summary>
		/// The list given to the constructor; after OK its Show flags hold the new choice.
		/// </summary>
		public List<StatusDeviceData> StatusDeviceDataList
		{
			get { return statusDeviceDataList; }
		}

		/// <summary>
		/// Applies the last saved choice to the Show flags of the given device types. Flags with no
		/// saved choice keep their value.
		/// </summary>
		public static void GetLastSavedStatusFlags(List<StatusDeviceData> statusDeviceDataList)
		{
			var saved = Serializer.DeserializeData(FileName) as Dictionary<int, Dictionary<string, bool>>;
			if (saved == null)
				return;

			foreach (var deviceData in statusDeviceDataList)
			{
				Dictionary<string, bool> flags;
				if (deviceData.DeviceStatusList == null || !saved.TryGetValue(deviceData.Id, out flags))
					continue;

				foreach (var status in deviceData.DeviceStatusList)
				{
					bool show;
					if (status.Id != null && flags.TryGetValue(status.Id, out show))
						status.Show = show;
				}
			}
		}

		private static string FileName
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "statusFlags.bin"); }
		}

		private static void Save(List<StatusDeviceData> statusDeviceDataList)
		{
			var saved = new Dictionary<int, Dictionary<string, bool>>();

			foreach (var deviceData in statusDeviceDataList)
			{
				if (deviceData.DeviceStatusList == null)
					continue;

				var flags = new Dictionary<string, bool>();
				foreach (var status in deviceData.DeviceStatusList)
				{
					if (status.Id != null)
						flags[status.Id] = status.Show;
				}
				saved[deviceData.Id] = flags;
			}

			Serializer.SerializeData(saved, FileName);
		}

		private void Device_SelectedIndexChanged(object sender, EventArgs e)
		{
			var deviceData = ((Wrapper<StatusDeviceData>)cbDevice.SelectedItem).Item;

			clbStatuses.BeginUpdate();
			clbStatuses.Items.Clear();
			foreach (var status in deviceData.DeviceStatusList)
			{
				bool show;
				if (!changes.TryGetValue(status, out show))
					show = status.Show;
				clbStatuses.Items.Add(new Wrapper<StatusData>(status, x => x.Name), show);
			}
			clbStatuses.EndUpdate();
		}

		private void Statuses_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			var status = ((Wrapper<StatusData>)clbStatuses.Items[e.Index]).Item;
			changes[status] = e.NewValue == CheckState.Checked;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			foreach (var change in changes)
				change.Key.Show = change.Value;

			Save(statusDeviceDataList);
		}
	}
}
