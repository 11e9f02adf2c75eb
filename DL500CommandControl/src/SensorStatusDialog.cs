using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window that shows the signal level of each wireless sensor.
	/// </summary>
	internal partial class SensorStatusDialog : Form, ISensorStatusView
	{
		public SensorStatusDialog()
		{
			InitializeComponent();

			btnClose.Text = CultureResources.GetString("CLOSE_NAME");
		}

		public event EventHandler RefreshClick;

		/// <summary>
		/// One row per sensor position, in position order; a sensor without signal shows an empty
		/// level.
		/// </summary>
		public void RefreshStatus(IDictionary<int, WirelessSensorData> statuses)
		{
			var positions = new List<int>(statuses.Keys);
			positions.Sort();

			lvSensors.BeginUpdate();
			lvSensors.Items.Clear();

			foreach (var position in positions)
			{
				var sensor = statuses[position];
				var item = new ListViewItem(position.ToString());
				item.SubItems.Add(sensor.Caption);
				item.SubItems.Add(sensor.RSSI.HasValue ? sensor.RSSI.Value.ToString() : string.Empty);
				lvSensors.Items.Add(item);
			}

			lvSensors.EndUpdate();
		}

		private void Refresh_Click(object sender, EventArgs e)
		{
			if (RefreshClick != null)
				RefreshClick(this, e);
		}
	}
}
