/*
 * Shows a test call as it runs: the caller pushes each state through DisplayState, which writes it
 * to the label and shows the marquee bar only while active, and errors or warnings appear as
 * message boxes owned by the dialog. Whenever the form closes, FormClosed raises WindowClose so
 * the caller can drop the dialog.
 */
using System;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window that follows a central station test call.
	/// </summary>
	internal partial class TestCallDialog : Form, ITestCallDialog, ICommandControlGenericDialog
	{
		public TestCallDialog(string title)
		{
			InitializeComponent();

			Text = title;
			btnClose.Text = CultureResources.GetString("CLOSE_NAME");
		}

		#region Dialog interface

		public event EventHandler WindowClose;

		public void DisplayState(bool active, TestCallState state)
		{
			lblState.Text = state.ToString();
			// The bar only runs while the call is in progress.
			pbActive.Visible = active;
		}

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

		/// <summary>
		/// Explicit interface member; Form.Close ends in FormClosed, which raises WindowClose.
		/// </summary>
		void ICommandControlGenericDialog.Close()
		{
			Close();
		}

		#endregion

		private void TestCallDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (WindowClose != null)
				WindowClose(sender, e);
		}
	}
}
