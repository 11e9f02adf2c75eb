namespace DL500.CommandControl
{
	using System.Drawing;
	using System.Windows.Forms;

	partial class ConfirmAlarmsDlg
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
			this.lvAlarms = new ListView();
			this.btnConfirmAll = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			//
			// lvAlarms
			//
			this.lvAlarms.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvAlarms.BackColor = SystemColors.Info;
			this.lvAlarms.Location = new Point(12, 12);
			this.lvAlarms.Name = "lvAlarms";
			this.lvAlarms.Size = new Size(360, 200);
			this.lvAlarms.TabIndex = 0;
			this.lvAlarms.UseCompatibleStateImageBehavior = false;
			this.lvAlarms.View = View.List;
			//
			// btnConfirmAll
			//
			this.btnConfirmAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnConfirmAll.Location = new Point(186, 221);
			this.btnConfirmAll.Name = "btnConfirmAll";
			this.btnConfirmAll.Size = new Size(90, 23);
			this.btnConfirmAll.TabIndex = 1;
			this.btnConfirmAll.UseVisualStyleBackColor = true;
			this.btnConfirmAll.Click += new System.EventHandler(this.ConfirmAll_Click);
			//
			// btnClose
			//
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(282, 221);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(90, 23);
			this.btnClose.TabIndex = 2;
			this.btnClose.UseVisualStyleBackColor = true;
			//
			// ConfirmAlarmsDlg
			//
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(384, 256);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnConfirmAll);
			this.Controls.Add(this.lvAlarms);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfirmAlarmsDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Confirm alarms";
			this.FormClosed += new FormClosedEventHandler(this.ConfirmAlarmsDlg_FormClosed);
			this.ResumeLayout(false);
		}

		#endregion

		private ListView lvAlarms;
		private Button btnConfirmAll;
		private Button btnClose;
	}
}
