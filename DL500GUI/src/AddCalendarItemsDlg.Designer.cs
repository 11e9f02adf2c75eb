namespace DL500GUI
{
	partial class AddCalendarItemsDlg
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
			this.allList = new System.Windows.Forms.ListBox();
			this.selectedList = new System.Windows.Forms.ListBox();
			this.addBtn = new System.Windows.Forms.Button();
			this.removeBtn = new System.Windows.Forms.Button();
			this.upBtn = new System.Windows.Forms.Button();
			this.downBtn = new System.Windows.Forms.Button();
			this.errorLabel = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// allList
			// 
			this.allList.Location = new System.Drawing.Point(12, 12);
			this.allList.Name = "allList";
			this.allList.Size = new System.Drawing.Size(200, 240);
			this.allList.TabIndex = 0;
			this.allList.IntegralHeight = false;
			this.allList.DoubleClick += new System.EventHandler(this.addBtn_Click);
			// 
			// addBtn
			// 
			this.addBtn.Location = new System.Drawing.Point(222, 90);
			this.addBtn.Name = "addBtn";
			this.addBtn.Size = new System.Drawing.Size(40, 25);
			this.addBtn.TabIndex = 1;
			this.addBtn.UseVisualStyleBackColor = true;
			this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
			// 
			// removeBtn
			// 
			this.removeBtn.Location = new System.Drawing.Point(222, 121);
			this.removeBtn.Name = "removeBtn";
			this.removeBtn.Size = new System.Drawing.Size(40, 25);
			this.removeBtn.TabIndex = 2;
			this.removeBtn.UseVisualStyleBackColor = true;
			this.removeBtn.Click += new System.EventHandler(this.removeBtn_Click);
			// 
			// selectedList
			// 
			this.selectedList.Location = new System.Drawing.Point(272, 12);
			this.selectedList.Name = "selectedList";
			this.selectedList.Size = new System.Drawing.Size(200, 240);
			this.selectedList.TabIndex = 3;
			this.selectedList.IntegralHeight = false;
			this.selectedList.DoubleClick += new System.EventHandler(this.removeBtn_Click);
			// 
			// upBtn
			// 
			this.upBtn.Location = new System.Drawing.Point(482, 90);
			this.upBtn.Name = "upBtn";
			this.upBtn.Size = new System.Drawing.Size(40, 25);
			this.upBtn.TabIndex = 4;
			this.upBtn.UseVisualStyleBackColor = true;
			this.upBtn.Click += new System.EventHandler(this.upBtn_Click);
			// 
			// downBtn
			// 
			this.downBtn.Location = new System.Drawing.Point(482, 121);
			this.downBtn.Name = "downBtn";
			this.downBtn.Size = new System.Drawing.Size(40, 25);
			this.downBtn.TabIndex = 5;
			this.downBtn.UseVisualStyleBackColor = true;
			this.downBtn.Click += new System.EventHandler(this.downBtn_Click);
			// 
			// errorLabel
			// 
			this.errorLabel.Location = new System.Drawing.Point(12, 258);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(300, 30);
			this.errorLabel.TabIndex = 6;
			this.errorLabel.ForeColor = System.Drawing.Color.Red;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(366, 262);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 7;
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.UseVisualStyleBackColor = true;
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(447, 262);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 8;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// AddCalendarItemsDlg
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(534, 297);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.downBtn);
			this.Controls.Add(this.upBtn);
			this.Controls.Add(this.selectedList);
			this.Controls.Add(this.removeBtn);
			this.Controls.Add(this.addBtn);
			this.Controls.Add(this.allList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddCalendarItemsDlg";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ListBox allList;
		private System.Windows.Forms.ListBox selectedList;
		private System.Windows.Forms.Button addBtn;
		private System.Windows.Forms.Button removeBtn;
		private System.Windows.Forms.Button upBtn;
		private System.Windows.Forms.Button downBtn;
		private System.Windows.Forms.Label errorLabel;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
