namespace DL500.CommandControl
{
	using System.Drawing;
	using System.Windows.Forms;

	partial class SetupStatusesDlg
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.cbDevice = new ComboBox();
			this.clbStatuses = new CheckedListBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			//
			// cbDevice
			//
			this.cbDevice.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbDevice.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbDevice.Location = new Point(12, 12);
			this.cbDevice.Name = "cbDevice";
			this.cbDevice.Size = new Size(280, 21);
			this.cbDevice.TabIndex = 0;
			this.cbDevice.SelectedIndexChanged += new System.EventHandler(this.Device_SelectedIndexChanged);
			//
			// clbStatuses
			//
			this.clbStatuses.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.clbStatuses.CheckOnClick = true;
			this.clbStatuses.IntegralHeight = false;
			this.clbStatuses.Location = new Point(12, 39);
			this.clbStatuses.Name = "clbStatuses";
			this.clbStatuses.Size = new Size(280, 250);
			this.clbStatuses.TabIndex = 1;
			this.clbStatuses.ItemCheck += new ItemCheckEventHandler(this.Statuses_ItemCheck);
			//
			// btnOK
			//
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(136, 298);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.OK_Click);
			//
			// btnCancel
			//
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(217, 298);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			// SetupStatusesDlg
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(304, 333);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.clbStatuses);
			this.Controls.Add(this.cbDevice);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetupStatusesDlg";
			this.Text = "Statuses";
			this.ResumeLayout(false);
		}

		#endregion

		private ComboBox cbDevice;
		private CheckedListBox clbStatuses;
		private Button btnOK;
		private Button btnCancel;
	}
}
