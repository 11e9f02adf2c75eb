namespace DL500GUI
{
	partial class FilterDlg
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
			this.sourceHeader = new System.Windows.Forms.Label();
			this.eventHeader = new System.Windows.Forms.Label();
			this.objectHeader = new System.Windows.Forms.Label();
			this.invertHeader = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// sourceHeader
			// 
			this.sourceHeader.Location = new System.Drawing.Point(12, 10);
			this.sourceHeader.Name = "sourceHeader";
			this.sourceHeader.Size = new System.Drawing.Size(150, 16);
			this.sourceHeader.TabIndex = 0;
			// 
			// eventHeader
			// 
			this.eventHeader.Location = new System.Drawing.Point(168, 10);
			this.eventHeader.Name = "eventHeader";
			this.eventHeader.Size = new System.Drawing.Size(170, 16);
			this.eventHeader.TabIndex = 1;
			// 
			// objectHeader
			// 
			this.objectHeader.Location = new System.Drawing.Point(344, 10);
			this.objectHeader.Name = "objectHeader";
			this.objectHeader.Size = new System.Drawing.Size(64, 16);
			this.objectHeader.TabIndex = 2;
			// 
			// invertHeader
			// 
			this.invertHeader.Location = new System.Drawing.Point(410, 10);
			this.invertHeader.Name = "invertHeader";
			this.invertHeader.Size = new System.Drawing.Size(60, 16);
			this.invertHeader.TabIndex = 3;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(368, 160);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 4;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(449, 160);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 5;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// FilterDlg
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(536, 195);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.invertHeader);
			this.Controls.Add(this.objectHeader);
			this.Controls.Add(this.eventHeader);
			this.Controls.Add(this.sourceHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterDlg";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label sourceHeader;
		private System.Windows.Forms.Label eventHeader;
		private System.Windows.Forms.Label objectHeader;
		private System.Windows.Forms.Label invertHeader;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
