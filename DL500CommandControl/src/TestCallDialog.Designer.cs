namespace DL500.CommandControl
{
	using System.Drawing;
	using System.Windows.Forms;

	partial class TestCallDialog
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
			this.lblState = new Label();
			this.pbActive = new ProgressBar();
			this.btnClose = new Button();
			this.SuspendLayout();
			//
			// lblState
			//
			this.lblState.Location = new Point(12, 12);
			this.lblState.Name = "lblState";
			this.lblState.Size = new Size(280, 23);
			this.lblState.TabIndex = 0;
			this.lblState.TextAlign = ContentAlignment.MiddleLeft;
			//
			// pbActive
			//
			this.pbActive.Location = new Point(12, 41);
			this.pbActive.Name = "pbActive";
			this.pbActive.Size = new Size(280, 16);
			this.pbActive.Style = ProgressBarStyle.Marquee;
			this.pbActive.TabIndex = 1;
			this.pbActive.Visible = false;
			//
			// btnClose
			//
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(217, 67);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 2;
			this.btnClose.UseVisualStyleBackColor = true;
			//
			// TestCallDialog
			//
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(304, 102);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.pbActive);
			this.Controls.Add(this.lblState);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TestCallDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.FormClosed += new FormClosedEventHandler(this.TestCallDialog_FormClosed);
			this.ResumeLayout(false);
		}

		#endregion

		private Label lblState;
		private ProgressBar pbActive;
		private Button btnClose;
	}
}
