namespace DL500.CommandControl
{
	using System.Drawing;
	using System.Windows.Forms;

	partial class SensorStatusDialog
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
			this.lvSensors = new ListView();
			this.chPosition = new ColumnHeader();
			this.chCaption = new ColumnHeader();
			this.chRssi = new ColumnHeader();
			this.btnRefresh = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			//
			// lvSensors
			//
			this.lvSensors.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvSensors.Columns.AddRange(new ColumnHeader[] {
			this.chPosition,
			this.chCaption,
			this.chRssi});
			this.lvSensors.FullRowSelect = true;
			this.lvSensors.Location = new Point(12, 12);
			this.lvSensors.Name = "lvSensors";
			this.lvSensors.Size = new Size(360, 250);
			this.lvSensors.TabIndex = 0;
			this.lvSensors.UseCompatibleStateImageBehavior = false;
			this.lvSensors.View = View.Details;
			//
			// chPosition
			//
			this.chPosition.Text = "No.";
			this.chPosition.Width = 50;
			//
			// chCaption
			//
			this.chCaption.Text = "Sensor";
			this.chCaption.Width = 200;
			//
			// chRssi
			//
			this.chRssi.Text = "RSSI (dBm)";
			this.chRssi.Width = 90;
			//
			// btnRefresh
			//
			this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnRefresh.Location = new Point(216, 271);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new Size(75, 23);
			this.btnRefresh.TabIndex = 1;
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.Refresh_Click);
			//
			// btnClose
			//
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(297, 271);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 2;
			this.btnClose.UseVisualStyleBackColor = true;
			//
			// SensorStatusDialog
			//
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(384, 306);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.lvSensors);
			this.MinimizeBox = false;
			this.Name = "SensorStatusDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Wireless sensors";
			this.ResumeLayout(false);
		}

		#endregion

		private ListView lvSensors;
		private ColumnHeader chPosition;
		private ColumnHeader chCaption;
		private ColumnHeader chRssi;
		private Button btnRefresh;
		private Button btnClose;
	}
}
