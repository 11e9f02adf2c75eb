using System;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Shows an error: the message of the exception, and on request its full details.
	/// </summary>
	internal partial class ErrorForm : Form
	{
		private const int DetailsHeight = 160;

		public ErrorForm(string title, Exception ex)
		{
			InitializeComponent();
			Text = title;
			iconBox.Image = SystemIcons.Error.ToBitmap();
			okBtn.Text = CultureResources.GetString("OK_NAME");
			detailsBtn.Text = CultureResources.GetString("s_details");
			messageLabel.Text = ex != null ? ex.Message : string.Empty;
			detailsBox.Text = ex != null ? ex.ToString() : string.Empty;
			detailsBtn.Enabled = ex != null;
		}

		/// <summary>
		/// Shows the error modally.
		/// </summary>
		public static void Show(string title, Exception ex)
		{
			using (ErrorForm form = new ErrorForm(title, ex))
			{
				form.StartPosition = FormStartPosition.CenterParent;
				form.ShowDialog();
			}
		}

		private void detailsBtn_Click(object sender, EventArgs e)
		{
			// The buttons are anchored to the bottom, so they move with the height.
			detailsBox.Visible = !detailsBox.Visible;
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + (detailsBox.Visible ? DetailsHeight : -DetailsHeight));
		}
	}
}
