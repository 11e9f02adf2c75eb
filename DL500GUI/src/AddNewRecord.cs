using System;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// Asks how new records are added: at the first free number, at one number, or for a range
	/// of numbers.
	/// </summary>
	internal partial class AddNewRecord : Form
	{
		public AddNewRecord(ENewRec mode)
		{
			InitializeComponent();
			Text = CultureResources.GetString("s_cmiNew");
			fromLabel.Text = CultureResources.GetString("s_from");
			toLabel.Text = CultureResources.GetString("s_to");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			errorLabel.Text = string.Empty;
			firstRadio.Image = new Bitmap(typeof(SystemExplorer), "Resources.new_first.gif");
			posRadio.Image = new Bitmap(typeof(SystemExplorer), "Resources.new_selected.gif");
			rangeRadio.Image = new Bitmap(typeof(SystemExplorer), "Resources.new_multiple.gif");

			switch (mode)
			{
				case ENewRec.nrAtPos:
					posRadio.Checked = true;
					break;
				case ENewRec.nrRange:
					rangeRadio.Checked = true;
					break;
				default:
					firstRadio.Checked = true;
					break;
			}
			UpdateNumberBoxes();
		}

		/// <summary>
		/// The chosen mode with its numbers: fromRange is the number for nrAtPos and the first
		/// number for nrRange, toRange the last number for nrRange and equal to fromRange for
		/// nrAtPos. Both stay 0 for nrFirst.
		/// </summary>
		public TAddType GetAddRecData()
		{
			TAddType data = new TAddType();
			data.addType = SelectedMode;
			if (data.addType != ENewRec.nrFirst)
			{
				data.fromRange = (int)fromNumber.Value;
				data.toRange = data.addType == ENewRec.nrRange ? (int)toNumber.Value : data.fromRange;
			}
			return data;
		}

		private ENewRec SelectedMode
		{
			get
			{
				if (posRadio.Checked)
				{
					return ENewRec.nrAtPos;
				}
				if (rangeRadio.Checked)
				{
					return ENewRec.nrRange;
				}
				return ENewRec.nrFirst;
			}
		}

		private void UpdateNumberBoxes()
		{
			fromNumber.Enabled = SelectedMode != ENewRec.nrFirst;
			toNumber.Enabled = SelectedMode == ENewRec.nrRange;
			errorLabel.Text = string.Empty;
		}

		private void mode_CheckedChanged(object sender, EventArgs e)
		{
			UpdateNumberBoxes();
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			// The bounds of the device are checked by the caller; here only the order of a range.
			if (SelectedMode == ENewRec.nrRange && toNumber.Value < fromNumber.Value)
			{
				errorLabel.Text = string.Format("{0}: {1} > {2}", CultureResources.GetString("s_outOfRange"), fromNumber.Value, toNumber.Value);
				DialogResult = DialogResult.None;
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
