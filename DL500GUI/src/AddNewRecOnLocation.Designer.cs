namespace DL500GUI
{
	partial class AddNewRecOnLocation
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
			this.locationLabel = new System.Windows.Forms.Label();
			this.locationCombo = new System.Windows.Forms.ComboBox();
			this.slotsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.countLabel = new System.Windows.Forms.Label();
			this.errorLabel = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// locationLabel
			// 
			this.locationLabel.Location = new System.Drawing.Point(12, 15);
			this.locationLabel.Name = "locationLabel";
			this.locationLabel.Size = new System.Drawing.Size(90, 16);
			this.locationLabel.TabIndex = 0;
			// 
			// locationCombo
			// 
			this.locationCombo.Location = new System.Drawing.Point(108, 12);
			this.locationCombo.Name = "locationCombo";
			this.locationCombo.Size = new System.Drawing.Size(264, 21);
			this.locationCombo.TabIndex = 1;
			this.locationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.locationCombo.SelectedIndexChanged += new System.EventHandler(this.locationCombo_SelectedIndexChanged);
			// 
			// slotsPanel
			// 
			this.slotsPanel.Location = new System.Drawing.Point(12, 42);
			this.slotsPanel.Name = "slotsPanel";
			this.slotsPanel.Size = new System.Drawing.Size(360, 150);
			this.slotsPanel.TabIndex = 2;
			this.slotsPanel.AutoScroll = true;
			this.slotsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			// 
			// countLabel
			// 
			this.countLabel.Location = new System.Drawing.Point(12, 198);
			this.countLabel.Name = "countLabel";
			this.countLabel.Size = new System.Drawing.Size(120, 16);
			this.countLabel.TabIndex = 3;
			// 
			// errorLabel
			// 
			this.errorLabel.Location = new System.Drawing.Point(12, 216);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(360, 16);
			this.errorLabel.TabIndex = 4;
			this.errorLabel.ForeColor = System.Drawing.Color.Red;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(216, 238);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 5;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(297, 238);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 6;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// AddNewRecOnLocation
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(384, 273);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.countLabel);
			this.Controls.Add(this.slotsPanel);
			this.Controls.Add(this.locationCombo);
			this.Controls.Add(this.locationLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddNewRecOnLocation";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label locationLabel;
		private System.Windows.Forms.ComboBox locationCombo;
		private System.Windows.Forms.FlowLayoutPanel slotsPanel;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.Label errorLabel;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
