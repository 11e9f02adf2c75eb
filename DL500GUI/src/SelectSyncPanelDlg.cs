using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Lets the user choose, per panel, how it is synchronised: one check box column per kind,
	/// of which one is checked in each row (the first column at the start).
	/// </summary>
	/// <remarks>
	/// In auto mode the kind is not asked for, so the kind columns are hidden and the dialog only
	/// lists the panels.
	/// </remarks>
	internal partial class SelectSyncPanelDlg : Form
	{
		private const string PanelColumn = "panel";
		private readonly bool autoMode;
		private readonly List<string> syncColumns = new List<string>();

		public SelectSyncPanelDlg(bool autoMode)
		{
			InitializeComponent();
			this.autoMode = autoMode;
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			panelGrid.Columns.Add(PanelColumn, CultureResources.GetString("PANEL_NAME"));
			panelGrid.Columns[PanelColumn].ReadOnly = true;
			panelGrid.Columns[PanelColumn].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}

		/// <summary>
		/// Adds a check box column for each kind of synchronisation: key = name of the kind,
		/// value = caption.
		/// </summary>
		public void AddColumns(Dictionary<string, string> columns)
		{
			foreach (KeyValuePair<string, string> column in columns)
			{
				DataGridViewCheckBoxColumn box = new DataGridViewCheckBoxColumn();
				box.Name = column.Key;
				box.HeaderText = column.Value;
				box.Visible = !autoMode;
				box.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
				panelGrid.Columns.Add(box);
				syncColumns.Add(column.Key);
			}
		}

		/// <summary>
		/// Adds a row for each panel (DeviceItemData) of the list.
		/// </summary>
		public void AddPanels(ArrayList panels)
		{
			foreach (DeviceItemData panel in panels)
			{
				int row = panelGrid.Rows.Add();
				panelGrid.Rows[row].Tag = panel.Index;
				panelGrid.Rows[row].Cells[PanelColumn].Value = panel.ToString();
				for (int i = 0; i < syncColumns.Count; i++)
				{
					panelGrid.Rows[row].Cells[syncColumns[i]].Value = i == 0;
				}
			}
		}

		/// <summary>
		/// The kind chosen for a panel. Returns false when the panel has no row.
		/// </summary>
		public bool GetResult(int panelIndex, out string syncType)
		{
			syncType = null;
			foreach (DataGridViewRow row in panelGrid.Rows)
			{
				if (!(row.Tag is int) || (int)row.Tag != panelIndex)
				{
					continue;
				}
				foreach (string column in syncColumns)
				{
					if (Convert.ToBoolean(row.Cells[column].Value))
					{
						syncType = column;
						return true;
					}
				}
				// A row always has one kind checked; without columns there is no kind.
				return syncColumns.Count == 0;
			}
			return false;
		}

		/// <summary>
		/// True when the panels keep their own language.
		/// </summary>
		public bool IgnoreLanguageParam
		{
			get { return ignoreLanguageBox.Checked; }
		}

		/// <summary>
		/// Checking a kind unchecks the other kinds of the row; the checked one cannot be unchecked.
		/// </summary>
		internal void SelectSyncType(int rowIndex, string syncType)
		{
			DataGridViewRow row = panelGrid.Rows[rowIndex];
			foreach (string column in syncColumns)
			{
				row.Cells[column].Value = column == syncType;
			}
		}

		private void panelGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0)
			{
				return;
			}
			string column = panelGrid.Columns[e.ColumnIndex].Name;
			if (syncColumns.Contains(column))
			{
				panelGrid.EndEdit();
				SelectSyncType(e.RowIndex, column);
			}
		}
	}
}
