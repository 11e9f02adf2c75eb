namespace DL500GUI
{
    partial class PanelTemplateInfo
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelTemplateInfo));
            this.OKBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.modelComboBox = new System.Windows.Forms.ComboBox();
            this.firmwareComboBox = new System.Windows.Forms.ComboBox();
            this.conversionGroup = new System.Windows.Forms.GroupBox();
            this.templateLabel = new System.Windows.Forms.Label();
            this.templateComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.modelSelLabel = new System.Windows.Forms.Label();
            this.conversionCheckBox = new System.Windows.Forms.CheckBox();
            this.modelLabel = new System.Windows.Forms.Label();
            this.firmwareLabel = new System.Windows.Forms.Label();
            this.modelData = new System.Windows.Forms.Label();
            this.firmwareData = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.conversionGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // OKBtn
            // 
            this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.OKBtn, "OKBtn");
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.UseVisualStyleBackColor = true;
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.CancelBtn, "CancelBtn");
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // modelComboBox
            // 
            this.modelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modelComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.modelComboBox, "modelComboBox");
            this.modelComboBox.Name = "modelComboBox";
            this.modelComboBox.SelectedIndexChanged += new System.EventHandler(this.modelComboBox_SelectedIndexChanged);
            // 
            // firmwareComboBox
            // 
            this.firmwareComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.firmwareComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.firmwareComboBox, "firmwareComboBox");
            this.firmwareComboBox.Name = "firmwareComboBox";
            // 
            // conversionGroup
            // 
            this.conversionGroup.Controls.Add(this.templateLabel);
            this.conversionGroup.Controls.Add(this.templateComboBox);
            this.conversionGroup.Controls.Add(this.label2);
            this.conversionGroup.Controls.Add(this.modelSelLabel);
            this.conversionGroup.Controls.Add(this.firmwareComboBox);
            this.conversionGroup.Controls.Add(this.modelComboBox);
            resources.ApplyResources(this.conversionGroup, "conversionGroup");
            this.conversionGroup.Name = "conversionGroup";
            this.conversionGroup.TabStop = false;
            // 
            // templateLabel
            // 
            resources.ApplyResources(this.templateLabel, "templateLabel");
            this.templateLabel.Name = "templateLabel";
            // 
            // templateComboBox
            // 
            this.templateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.templateComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.templateComboBox, "templateComboBox");
            this.templateComboBox.Name = "templateComboBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // modelSelLabel
            // 
            resources.ApplyResources(this.modelSelLabel, "modelSelLabel");
            this.modelSelLabel.Name = "modelSelLabel";
            // 
            // conversionCheckBox
            // 
            resources.ApplyResources(this.conversionCheckBox, "conversionCheckBox");
            this.conversionCheckBox.Name = "conversionCheckBox";
            this.conversionCheckBox.UseVisualStyleBackColor = true;
            this.conversionCheckBox.CheckedChanged += new System.EventHandler(this.conversionCheckBox_CheckedChanged);
            // 
            // modelLabel
            // 
            resources.ApplyResources(this.modelLabel, "modelLabel");
            this.modelLabel.Name = "modelLabel";
            // 
            // firmwareLabel
            // 
            resources.ApplyResources(this.firmwareLabel, "firmwareLabel");
            this.firmwareLabel.Name = "firmwareLabel";
            // 
            // modelData
            // 
            resources.ApplyResources(this.modelData, "modelData");
            this.modelData.Name = "modelData";
            // 
            // firmwareData
            // 
            resources.ApplyResources(this.firmwareData, "firmwareData");
            this.firmwareData.Name = "firmwareData";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // PanelTemplateInfo
            // 
            this.AcceptButton = this.OKBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.Controls.Add(this.firmwareData);
            this.Controls.Add(this.modelData);
            this.Controls.Add(this.modelLabel);
            this.Controls.Add(this.firmwareLabel);
            this.Controls.Add(this.conversionCheckBox);
            this.Controls.Add(this.conversionGroup);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PanelTemplateInfo";
            this.Load += new System.EventHandler(this.PanelTemplateInfo_Load);
            this.conversionGroup.ResumeLayout(false);
            this.conversionGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button OKBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.ComboBox modelComboBox;
        private System.Windows.Forms.ComboBox firmwareComboBox;
        private System.Windows.Forms.GroupBox conversionGroup;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label modelSelLabel;
        private System.Windows.Forms.CheckBox conversionCheckBox;
        private System.Windows.Forms.Label modelLabel;
        private System.Windows.Forms.Label firmwareLabel;
        private System.Windows.Forms.Label modelData;
        private System.Windows.Forms.Label firmwareData;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox templateComboBox;
        private System.Windows.Forms.Label templateLabel;
    }
}
