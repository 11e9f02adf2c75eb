namespace DL500GUI
{
	partial class AddNewRecord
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
			this.firstRadio = new System.Windows.Forms.RadioButton();
			this.posRadio = new System.Windows.Forms.RadioButton();
			this.rangeRadio = new System.Windows.Forms.RadioButton();
			this.fromLabel = new System.Windows.Forms.Label();
			this.fromNumber = new System.Windows.Forms.NumericUpDown();
			this.toLabel = new System.Windows.Forms.Label();
			this.toNumber = new System.Windows.Forms.NumericUpDown();
			this.errorLabel = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fromNumber)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.toNumber)).BeginInit();
			// 
			// firstRadio
			// 
			this.firstRadio.Location = new System.Drawing.Point(12, 12);
			this.firstRadio.Name = "firstRadio";
			this.firstRadio.Size = new System.Drawing.Size(260, 24);
			this.firstRadio.TabIndex = 0;
			this.firstRadio.Text = "First free number";
			this.firstRadio.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.firstRadio.CheckedChanged += new System.EventHandler(this.mode_CheckedChanged);
			// 
			// posRadio
			// 
			this.posRadio.Location = new System.Drawing.Point(12, 40);
			this.posRadio.Name = "posRadio";
			this.posRadio.Size = new System.Drawing.Size(260, 24);
			this.posRadio.TabIndex = 1;
			this.posRadio.Text = "At number";
			this.posRadio.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.posRadio.CheckedChanged += new System.EventHandler(this.mode_CheckedChanged);
			// 
			// rangeRadio
			// 
			this.rangeRadio.Location = new System.Drawing.Point(12, 68);
			this.rangeRadio.Name = "rangeRadio";
			this.rangeRadio.Size = new System.Drawing.Size(260, 24);
			this.rangeRadio.TabIndex = 2;
			this.rangeRadio.Text = "Range of numbers";
			this.rangeRadio.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.rangeRadio.CheckedChanged += new System.EventHandler(this.mode_CheckedChanged);
			// 
			// fromLabel
			// 
			this.fromLabel.Location = new System.Drawing.Point(12, 106);
			this.fromLabel.Name = "fromLabel";
			this.fromLabel.Size = new System.Drawing.Size(50, 16);
			this.fromLabel.TabIndex = 3;
			// 
			// fromNumber
			// 
			this.fromNumber.Location = new System.Drawing.Point(64, 104);
			this.fromNumber.Name = "fromNumber";
			this.fromNumber.Size = new System.Drawing.Size(70, 20);
			this.fromNumber.TabIndex = 4;
			this.fromNumber.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
			this.fromNumber.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.fromNumber.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// toLabel
			// 
			this.toLabel.Location = new System.Drawing.Point(146, 106);
			this.toLabel.Name = "toLabel";
			this.toLabel.Size = new System.Drawing.Size(50, 16);
			this.toLabel.TabIndex = 5;
			// 
			// toNumber
			// 
			this.toNumber.Location = new System.Drawing.Point(198, 104);
			this.toNumber.Name = "toNumber";
			this.toNumber.Size = new System.Drawing.Size(70, 20);
			this.toNumber.TabIndex = 6;
			this.toNumber.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
			this.toNumber.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.toNumber.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// errorLabel
			// 
			this.errorLabel.Location = new System.Drawing.Point(12, 132);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(260, 30);
			this.errorLabel.TabIndex = 7;
			this.errorLabel.ForeColor = System.Drawing.Color.Red;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(116, 168);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 8;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(197, 168);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 9;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// AddNewRecord
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(284, 203);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.toNumber);
			this.Controls.Add(this.toLabel);
			this.Controls.Add(this.fromNumber);
			this.Controls.Add(this.fromLabel);
			this.Controls.Add(this.rangeRadio);
			this.Controls.Add(this.posRadio);
			this.Controls.Add(this.firstRadio);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddNewRecord";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.fromNumber)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.toNumber)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.RadioButton firstRadio;
		private System.Windows.Forms.RadioButton posRadio;
		private System.Windows.Forms.RadioButton rangeRadio;
		private System.Windows.Forms.Label fromLabel;
		private System.Windows.Forms.NumericUpDown fromNumber;
		private System.Windows.Forms.Label toLabel;
		private System.Windows.Forms.NumericUpDown toNumber;
		private System.Windows.Forms.Label errorLabel;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
