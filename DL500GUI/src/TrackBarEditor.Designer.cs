namespace DL500GUI
{
	partial class TrackBarEditor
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
			this.trackBar = new System.Windows.Forms.TrackBar();
			this.minLabel = new System.Windows.Forms.Label();
			this.maxLabel = new System.Windows.Forms.Label();
			this.valueLabel = new System.Windows.Forms.Label();
			this.defaultBtn = new System.Windows.Forms.Button();
			this.okBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
			// 
			// trackBar
			// 
			this.trackBar.Location = new System.Drawing.Point(4, 4);
			this.trackBar.Name = "trackBar";
			this.trackBar.Size = new System.Drawing.Size(232, 45);
			this.trackBar.TabIndex = 0;
			this.trackBar.ValueChanged += new System.EventHandler(this.trackBar_ValueChanged);
			// 
			// minLabel
			// 
			this.minLabel.Location = new System.Drawing.Point(4, 50);
			this.minLabel.Name = "minLabel";
			this.minLabel.Size = new System.Drawing.Size(70, 16);
			this.minLabel.TabIndex = 1;
			// 
			// valueLabel
			// 
			this.valueLabel.Location = new System.Drawing.Point(78, 50);
			this.valueLabel.Name = "valueLabel";
			this.valueLabel.Size = new System.Drawing.Size(84, 16);
			this.valueLabel.TabIndex = 2;
			this.valueLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// maxLabel
			// 
			this.maxLabel.Location = new System.Drawing.Point(166, 50);
			this.maxLabel.Name = "maxLabel";
			this.maxLabel.Size = new System.Drawing.Size(70, 16);
			this.maxLabel.TabIndex = 3;
			this.maxLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// defaultBtn
			// 
			this.defaultBtn.Location = new System.Drawing.Point(4, 70);
			this.defaultBtn.Name = "defaultBtn";
			this.defaultBtn.Size = new System.Drawing.Size(75, 23);
			this.defaultBtn.TabIndex = 4;
			this.defaultBtn.Text = "Default";
			this.defaultBtn.UseVisualStyleBackColor = true;
			this.defaultBtn.Click += new System.EventHandler(this.defaultBtn_Click);
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(161, 70);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 5;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// TrackBarEditor
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(240, 97);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.defaultBtn);
			this.Controls.Add(this.maxLabel);
			this.Controls.Add(this.valueLabel);
			this.Controls.Add(this.minLabel);
			this.Controls.Add(this.trackBar);
			this.KeyPreview = true;
			this.Name = "TrackBarEditor";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TrackBarEditor_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TrackBar trackBar;
		private System.Windows.Forms.Label minLabel;
		private System.Windows.Forms.Label maxLabel;
		private System.Windows.Forms.Label valueLabel;
		private System.Windows.Forms.Button defaultBtn;
		private System.Windows.Forms.Button okBtn;
	}
}
