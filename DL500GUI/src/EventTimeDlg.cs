using System;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Asks for the day up to which the event log is deleted.
	/// </summary>
	internal partial class EventTimeDlg : Form
	{
		public EventTimeDlg(DateTime date)
		{
			InitializeComponent();
			Text = CultureResources.GetString("s_cmiDelete");
			dateLabel.Text = CultureResources.GetString("s_selEndDate");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			datePicker.Value = date;
		}

		/// <summary>
		/// The chosen day.
		/// </summary>
		public DateTime Date
		{
			get { return datePicker.Value.Date; }
		}
	}
}
