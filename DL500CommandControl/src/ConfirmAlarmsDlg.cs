using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window that lists the pending alarms and confirms them.
	/// </summary>
	internal partial class ConfirmAlarmsDlg : Form, IConfirmAlarmsDialog, ICommandControlGenericDialog
	{
		public ConfirmAlarmsDlg()
		{
			InitializeComponent();

			btnConfirmAll.Text = CultureResources.GetString("CONFIRM_ALL_NAME");
			btnClose.Text = CultureResources.GetString("CANCEL_NAME");
			btnConfirmAll.Enabled = false;
		}

		#region Dialog interface

		public event Action<List<ControlAreaAlarm>> ConfirmAlarms;
		public event EventHandler WindowClose;

		public void DisplayAlarmsList(List<ControlAreaAlarm> alarms)
		{
			lvAlarms.BeginUpdate();
			lvAlarms.Items.Clear();

			foreach (ControlAreaAlarm alarm in alarms)
				lvAlarms.Items.Add(alarm.AsListViewItem(new ClassID[0]));

			lvAlarms.EndUpdate();

			// Only a list with something to confirm enables the button again.
			btnConfirmAll.Enabled = lvAlarms.Items.Count > 0;
		}

		public void AllAlarmsConfirmed()
		{
			btnConfirmAll.Enabled = false;
			btnClose.Text = CultureResources.GetString("CLOSE_NAME");
		}

		public void AlarmConfirmed(ControlAreaAlarm alarm)
		{
			// Matches by reference: the alarm passed back is the instance that was listed.
			foreach (ListViewItem item in lvAlarms.Items)
			{
				if (item.Tag == (object)alarm)
				{
					lvAlarms.Items.Remove(item);
					break;
				}
			}
		}

		public void AlarmNotConfirmed(ControlAreaAlarm alarm) { }

		public void DisplayError(string message)
		{
			MessageBox.Show(this, message, CultureResources.GetString("ERROR_NAME"),
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void DisplayWarning(string message)
		{
			MessageBox.Show(this, message, CultureResources.GetString("WARNING_NAME"),
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		void ICommandControlGenericDialog.Close()
		{
			Close();
		}

		#endregion

		#region UI Event Handlers

		private void ConfirmAll_Click(object sender, EventArgs e)
		{
			// Disabled before raising so a second click cannot send the request twice.
			btnConfirmAll.Enabled = false;
			if (ConfirmAlarms != null)
			{
				// A copy of the tags, so the handler can remove items while confirming.
				var alarms = new List<ControlAreaAlarm>();
				foreach (ListViewItem item in lvAlarms.Items)
					alarms.Add((ControlAreaAlarm)item.Tag);
				ConfirmAlarms(alarms);
			}
		}

		private void ConfirmAlarmsDlg_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (WindowClose != null)
				WindowClose(sender, e);
		}

		#endregion
	}
}
