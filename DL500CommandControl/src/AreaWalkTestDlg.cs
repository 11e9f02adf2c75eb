/*
 * Runs a walk test: the caller supplies the items to test, the user presses Start, and each
 * reported event redraws the list and recounts tested items for the progress bar. The list view is
 * virtual and builds each row on demand from the items array, so DisplayWalkTestList must run
 * before rows are shown or events arrive. The start button is disabled on click and re-enabled
 * only through WalkTestReadyToStart.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DL500.Utilities;
using DL500.Config;

namespace DL500.CommandControl
{
	/// <summary>
	/// Dialog window for walk test.
	/// </summary>
	public class AreaWalkTestDlg : Form, IAreaWalkTestDialog, ICommandControlGenericDialog
	{
		private IContainer components;

		#region UI Controls

		#region Designer defined

		private ProgressBar pbProgress;
		private Button btnCancel;
		private Button btnStartWalk;
		private ListView listViewWalkTestItems;
		private ImageList imageList;

		#endregion

		#endregion

		#region UI event handlers


		/// <summary>
		/// The button is disabled only when a handler listens; with none, it stays enabled and the
		/// click does nothing.
		/// </summary>
		private void StartWalk_Click(object sender, EventArgs e)
		{
			if (StartWalk != null)
			{
				btnStartWalk.Enabled = false;
				StartWalk(null);
			}
		}


		private void AreaWalkTestDlg_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (WindowClose != null)
				WindowClose(sender, e);
		}


		/// <summary>
		/// Called by the virtual list for each row it draws; image 0 (ok.ico) marks a tested item,
		/// -1 shows none.
		/// </summary>
		private void WalkTestItems_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			var test = items[e.ItemIndex];
			e.Item = new ListViewItem(test.ToString(), test.IsTested ? 0 : -1);
		}

		private void WalkTestItems_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			e.Item.Selected = false;
		}

		#endregion

		/// <summary>
		/// Filled by DisplayWalkTestList and null until then.
		/// </summary>
		WalkTestListItem[] items;

		public AreaWalkTestDlg()
		{
			InitializeComponent();

			pbProgress.Value = 0;
		}

		#region Dialog

		/// <summary>
		/// Event is invoked when walk test is starting.
		/// </summary>
		public event Action<object> StartWalk;

		/// <summary>
		/// Event is fired when a dialog is closed.
		/// </summary>
		public event EventHandler WindowClose;

		public void DisplayWalkTestList(List<WalkTestListItem> walkTestItems)
		{
			// A new array keeps the row count fixed at VirtualListSize even if the caller's list
			// changes later.
			items = walkTestItems.ToArray();
			listViewWalkTestItems.VirtualListSize = items.Length;
			pbProgress.Value = 0;
			pbProgress.Maximum = walkTestItems.Count;
		}

		/// <summary>
		/// Called when walk test is finished.
		/// </summary>
		public void WalkTestFinished()
		{
			listViewWalkTestItems.Invalidate();
			listViewWalkTestItems.Refresh();
			// In virtual mode Items.Count equals VirtualListSize, which also equals Maximum, so
			// the bar shows full.
			pbProgress.Value = listViewWalkTestItems.Items.Count;
			MessageBox.Show(this, CultureResources.GetString("WALK_TEST_FINISHED_NAME"), 
				CultureResources.GetString("WALK_TEST_FINISHED_CAPTION_NAME"), 
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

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

		public void WalkTestReadyToStart()
		{
			btnStartWalk.Enabled = true;
		}

		public void WalkTestEvent(WalkTestListItem tested)
		{
			// Invalidate plus Refresh makes the virtual rows rebuild now so new tested icons
			// appear. Progress is recounted over all items, e.g. 3 of 10 tested sets the bar to 3
			// whichever item arrived.
			listViewWalkTestItems.Invalidate();
			listViewWalkTestItems.Refresh();
			Predicate<WalkTestListItem> predicate = (item) => item.IsTested;
			int tested_count = Array.FindAll(items, predicate).Length;
			pbProgress.Value = tested_count;
		}
		#endregion


		#region Windows Form Designer generated code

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

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AreaWalkTestDlg));
			this.pbProgress = new ProgressBar();
			this.btnCancel = new Button();
			this.btnStartWalk = new Button();
			this.listViewWalkTestItems = new ListView();
			this.imageList = new ImageList(this.components);
			this.SuspendLayout();
			// 
			// pbProgress
			// 
			resources.ApplyResources(this.pbProgress, "pbProgress");
			this.pbProgress.Name = "pbProgress";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnStartWalk
			// 
			resources.ApplyResources(this.btnStartWalk, "btnStartWalk");
			this.btnStartWalk.Name = "btnStartWalk";
			this.btnStartWalk.UseVisualStyleBackColor = true;
			this.btnStartWalk.Click += new System.EventHandler(this.StartWalk_Click);
			// 
			// listViewWalkTestItems
			// 
			this.listViewWalkTestItems.HeaderStyle = ColumnHeaderStyle.None;
			resources.ApplyResources(this.listViewWalkTestItems, "listViewWalkTestItems");
			this.listViewWalkTestItems.MultiSelect = false;
			this.listViewWalkTestItems.Name = "listViewWalkTestItems";
			this.listViewWalkTestItems.SmallImageList = this.imageList;
			this.listViewWalkTestItems.TabStop = false;
			this.listViewWalkTestItems.UseCompatibleStateImageBehavior = false;
			this.listViewWalkTestItems.View = View.List;
			this.listViewWalkTestItems.VirtualMode = true;
			this.listViewWalkTestItems.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.WalkTestItems_RetrieveVirtualItem);
			this.listViewWalkTestItems.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.WalkTestItems_ItemSelectionChanged);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = Color.Transparent;
			this.imageList.Images.SetKeyName(0, "ok.ico");
			// 
			// AreaWalkTestDlg
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.listViewWalkTestItems);
			this.Controls.Add(this.btnStartWalk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pbProgress);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "AreaWalkTestDlg";
			this.FormClosed += new FormClosedEventHandler(this.AreaWalkTestDlg_FormClosed);
			this.ResumeLayout(false);
		}

		#endregion

		#region ICommandControlGenericDialog Members

		void ICommandControlGenericDialog.Close()
		{
			Close();
		}

		#endregion
	}
}
