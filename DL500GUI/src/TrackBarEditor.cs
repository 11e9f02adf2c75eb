using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Slider shown in the drop-down of a property grid value, between the property's minimum and
	/// maximum.
	/// </summary>
	/// <remarks>
	/// With a converter the limits, the value and the default are texts that only the converter
	/// turns into numbers (for example "01:30" for 90 seconds); the value is shown through the same
	/// converter.
	/// </remarks>
	internal partial class TrackBarEditor : Form
	{
		private readonly object originalValue;
		private readonly StringConverter converter;
		private readonly IWindowsFormsEditorService editorService;
		private readonly int? defaultValue;
		private bool changed;

		public TrackBarEditor(object value, string min, string max, object def, StringConverter conv, IWindowsFormsEditorService svc)
		{
			InitializeComponent();
			originalValue = value;
			converter = conv;
			editorService = svc;
			okBtn.Text = CultureResources.GetString("OK_NAME");

			int minimum = ToNumber(min) ?? 0;
			int maximum = ToNumber(max) ?? minimum;
			trackBar.Minimum = Math.Min(minimum, maximum);
			trackBar.Maximum = Math.Max(minimum, maximum);
			int range = trackBar.Maximum - trackBar.Minimum;
			trackBar.TickFrequency = Math.Max(1, range / 10);
			trackBar.LargeChange = Math.Max(1, range / 10);
			minLabel.Text = ToText(trackBar.Minimum);
			maxLabel.Text = ToText(trackBar.Maximum);

			defaultValue = ToNumber(def);
			defaultBtn.Enabled = defaultValue.HasValue;

			int? current = ToNumber(value);
			trackBar.Value = Clip(current ?? defaultValue ?? trackBar.Minimum);
			valueLabel.Text = current.HasValue ? ToText(trackBar.Value) : string.Empty;
			changed = false;
		}

		/// <summary>
		/// The chosen number, or the value given at the start when nothing was changed.
		/// </summary>
		public object GetResult
		{
			get { return changed ? (object)trackBar.Value : originalValue; }
		}

		private int Clip(int value)
		{
			return Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, value));
		}

		/// <summary>
		/// Reads a number from a limit, value or default; null for an empty or unreadable one.
		/// </summary>
		private int? ToNumber(object value)
		{
			if (value == null || value == DBNull.Value || value.ToString().Length == 0)
			{
				return null;
			}
			try
			{
				if (converter != null && value is string)
				{
					return Convert.ToInt32(converter.ConvertFrom(null, CultureInfo.InvariantCulture, value), CultureInfo.InvariantCulture);
				}
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return null;
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
		}

		private string ToText(int value)
		{
			if (converter != null)
			{
				return Convert.ToString(converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string)), CultureInfo.InvariantCulture);
			}
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private void trackBar_ValueChanged(object sender, EventArgs e)
		{
			changed = true;
			valueLabel.Text = ToText(trackBar.Value);
		}

		private void defaultBtn_Click(object sender, EventArgs e)
		{
			trackBar.Value = Clip(defaultValue.Value);
			changed = true;
			valueLabel.Text = ToText(trackBar.Value);
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			if (editorService != null)
			{
				editorService.CloseDropDown();
			}
		}

		private void TrackBarEditor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				// Escape keeps the value the drop-down started with.
				changed = false;
				okBtn_Click(sender, e);
			}
			else if (e.KeyCode == Keys.Enter)
			{
				okBtn_Click(sender, e);
			}
		}
	}
}
