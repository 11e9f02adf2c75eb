namespace DL500GUI
{
	partial class ChangeEncryptionKeyForm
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
			this.keyOneLabel = new System.Windows.Forms.Label();
			this.keyOneBox = new System.Windows.Forms.TextBox();
			this.keyTwoLabel = new System.Windows.Forms.Label();
			this.keyTwoBox = new System.Windows.Forms.TextBox();
			this.errorLabel = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// keyOneLabel
			// 
			this.keyOneLabel.Location = new System.Drawing.Point(12, 15);
			this.keyOneLabel.Name = "keyOneLabel";
			this.keyOneLabel.Size = new System.Drawing.Size(90, 16);
			this.keyOneLabel.TabIndex = 0;
			this.keyOneLabel.Text = "Key 1";
			// 
			// keyOneBox
			// 
			this.keyOneBox.Location = new System.Drawing.Point(108, 12);
			this.keyOneBox.Name = "keyOneBox";
			this.keyOneBox.Size = new System.Drawing.Size(164, 20);
			this.keyOneBox.TabIndex = 1;
			// 
			// keyTwoLabel
			// 
			this.keyTwoLabel.Location = new System.Drawing.Point(12, 43);
			this.keyTwoLabel.Name = "keyTwoLabel";
			this.keyTwoLabel.Size = new System.Drawing.Size(90, 16);
			this.keyTwoLabel.TabIndex = 2;
			this.keyTwoLabel.Text = "Key 2";
			// 
			// keyTwoBox
			// 
			this.keyTwoBox.Location = new System.Drawing.Point(108, 40);
			this.keyTwoBox.Name = "keyTwoBox";
			this.keyTwoBox.Size = new System.Drawing.Size(164, 20);
			this.keyTwoBox.TabIndex = 3;
			// 
			// errorLabel
			// 
			this.errorLabel.Location = new System.Drawing.Point(12, 68);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(260, 30);
			this.errorLabel.TabIndex = 4;
			this.errorLabel.ForeColor = System.Drawing.Color.Red;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(116, 104);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 5;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(197, 104);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 6;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// ChangeEncryptionKeyForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(284, 139);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.keyTwoBox);
			this.Controls.Add(this.keyTwoLabel);
			this.Controls.Add(this.keyOneBox);
			this.Controls.Add(this.keyOneLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeEncryptionKeyForm";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label keyOneLabel;
		private System.Windows.Forms.TextBox keyOneBox;
		private System.Windows.Forms.Label keyTwoLabel;
		private System.Windows.Forms.TextBox keyTwoBox;
		private System.Windows.Forms.Label errorLabel;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
