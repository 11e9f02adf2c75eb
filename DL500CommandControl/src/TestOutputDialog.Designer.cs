namespace DL500.CommandControl
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Resources;
	using System.Windows.Forms;

	partial class TestOutputDialog
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		/// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Form

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TestOutputDialog));
			this.labelSelectedOutput = new Label();
			this.comboBoxSelectedOutput = new ComboBox();
			this.buttonActivate = new Button();
			this.buttonDeactivate = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			//
			// labelSelectedOutput
			//
			resources.ApplyResources(this.labelSelectedOutput, "labelSelectedOutput");
			this.labelSelectedOutput.Name = "labelSelectedOutput";
			//
			// comboBoxSelectedOutput
			//
			this.comboBoxSelectedOutput.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxSelectedOutput, "comboBoxSelectedOutput");
			this.comboBoxSelectedOutput.Name = "comboBoxSelectedOutput";
			this.comboBoxSelectedOutput.SelectedIndexChanged += this.SelectedOutput_SelectedIndexChanged;
			//
			// buttonActivate
			//
			resources.ApplyResources(this.buttonActivate, "buttonActivate");
			this.buttonActivate.Name = "buttonActivate";
			this.buttonActivate.UseVisualStyleBackColor = true;
			this.buttonActivate.Click += this.Activate_Click;
			//
			// buttonDeactivate
			//
			resources.ApplyResources(this.buttonDeactivate, "buttonDeactivate");
			this.buttonDeactivate.Name = "buttonDeactivate";
			this.buttonDeactivate.UseVisualStyleBackColor = true;
			this.buttonDeactivate.Click += this.Deactivate_Click;
			//
			// buttonClose
			//
			this.buttonClose.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.UseVisualStyleBackColor = true;
			//
			// TestOutputDialog
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonDeactivate);
			this.Controls.Add(this.buttonActivate);
			this.Controls.Add(this.comboBoxSelectedOutput);
			this.Controls.Add(this.labelSelectedOutput);
			this.Name = "TestOutputDialog";
			this.FormClosed += this.TestOutputDialog_FormClosed;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label labelSelectedOutput;
		private ComboBox comboBoxSelectedOutput;
		private Button buttonActivate;
		private Button buttonDeactivate;
		private Button buttonClose;
	}
}
