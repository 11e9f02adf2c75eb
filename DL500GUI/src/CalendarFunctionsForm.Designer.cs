namespace DL500GUI
{
	partial class CalendarFunctionsForm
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
			this.functionLabel = new System.Windows.Forms.Label();
			this.functionCombo = new System.Windows.Forms.ComboBox();
			this.modeLabel = new System.Windows.Forms.Label();
			this.modeCombo = new System.Windows.Forms.ComboBox();
			this.deviceLabel = new System.Windows.Forms.Label();
			this.deviceCombo = new System.Windows.Forms.ComboBox();
			this.device2Combo = new System.Windows.Forms.ComboBox();
			this.device3Combo = new System.Windows.Forms.ComboBox();
			this.device4Combo = new System.Windows.Forms.ComboBox();
			this.areasLabel = new System.Windows.Forms.Label();
			this.areasList = new System.Windows.Forms.CheckedListBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// functionLabel
			// 
			this.functionLabel.Location = new System.Drawing.Point(12, 15);
			this.functionLabel.Name = "functionLabel";
			this.functionLabel.Size = new System.Drawing.Size(90, 16);
			this.functionLabel.TabIndex = 0;
			this.functionLabel.Text = "Function";
			// 
			// functionCombo
			// 
			this.functionCombo.Location = new System.Drawing.Point(108, 12);
			this.functionCombo.Name = "functionCombo";
			this.functionCombo.Size = new System.Drawing.Size(264, 21);
			this.functionCombo.TabIndex = 1;
			this.functionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.functionCombo.SelectedIndexChanged += new System.EventHandler(this.functionCombo_SelectedIndexChanged);
			// 
			// modeLabel
			// 
			this.modeLabel.Location = new System.Drawing.Point(12, 42);
			this.modeLabel.Name = "modeLabel";
			this.modeLabel.Size = new System.Drawing.Size(90, 16);
			this.modeLabel.TabIndex = 2;
			this.modeLabel.Text = "Mode";
			// 
			// modeCombo
			// 
			this.modeCombo.Location = new System.Drawing.Point(108, 39);
			this.modeCombo.Name = "modeCombo";
			this.modeCombo.Size = new System.Drawing.Size(264, 21);
			this.modeCombo.TabIndex = 3;
			this.modeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// deviceLabel
			// 
			this.deviceLabel.Location = new System.Drawing.Point(12, 69);
			this.deviceLabel.Name = "deviceLabel";
			this.deviceLabel.Size = new System.Drawing.Size(90, 16);
			this.deviceLabel.TabIndex = 4;
			this.deviceLabel.Text = "Device";
			// 
			// deviceCombo
			// 
			this.deviceCombo.Location = new System.Drawing.Point(108, 66);
			this.deviceCombo.Name = "deviceCombo";
			this.deviceCombo.Size = new System.Drawing.Size(264, 21);
			this.deviceCombo.TabIndex = 5;
			this.deviceCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// device2Combo
			// 
			this.device2Combo.Location = new System.Drawing.Point(108, 93);
			this.device2Combo.Name = "device2Combo";
			this.device2Combo.Size = new System.Drawing.Size(264, 21);
			this.device2Combo.TabIndex = 6;
			this.device2Combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// device3Combo
			// 
			this.device3Combo.Location = new System.Drawing.Point(108, 120);
			this.device3Combo.Name = "device3Combo";
			this.device3Combo.Size = new System.Drawing.Size(264, 21);
			this.device3Combo.TabIndex = 7;
			this.device3Combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// device4Combo
			// 
			this.device4Combo.Location = new System.Drawing.Point(108, 147);
			this.device4Combo.Name = "device4Combo";
			this.device4Combo.Size = new System.Drawing.Size(264, 21);
			this.device4Combo.TabIndex = 8;
			this.device4Combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// areasLabel
			// 
			this.areasLabel.Location = new System.Drawing.Point(12, 177);
			this.areasLabel.Name = "areasLabel";
			this.areasLabel.Size = new System.Drawing.Size(90, 16);
			this.areasLabel.TabIndex = 9;
			// 
			// areasList
			// 
			this.areasList.Location = new System.Drawing.Point(108, 177);
			this.areasList.Name = "areasList";
			this.areasList.Size = new System.Drawing.Size(264, 124);
			this.areasList.TabIndex = 10;
			this.areasList.CheckOnClick = true;
			this.areasList.IntegralHeight = false;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(216, 312);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 11;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(297, 312);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 12;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// CalendarFunctionsForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(384, 347);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.areasList);
			this.Controls.Add(this.areasLabel);
			this.Controls.Add(this.device4Combo);
			this.Controls.Add(this.device3Combo);
			this.Controls.Add(this.device2Combo);
			this.Controls.Add(this.deviceCombo);
			this.Controls.Add(this.deviceLabel);
			this.Controls.Add(this.modeCombo);
			this.Controls.Add(this.modeLabel);
			this.Controls.Add(this.functionCombo);
			this.Controls.Add(this.functionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CalendarFunctionsForm";
			this.ShowInTaskbar = false;
			this.Text = "Function";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label functionLabel;
		private System.Windows.Forms.ComboBox functionCombo;
		private System.Windows.Forms.Label modeLabel;
		private System.Windows.Forms.ComboBox modeCombo;
		private System.Windows.Forms.Label deviceLabel;
		private System.Windows.Forms.ComboBox deviceCombo;
		private System.Windows.Forms.ComboBox device2Combo;
		private System.Windows.Forms.ComboBox device3Combo;
		private System.Windows.Forms.ComboBox device4Combo;
		private System.Windows.Forms.Label areasLabel;
		private System.Windows.Forms.CheckedListBox areasList;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
