namespace DL500.CommandControl
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using DL500.Config;
	using DL500.Utilities;

	/// <summary>
	/// Represents the dialog frame to control a test output.
	/// </summary>
	public partial class TestOutputDialog : Form, ITestOutputDialog, ICommandControlGenericDialog
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TestOutputDialog" /> class.
		/// </summary>
		public TestOutputDialog()
		{
			this.InitializeComponent();
			this.UpdateButtons();
		}

		/// <summary>
		/// Occurs when dialog is closed.
		/// </summary>
		public event EventHandler WindowClose;

		/// <summary>
		/// Occurs when an output activation is requested.
		/// </summary>
		public event Action<short> Activate;

		/// <summary>
		/// Occurs when an output deactivation is requested.
		/// </summary>
		public event Action<short> Deactivate;

		/// <summary>
		/// Initializes the dialog with a specified list of tests outputs.
		/// </summary>
		/// <param name="outputs">List of tests outputs.</param>
		public void Initialize(ICollection<KeyValuePair<short, string>> outputs)
		{
			try
			{
				this.comboBoxSelectedOutput.BeginUpdate();
				this.comboBoxSelectedOutput.Items.Clear();

				foreach (KeyValuePair<short, string> output in outputs)
				{
					// Every item must be this wrapper type, because Process casts the selected
					// item back to it to read the output key.
					this.comboBoxSelectedOutput.Items.Add(
						new Wrapper<KeyValuePair<short, string>>(output, Format));
				}

				// Clearing the items resets the selection to -1, so both action buttons end up
				// disabled until the user picks an output.
				this.UpdateButtons();
			}
			finally
			{
				// Runs even if enumerating the outputs throws, so the list never stays frozen.
				this.comboBoxSelectedOutput.EndUpdate();
			}
		}

		/// <summary>
		/// Display an error message to user.
		/// </summary>
		/// <param name="message">A string that specifies the text to display.</param>
		public void DisplayError(string message)
		{
			MessageBox.Show(
				this,
				message,
				CultureResources.GetString("ERROR_NAME"),
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}

		/// <summary>
		/// Display an warning message to user.
		/// </summary>
		/// <param name="message">A string that specifies the text to display.</param>
		public void DisplayWarning(string message)
		{
			MessageBox.Show(
				this,
				message,
				CultureResources.GetString("WARNING_NAME"),
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Close the dialog.
		/// </summary>
		void ICommandControlGenericDialog.Close()
		{
			this.Close();
		}

		private static string Format(KeyValuePair<short, string> item)
		{
			return item.Value;
		}

		private void UpdateButtons()
		{
			// Both actions need a selected output.
			this.buttonDeactivate.Enabled = this.buttonActivate.Enabled =
				(this.comboBoxSelectedOutput.SelectedIndex >= 0);
		}

		private void Process(Action<short> action)
		{
			try
			{
				// All three buttons stay locked while the handler runs, so no second request or
				// close can start meanwhile.
				this.buttonActivate.Enabled = false;
				this.buttonDeactivate.Enabled = false;
				this.buttonClose.Enabled = false;

				int selectedIndex = this.comboBoxSelectedOutput.SelectedIndex;

				if (selectedIndex >= 0)
				{
					KeyValuePair<short, string> keyValuePair =
						((Wrapper<KeyValuePair<short, string>>)this.comboBoxSelectedOutput.Items[selectedIndex]).Item;

					action.Invoke(keyValuePair.Key);
				}
			}
			finally
			{
				// UpdateButtons only sets the two action buttons, so Close is re-enabled
				// separately, even when the handler throws.
				this.UpdateButtons();

				this.buttonClose.Enabled = true;
			}
		}

		private void Activate_Click(object sender, EventArgs e)
		{
			this.Process(this.Activate);
		}

		private void Deactivate_Click(object sender, EventArgs e)
		{
			this.Process(this.Deactivate);
		}

		private void TestOutputDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Raised only when a subscriber exists.
			if (this.WindowClose != null)
			{
				this.WindowClose(sender, e);
			}
		}

		private void SelectedOutput_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateButtons();
		}
	}
}
