namespace DL500GUI 
{
    partial class SchedulerForm 
    {
         protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        private void InitializeComponent() 
        {
            System.ComponentModel.ComponentResourceManager resources = (new System.ComponentModel.ComponentResourceManager(typeof(SchedulerForm)));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.scheduleName = new System.Windows.Forms.ToolStripComboBox();
            this.periode = new System.Windows.Forms.ToolStripComboBox();
            this.PrevBtn = new System.Windows.Forms.ToolStripButton();
            this.nextBtn = new System.Windows.Forms.ToolStripButton();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scheduleName,
            this.periode,
            this.PrevBtn,
            this.nextBtn});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // scheduleName
            // 
            this.scheduleName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.scheduleName.Name = "scheduleName";
            resources.ApplyResources(this.scheduleName, "scheduleName");
            this.scheduleName.SelectedIndexChanged += new System.EventHandler(this.scheduleName_SelectedIndexChanged);
            // 
            // periode
            // 
            this.periode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.periode.Name = "periode";
            resources.ApplyResources(this.periode, "periode");
            this.periode.SelectedIndexChanged += new System.EventHandler(this.periode_SelectedIndexChanged);
            // 
            // PrevBtn
            // 
            this.PrevBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.PrevBtn, "PrevBtn");
            this.PrevBtn.Name = "PrevBtn";
            this.PrevBtn.Click += new System.EventHandler(this.PrevBtn_Click);
            // 
            // nextBtn
            // 
            this.nextBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.nextBtn, "nextBtn");
            this.nextBtn.Name = "nextBtn";
            this.nextBtn.Click += new System.EventHandler(this.nextBtn_Click);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.dateTimePicker1, "dateTimePicker1");
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // SchedulerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SchedulerForm";
            this.Load += new System.EventHandler(this.SchedulerForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    
        #region Windows Form Designer generated code

        #endregion
    
        private System.ComponentModel.IContainer components;
    
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripComboBox scheduleName;
        private System.Windows.Forms.ToolStripComboBox periode;
        private System.Windows.Forms.ToolStripButton PrevBtn;
        private System.Windows.Forms.ToolStripButton nextBtn;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Panel panel1;
    } 
}
