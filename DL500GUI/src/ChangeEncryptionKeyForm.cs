using System;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Asks for the two new key passwords of a panel.
	/// </summary>
	/// <remarks>
	/// The panel builds its key from the two passwords (AtsAdvancedPanel.MakeEncryptionKey): each
	/// is sent as up to 12 ASCII bytes, so each must be 1 to 12 printable ASCII characters.
	/// </remarks>
	internal partial class ChangeEncryptionKeyForm : Form
	{
		/// <summary>
		/// Longest key password the panel takes.
		/// </summary>
		internal const int MaxKeyLength = 12;

		public ChangeEncryptionKeyForm()
		{
			InitializeComponent();
			Text = CultureResources.GetString("s_cmiChangeKey");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			keyOneBox.MaxLength = MaxKeyLength;
			keyTwoBox.MaxLength = MaxKeyLength;
			errorLabel.Text = string.Empty;
		}

		public string KeyOne
		{
			get { return keyOneBox.Text; }
		}

		public string KeyTwo
		{
			get { return keyTwoBox.Text; }
		}

		/// <summary>
		/// Returns null for a valid key password, else the text that says what is wrong.
		/// </summary>
		internal static string CheckKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return CultureResources.GetString("s_wrongFormat");
			}
			if (key.Length > MaxKeyLength)
			{
				return string.Format("{0} {1}", CultureResources.GetString("s_maxLength"), MaxKeyLength);
			}
			foreach (char c in key)
			{
				if (c < ' ' || c > '~')
				{
					return CultureResources.GetString("IllegalCharacterInPassword");
				}
			}
			return null;
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			string error = CheckKey(keyOneBox.Text);
			TextBox wrongBox = keyOneBox;
			if (error == null)
			{
				error = CheckKey(keyTwoBox.Text);
				wrongBox = keyTwoBox;
			}
			if (error != null)
			{
				// The dialog stays open until both keys are valid.
				errorLabel.Text = error;
				wrongBox.Focus();
				DialogResult = DialogResult.None;
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
