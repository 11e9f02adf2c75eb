/*
 * Tracks an area set or unset operation as a list of four steps plus a list of open problems,
 * driven from outside through the IAreaArmDialog methods. The caller moves the step marker with
 * SetCurrentStep, fills or trims the problem list with DisplayProblemsList and ProblemSolved, and
 * finishes with OperationComplete. User actions go back out through events: SolveAllProblems
 * carries the problems still listed, Skip carries null, and WindowClose fires after the form
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using DL500.Utilities;
using DL500.Config;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window for Area arming / disarming.
	/// </summary>
	internal class AreaArmDlg : Form, IAreaArmDialog, ICommandControlGenericDialog
	{
		private IContainer components;

		private GroupBox gbSteps;
		private Button btnCancel;
		private Button btnInhibitAll;
		private Button btnSkip;
		private ListView lvSteps;
		private ImageList ilSteps;
		private ListView lvProblems;
		private ImageList ilProblems;
		private Label labelEvents;
		
		/// <summary>
		/// Order lines up with the ilProblems image keys at indexes 0 to 5 (zone, area, ras, dgp,
		/// panel, communication); reordering one without the other mismatches the icons.
		/// </summary>
		private static readonly ClassID[] problemImages = new[] {
			ClassID.Zone, ClassID.Area, ClassID.RAS, ClassID.DGP, ClassID.Panel, ClassID.CommPath
		};

		/// <summary>
		/// True builds the setting steps and the forced-set caption, false the unsetting steps and
		/// the skip caption. Both action buttons start hidden until SetCurrentStep reveals them.
		/// </summary>
		public AreaArmDlg(bool set)
		{
			InitializeComponent();

			btnInhibitAll.Enabled = false;
			btnInhibitAll.Visible = false;
			btnSkip.Enabled = false;
			btnSkip.Visible = false;
			lvProblems.Items.Clear();

			lvSteps.BeginUpdate();

			lvSteps.Items.Clear();
			if (set)
			{
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.InhibitFaults));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.InhibitActive));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.ConfirmInhibited));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.Setting));
				btnSkip.Text = CultureResources.GetString("FORCED_SET_NAME");
				Text = CultureResources.GetString("AREA_SETTING_NAME");
			}
			else
			{
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.Disarming));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.ConfirmAlarms));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.ConfirmFaults));
				lvSteps.Items.Add(CreateOperationStep(ArmDisarmOperationStep.Disarmed));
				btnSkip.Text = CultureResources.GetString("SKIP_NAME");
				Text = CultureResources.GetString("AREA_UNSETTING_NAME");
			}

			lvSteps.EndUpdate();
		}

		#region Dialog interface

		public event Action<List<ControlAreaAlarm>> SolveAllProblems;
		public event EventHandler WindowClose;
		public event Action<object> Skip;

		public void DisplayError(string message)
		{
			MessageBox.Show(this, message, CultureResources.GetString("ERROR_NAME"), 
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void DisplayWarning(string message)
		{
			MessageBox.Show(this, message, CultureResources.GetString("WARNING_NAME"),
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Redraws every step marker first, then configures the two buttons. ConfirmInhibited shows
		/// Skip but leaves it disabled, the confirm and inhibit steps enable both, and any other
		/// step hides both.
		/// </summary>
		public void SetCurrentStep(ArmDisarmOperationStep step)
		{
			foreach (ListViewItem item in lvSteps.Items)
				UpdateImageIndex(item, step);

			switch (step)
			{
				case ArmDisarmOperationStep.ConfirmInhibited:
					btnInhibitAll.Text = CultureResources.GetString("CONFIRM_ALL_NAME");
					btnInhibitAll.Enabled = true;
					btnInhibitAll.Visible = true;
					btnSkip.Enabled = false;
					btnSkip.Visible = true;
					break;
				case ArmDisarmOperationStep.ConfirmAlarms:
				case ArmDisarmOperationStep.ConfirmFaults:
					btnInhibitAll.Text = CultureResources.GetString("CONFIRM_ALL_NAME");
					btnInhibitAll.Enabled = true;
					btnInhibitAll.Visible = true;
					btnSkip.Enabled = true;
					btnSkip.Visible = true;
					break;
				case ArmDisarmOperationStep.InhibitFaults:
				case ArmDisarmOperationStep.InhibitActive:
					btnInhibitAll.Text = CultureResources.GetString("INHIBIT_ALL_NAME");
					btnInhibitAll.Enabled = true;
					btnInhibitAll.Visible = true;
					btnSkip.Enabled = true;
					btnSkip.Visible = true;
					break;
				default:
					btnInhibitAll.Enabled = false;
					btnInhibitAll.Visible = false;
					btnSkip.Enabled = false;
					btnSkip.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Replaces the whole list and re-enables both buttons, which a click on either disables;
		/// an empty list still enables them.
		/// </summary>
		public void DisplayProblemsList(List<ControlAreaAlarm> problems)
		{
			lvProblems.Items.Clear();

			foreach (ControlAreaAlarm alarm in problems)
				lvProblems.Items.Add(alarm.AsListViewItem(problemImages));

			btnInhibitAll.Enabled = true;
			btnSkip.Enabled = true;
		}

		/// <summary>
		/// Going through SetCurrentStep updates every marker and hides both action buttons before
		/// Cancel is relabelled Close.
		/// </summary>
		public void OperationComplete() 
		{
			SetCurrentStep(ArmDisarmOperationStep.OperationComplete);
			btnCancel.Text = CultureResources.GetString("CLOSE_NAME");
		}

		/// <summary>
		/// The object casts make == compare references even if ControlAreaAlarm overloads it. Only
		/// the first match is removed; an unknown problem leaves the list unchanged.
		/// </summary>
		public void ProblemSolved(ControlAreaAlarm problem) 
		{
			ListViewItem itemToDelete = null;
			foreach (ListViewItem item in lvProblems.Items)
			{
				if ((object)(ControlAreaAlarm)item.Tag == (object)problem)
				{
					itemToDelete = item;
					break;
				}
			}
			if (itemToDelete != null)
				lvProblems.Items.Remove(itemToDelete);
		}

		public void ProblemNotSolved(ControlAreaAlarm problem) { }

		public void ClearProblemsList() 
		{
			lvProblems.Items.Clear();
		}

		#endregion
		
		#region Form and code internals


		#region Code internals

		private static ListViewItem CreateOperationStep(ArmDisarmOperationStep step)
		{
			var invariant = CultureInfo.InvariantCulture;
			// The resource key comes from the enum name, e.g. ConfirmAlarms gives
			// CONFIRMALARMS_NAME; invariant casing keeps the key stable under cultures with
			// special casing rules. The integer value goes into Tag for UpdateImageIndex.
			var name = step.ToString(invariant).ToUpper(invariant) + "_NAME";
			return new ListViewItem(CultureResources.GetString(name))
			       	{
			       		Tag = (int)step
			       	};
		}

		private static void UpdateImageIndex(ListViewItem item, ArmDisarmOperationStep currentStep)
		{
			// Sign of current minus this step gives -1 (no image) for steps with a higher value, 0
			// (marker.ico) for the current step and 1 (ok.ico) for lower ones; e.g. current 3,
			// item 1 gives Sign(2) = 1.
			item.ImageIndex = Math.Sign((int) currentStep - (int) item.Tag);
		}

		#endregion

		#region UI Event Handlers

		private void AreaArmDlg_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (WindowClose != null)
				WindowClose(sender, e);
		}

		/// <summary>
		/// Disables itself at once so a second click cannot resend. Only with a handler attached
		/// does it also disable Skip and pass a fresh list of the problems still shown.
		/// </summary>
		private void InhibitAll_Click(object sender, EventArgs e)
		{
			btnInhibitAll.Enabled = false;
			if (SolveAllProblems != null)
			{
				btnSkip.Enabled = false;
				var problems = new List<ControlAreaAlarm>();
				foreach (ListViewItem item in lvProblems.Items)
				{
					var problem = (ControlAreaAlarm)item.Tag;
					problems.Add(problem);
				}
				SolveAllProblems(problems);
			}
		}

		/// <summary>
		/// Same pattern as InhibitAll_Click, raising Skip with a null argument.
		/// </summary>
		private void Skip_Click(object sender, EventArgs e)
		{
			btnSkip.Enabled = false;
			if (Skip != null)
			{
				btnInhibitAll.Enabled = false;
				Skip(null);
			}
		}

		private void Problems_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			e.Item.Selected = false; // always unselect items
		}

		#endregion

		#region Windows Form Designer Code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AreaArmDlg));
			this.gbSteps = new GroupBox();
			this.lvSteps = new ListView();
			this.ilSteps = new ImageList(this.components);
			this.btnCancel = new Button();
			this.btnInhibitAll = new Button();
			this.btnSkip = new Button();
			this.lvProblems = new ListView();
			this.ilProblems = new ImageList(this.components);
			this.labelEvents = new Label();
			this.gbSteps.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbSteps
			// 
			this.gbSteps.Controls.Add(this.lvSteps);
			resources.ApplyResources(this.gbSteps, "gbSteps");
			this.gbSteps.Name = "gbSteps";
			this.gbSteps.TabStop = false;
			// 
			// lvSteps
			// 
			this.lvSteps.BackColor = SystemColors.Control;
			this.lvSteps.BorderStyle = BorderStyle.None;
			resources.ApplyResources(this.lvSteps, "lvSteps");
			this.lvSteps.Name = "lvSteps";
			this.lvSteps.SmallImageList = this.ilSteps;
			this.lvSteps.StateImageList = this.ilSteps;
			this.lvSteps.TabStop = false;
			this.lvSteps.UseCompatibleStateImageBehavior = false;
			this.lvSteps.View = View.List;
			// 
			// ilSteps
			// 
			this.ilSteps.ImageStream = ((ImageListStreamer)(resources.GetObject("ilSteps.ImageStream")));
			this.ilSteps.TransparentColor = Color.Transparent;
			this.ilSteps.Images.SetKeyName(0, "marker.ico");
			this.ilSteps.Images.SetKeyName(1, "ok.ico");
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnInhibitAll
			// 
			resources.ApplyResources(this.btnInhibitAll, "btnInhibitAll");
			this.btnInhibitAll.Name = "btnInhibitAll";
			this.btnInhibitAll.UseVisualStyleBackColor = true;
			this.btnInhibitAll.Click += new System.EventHandler(this.InhibitAll_Click);
			// 
			// btnSkip
			// 
			resources.ApplyResources(this.btnSkip, "btnSkip");
			this.btnSkip.Name = "btnSkip";
			this.btnSkip.UseVisualStyleBackColor = true;
			this.btnSkip.Click += new System.EventHandler(this.Skip_Click);
			// 
			// lvProblems
			// 
			this.lvProblems.BackColor = SystemColors.Info;
			this.lvProblems.BorderStyle = BorderStyle.FixedSingle;
			resources.ApplyResources(this.lvProblems, "lvProblems");
			this.lvProblems.Name = "lvProblems";
			this.lvProblems.SmallImageList = this.ilProblems;
			this.lvProblems.UseCompatibleStateImageBehavior = false;
			this.lvProblems.View = View.List;
			this.lvProblems.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.Problems_ItemSelectionChanged);
			// 
			// ilProblems
			// 
			this.ilProblems.ImageStream = ((ImageListStreamer)(resources.GetObject("ilProblems.ImageStream")));
			this.ilProblems.TransparentColor = Color.Transparent;
			this.ilProblems.Images.SetKeyName(0, "zone.gif");
			this.ilProblems.Images.SetKeyName(1, "area.gif");
			this.ilProblems.Images.SetKeyName(2, "ras.gif");
			this.ilProblems.Images.SetKeyName(3, "dgp.gif");
			this.ilProblems.Images.SetKeyName(4, "panel.gif");
			this.ilProblems.Images.SetKeyName(5, "communication.gif");
			// 
			// labelEvents
			// 
			resources.ApplyResources(this.labelEvents, "labelEvents");
			this.labelEvents.Name = "labelEvents";
			// 
			// AreaArmDlg
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.labelEvents);
			this.Controls.Add(this.lvProblems);
			this.Controls.Add(this.btnSkip);
			this.Controls.Add(this.btnInhibitAll);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.gbSteps);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "AreaArmDlg";
			this.FormClosed += new FormClosedEventHandler(this.AreaArmDlg_FormClosed);
			this.gbSteps.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#endregion

		#region ICommandControlGenericDialog Members

		/// <summary>
		/// Form.Close raises FormClosed, which in turn fires WindowClose.
		/// </summary>
		void ICommandControlGenericDialog.Close()
		{
			Close();
		}

		#endregion

	}


}
