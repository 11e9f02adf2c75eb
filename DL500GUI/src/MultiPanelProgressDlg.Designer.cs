namespace DL500GUI
{
	partial class MultiPanelProgressDlg
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.rowsPanel = new System.Windows.Forms.Panel();
			this.closeBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// rowsPanel
			// 
			this.rowsPanel.Location = new System.Drawing.Point(0, 0);
			this.rowsPanel.Name = "rowsPanel";
			this.rowsPanel.Size = new System.Drawing.Size(560, 200);
			this.rowsPanel.TabIndex = 0;
			this.rowsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.rowsPanel.AutoScroll = true;
			// 
			// closeBtn
			// 
			this.closeBtn.Location = new System.Drawing.Point(473, 208);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 1;
			this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeBtn.UseVisualStyleBackColor = true;
			this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
			// 
			// MultiPanelProgressDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(560, 243);
			this.Controls.Add(this.closeBtn);
			this.Controls.Add(this.rowsPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MultiPanelProgressDlg";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.MultiPanelProgressDlg_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiPanelProgressDlg_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Panel rowsPanel;
		private System.Windows.Forms.Button closeBtn;
	}
}
