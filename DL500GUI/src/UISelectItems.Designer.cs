namespace DL500GUI
{
	partial class UISelectItems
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
			this.recordList = new System.Windows.Forms.ListBox();
			this.selectedList = new System.Windows.Forms.ListBox();
			this.add = new System.Windows.Forms.Button();
			this.addAll = new System.Windows.Forms.Button();
			this.remove = new System.Windows.Forms.Button();
			this.remAll = new System.Windows.Forms.Button();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// recordList
			// 
			this.recordList.Location = new System.Drawing.Point(12, 12);
			this.recordList.Name = "recordList";
			this.recordList.Size = new System.Drawing.Size(230, 264);
			this.recordList.TabIndex = 0;
			this.recordList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
			this.recordList.IntegralHeight = false;
			// 
			// add
			// 
			this.add.Location = new System.Drawing.Point(254, 60);
			this.add.Name = "add";
			this.add.Size = new System.Drawing.Size(52, 25);
			this.add.TabIndex = 1;
			this.add.UseVisualStyleBackColor = true;
			// 
			// addAll
			// 
			this.addAll.Location = new System.Drawing.Point(254, 91);
			this.addAll.Name = "addAll";
			this.addAll.Size = new System.Drawing.Size(52, 25);
			this.addAll.TabIndex = 2;
			this.addAll.UseVisualStyleBackColor = true;
			// 
			// remove
			// 
			this.remove.Location = new System.Drawing.Point(254, 135);
			this.remove.Name = "remove";
			this.remove.Size = new System.Drawing.Size(52, 25);
			this.remove.TabIndex = 3;
			this.remove.UseVisualStyleBackColor = true;
			// 
			// remAll
			// 
			this.remAll.Location = new System.Drawing.Point(254, 166);
			this.remAll.Name = "remAll";
			this.remAll.Size = new System.Drawing.Size(52, 25);
			this.remAll.TabIndex = 4;
			this.remAll.UseVisualStyleBackColor = true;
			// 
			// selectedList
			// 
			this.selectedList.Location = new System.Drawing.Point(318, 12);
			this.selectedList.Name = "selectedList";
			this.selectedList.Size = new System.Drawing.Size(230, 264);
			this.selectedList.TabIndex = 5;
			this.selectedList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.selectedList.IntegralHeight = false;
			// 
			// ok
			// 
			this.ok.Location = new System.Drawing.Point(392, 290);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.TabIndex = 6;
			this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.UseVisualStyleBackColor = true;
			// 
			// cancel
			// 
			this.cancel.Location = new System.Drawing.Point(473, 290);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.TabIndex = 7;
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.UseVisualStyleBackColor = true;
			// 
			// UISelectItems
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(560, 325);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.selectedList);
			this.Controls.Add(this.remAll);
			this.Controls.Add(this.remove);
			this.Controls.Add(this.addAll);
			this.Controls.Add(this.add);
			this.Controls.Add(this.recordList);
			this.MinimizeBox = false;
			this.Name = "UISelectItems";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		protected System.Windows.Forms.ListBox recordList;
		protected System.Windows.Forms.ListBox selectedList;
		protected System.Windows.Forms.Button add;
		protected System.Windows.Forms.Button addAll;
		protected System.Windows.Forms.Button remove;
		protected System.Windows.Forms.Button remAll;
		protected System.Windows.Forms.Button ok;
		protected System.Windows.Forms.Button cancel;
	}
}
