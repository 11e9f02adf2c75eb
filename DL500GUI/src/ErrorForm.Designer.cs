namespace DL500GUI
{
	partial class ErrorForm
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
			this.iconBox = new System.Windows.Forms.PictureBox();
			this.messageLabel = new System.Windows.Forms.Label();
			this.detailsBox = new System.Windows.Forms.TextBox();
			this.detailsBtn = new System.Windows.Forms.Button();
			this.okBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// iconBox
			// 
			this.iconBox.Location = new System.Drawing.Point(12, 12);
			this.iconBox.Name = "iconBox";
			this.iconBox.Size = new System.Drawing.Size(32, 32);
			this.iconBox.TabIndex = 0;
			this.iconBox.TabStop = false;
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(56, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(400, 48);
			this.messageLabel.TabIndex = 1;
			// 
			// detailsBox
			// 
			this.detailsBox.Location = new System.Drawing.Point(12, 65);
			this.detailsBox.Name = "detailsBox";
			this.detailsBox.Size = new System.Drawing.Size(444, 150);
			this.detailsBox.TabIndex = 2;
			this.detailsBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.detailsBox.Multiline = true;
			this.detailsBox.ReadOnly = true;
			this.detailsBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.detailsBox.Visible = false;
			this.detailsBox.WordWrap = false;
			// 
			// detailsBtn
			// 
			this.detailsBtn.Location = new System.Drawing.Point(12, 70);
			this.detailsBtn.Name = "detailsBtn";
			this.detailsBtn.Size = new System.Drawing.Size(75, 23);
			this.detailsBtn.TabIndex = 3;
			this.detailsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.detailsBtn.UseVisualStyleBackColor = true;
			this.detailsBtn.Click += new System.EventHandler(this.detailsBtn_Click);
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(381, 70);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 4;
			this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.UseVisualStyleBackColor = true;
			// 
			// ErrorForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.okBtn;
			this.ClientSize = new System.Drawing.Size(468, 105);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.detailsBtn);
			this.Controls.Add(this.detailsBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.iconBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorForm";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.PictureBox iconBox;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox detailsBox;
		private System.Windows.Forms.Button detailsBtn;
		private System.Windows.Forms.Button okBtn;
	}
}
