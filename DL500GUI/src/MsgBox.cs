using System;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Message box with a chosen set of buttons, among them Convert, which the standard message
	/// box does not have.
	/// </summary>
	internal partial class MsgBox : Form
	{
		private const int ButtonGap = 6;

		public MsgBox(string title, string text, Icon icon, ButtonType[] buttons)
		{
			InitializeComponent();
			Text = title;
			if (icon != null)
			{
				iconBox.Image = icon.ToBitmap();
			}
			messageLabel.Text = text;

			// The label grows with the text; the form follows it.
			Size textSize = TextRenderer.MeasureText(text ?? string.Empty, messageLabel.Font,
				new Size(messageLabel.Width, 0), TextFormatFlags.WordBreak);
			messageLabel.Height = Math.Max(messageLabel.Height, textSize.Height + 4);
			int buttonsTop = Math.Max(iconBox.Bottom, messageLabel.Bottom) + 12;

			if (buttons == null || buttons.Length == 0)
			{
				buttons = new ButtonType[] { ButtonType.OK };
			}
			// The buttons are laid out right-aligned, in the given order.
			int width = buttons.Length * (75 + ButtonGap) - ButtonGap;
			int left = ClientSize.Width - 12 - width;
			foreach (ButtonType type in buttons)
			{
				Button button = new Button();
				button.Name = type.ToString() + "Btn";
				button.Size = new Size(75, 23);
				button.Location = new Point(left, buttonsTop);
				button.UseVisualStyleBackColor = true;
				switch (type)
				{
					case ButtonType.Cancel:
						button.Text = CultureResources.GetString("CANCEL_NAME");
						button.DialogResult = DialogResult.Cancel;
						CancelButton = button;
						break;
					case ButtonType.Convert:
						button.Text = "Convert";
						button.DialogResult = DialogResult.Yes;
						AcceptButton = button;
						break;
					default:
						button.Text = CultureResources.GetString("OK_NAME");
						button.DialogResult = DialogResult.OK;
						AcceptButton = button;
						break;
				}
				Controls.Add(button);
				left += 75 + ButtonGap;
			}
			ClientSize = new Size(ClientSize.Width, buttonsTop + 23 + 12);
		}

		/// <summary>
		/// Shows the message modally. Returns Cancel for the Cancel button (and the close box), OK
		/// for OK and Yes for Convert.
		/// </summary>
		public static DialogResult Show(string title, string text, Icon icon, ButtonType[] buttons)
		{
			using (MsgBox box = new MsgBox(title, text, icon, buttons))
			{
				box.StartPosition = FormStartPosition.CenterParent;
				return box.ShowDialog();
			}
		}
	}
}
