namespace DL500GUI 
{
    partial class StartStopTimeDlg 
    {
         protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartStopTimeDlg));
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OkBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.startMonthCombo = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.startDayCombo = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.stopMonthCombo = new System.Windows.Forms.ComboBox();
            this.stopDayCombo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.CancelBtn, "CancelBtn");
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.OkBtn, "OkBtn");
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // startMonthCombo
            // 
            this.startMonthCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startMonthCombo.FormattingEnabled = true;
            resources.ApplyResources(this.startMonthCombo, "startMonthCombo");
            this.startMonthCombo.Name = "startMonthCombo";
            this.startMonthCombo.SelectedIndexChanged += new System.EventHandler(this.startMonthCombo_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // startDayCombo
            // 
            this.startDayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startDayCombo.FormattingEnabled = true;
            resources.ApplyResources(this.startDayCombo, "startDayCombo");
            this.startDayCombo.Name = "startDayCombo";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // stopMonthCombo
            // 
            this.stopMonthCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stopMonthCombo.FormattingEnabled = true;
            resources.ApplyResources(this.stopMonthCombo, "stopMonthCombo");
            this.stopMonthCombo.Name = "stopMonthCombo";
            this.stopMonthCombo.SelectedIndexChanged += new System.EventHandler(this.stopMonthCombo_SelectedIndexChanged);
            // 
            // stopDayCombo
            // 
            this.stopDayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stopDayCombo.FormattingEnabled = true;
            resources.ApplyResources(this.stopDayCombo, "stopDayCombo");
            this.stopDayCombo.Name = "stopDayCombo";
            // 
            // StartStopTimeDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stopDayCombo);
            this.Controls.Add(this.stopMonthCombo);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.startDayCombo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.startMonthCombo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "StartStopTimeDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Windows Form Designer generated code
        #endregion
    
        private System.ComponentModel.IContainer components;
    
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox startMonthCombo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox startDayCombo;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox stopMonthCombo;
        private System.Windows.Forms.ComboBox stopDayCombo;
    }
}
