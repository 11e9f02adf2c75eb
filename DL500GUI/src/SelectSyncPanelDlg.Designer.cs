namespace DL500GUI
{
	partial class SelectSyncPanelDlg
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
			this.panelGrid = new System.Windows.Forms.DataGridView();
			this.ignoreLanguageBox = new System.Windows.Forms.CheckBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelGrid)).BeginInit();
			// 
			// panelGrid
			// 
			this.panelGrid.Location = new System.Drawing.Point(12, 12);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(560, 220);
			this.panelGrid.TabIndex = 0;
			this.panelGrid.AllowUserToAddRows = false;
			this.panelGrid.AllowUserToDeleteRows = false;
			this.panelGrid.AllowUserToResizeRows = false;
			this.panelGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panelGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.panelGrid.RowHeadersVisible = false;
			this.panelGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.panelGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.panelGrid_CellContentClick);
			// 
			// ignoreLanguageBox
			// 
			this.ignoreLanguageBox.Location = new System.Drawing.Point(12, 242);
			this.ignoreLanguageBox.Name = "ignoreLanguageBox";
			this.ignoreLanguageBox.Size = new System.Drawing.Size(300, 20);
			this.ignoreLanguageBox.TabIndex = 1;
			this.ignoreLanguageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ignoreLanguageBox.Text = "Keep the language of the panels";
			this.ignoreLanguageBox.UseVisualStyleBackColor = true;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(416, 240);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 2;
			this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.UseVisualStyleBackColor = true;
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(497, 240);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 3;
			this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// SelectSyncPanelDlg
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(584, 275);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.ignoreLanguageBox);
			this.Controls.Add(this.panelGrid);
			this.MinimizeBox = false;
			this.Name = "SelectSyncPanelDlg";
			this.ShowInTaskbar = false;
			this.Text = "Synchronize panels";
			((System.ComponentModel.ISupportInitialize)(this.panelGrid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.DataGridView panelGrid;
		private System.Windows.Forms.CheckBox ignoreLanguageBox;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
	}
}
