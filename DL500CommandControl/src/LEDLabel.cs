using System;
using System.Drawing;
using System.Windows.Forms;

namespace DL500.CommandControl
{
	/// <summary>
	/// Label with a status LED before its text. Tag holds the key of the flag it shows.
	/// </summary>
	public class LEDLabel : Label
	{
		private static readonly Image ledOn = new Bitmap(typeof(LEDLabel), "Resources.redbull.gif");
		private static readonly Image ledOff = new Bitmap(typeof(LEDLabel), "Resources.whitebull.gif");
		private static readonly Image ledNone = new Bitmap(typeof(LEDLabel), "Resources.empty.gif");

		public LEDLabel()
		{
			AutoSize = false;
			ImageAlign = ContentAlignment.MiddleLeft;
			TextAlign = ContentAlignment.MiddleRight;
			None();
		}

		/// <summary>
		/// The flag is set.
		/// </summary>
		public void On()
		{
			Image = ledOn;
		}

		/// <summary>
		/// The flag is clear.
		/// </summary>
		public void Off()
		{
			Image = ledOff;
		}

		/// <summary>
		/// The flag state is not known.
		/// </summary>
		public void None()
		{
			Image = ledNone;
		}

		/// <summary>
		/// The width follows the text, with room for the LED on the left.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			var text = TextRenderer.MeasureText(Text, Font);
			Size = new Size(text.Width + ledNone.Width + 4, Math.Max(text.Height, ledNone.Height) + 4);
		}
	}
}
