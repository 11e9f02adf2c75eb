using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DL500.Utilities;

namespace DL500.CommandControl
{
	/// <summary>
	/// Grid of the status view (one row per device, one LED column per status flag) and of the
	/// live event log (rows bound to a list).
	/// </summary>
	internal class CustomDataGrid : DataGridView, IStatusControl
	{
		private const int VerticalHeaderHeight = 100;
		private Image positive;
		private Image negative;
		private Image neutral;
		private bool verticalNames;
		private readonly List<int> disabledRows = new List<int>();

		private CustomDataGrid()
		{
			Dock = DockStyle.Fill;
			ReadOnly = true;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			AllowUserToResizeRows = false;
			AllowUserToOrderColumns = true;
			RowHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			BackgroundColor = SystemColors.Window;
		}

		public static IStatusControl Create(ContextMenuStrip menu)
		{
			var grid = new CustomDataGrid();
			grid.SetContextMenu(menu);
			return grid;
		}

		/// <summary>
		/// Empties the grid. With vertical names the status column headers are written bottom to
		/// top, so many narrow LED columns fit side by side.
		/// </summary>
		public void InitControl(bool verticalNames)
		{
			this.verticalNames = verticalNames;
			DataSource = null;
			Rows.Clear();
			Columns.Clear();
			disabledRows.Clear();

			if (verticalNames)
			{
				ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
				ColumnHeadersHeight = VerticalHeaderHeight;
			}
			else
			{
				ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			}
		}

		public void AddTextColumn(string header, string id)
		{
			var column = new DataGridViewTextBoxColumn();
			column.Name = id;
			column.HeaderText = header;
			column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			Columns.Add(column);
		}

		public void AddStatusColumn(string header, string id)
		{
			var column = new DataGridViewImageColumn();
			column.Name = id;
			column.HeaderText = header;
			column.Width = 24;
			column.SortMode = DataGridViewColumnSortMode.NotSortable;
			column.DefaultCellStyle.NullValue = neutral;
			Columns.Add(column);
		}

		/// <summary>
		/// rowIndex is the id the row was added with. A flag matches the status column whose id
		/// equals its key, without case; flags without a column are ignored.
		/// </summary>
		public void UpdateStatuses(int rowIndex, IDictionary<string, bool> statuses)
		{
			var row = FindRow(rowIndex);
			if (row == null)
				return;

			foreach (var status in statuses)
			{
				foreach (DataGridViewColumn column in Columns)
				{
					if (column is DataGridViewImageColumn && string.Equals(column.Name, status.Key, StringComparison.OrdinalIgnoreCase))
						row.Cells[column.Index].Value = status.Value ? positive : negative;
				}
			}
		}

		public void SetStatusImages(Image positive, Image negative, Image neutral)
		{
			this.positive = positive;
			this.negative = negative;
			this.neutral = neutral;
		}

		/// <summary>
		/// Adds a row whose status cells all show the neutral image until statuses arrive.
		/// </summary>
		public void AddImageRow(string name, int id)
		{
			var row = Rows[Rows.Add()];
			row.Tag = id;

			foreach (DataGridViewColumn column in Columns)
				row.Cells[column.Index].Value = column is DataGridViewImageColumn ? (object)neutral : name;
			// Mono sizes the name column as a row is added, before the row has its name: a longer
			// name widens it here.
			foreach (DataGridViewColumn column in Columns)
				if (!(column is DataGridViewImageColumn))
					column.Width = Math.Max(column.Width, row.Cells[column.Index].PreferredSize.Width);
		}

		public void SetRowsToDisable(int[] ids)
		{
			disabledRows.Clear();
			disabledRows.AddRange(ids);
		}

		public void SetContextMenu(ContextMenuStrip menu)
		{
			ContextMenuStrip = menu;
		}

		public void AddTextRow(int rowId, object[] texts)
		{
			var row = Rows[Rows.Add(texts)];
			row.Tag = rowId;
		}

		/// <summary>
		/// Binding the list that is already bound re-reads its rows.
		/// </summary>
		public void AssignDataSource(IList dataSrc)
		{
			if (dataSrc != null && ReferenceEquals(DataSource, dataSrc) && BindingContext != null)
			{
				((CurrencyManager)BindingContext[dataSrc]).Refresh();
				return;
			}

			DataSource = dataSrc;
		}

		/// <summary>
		/// Ids of the selected rows in ascending order, or null when no row is selected.
		/// </summary>
		public int[] GetSelectedRows()
		{
			if (SelectedRows.Count == 0)
				return null;

			var ids = new List<int>();
			foreach (DataGridViewRow row in SelectedRows)
			{
				if (row.Tag is int)
					ids.Add((int)row.Tag);
			}
			ids.Sort();
			return ids.ToArray();
		}

		/// <summary>
		/// Restores saved positions and widths; saved columns the grid no longer has are skipped.
		/// </summary>
		public void SetColumnsOrderList(List<ColumnOrder> order)
		{
			foreach (var item in order)
			{
				var column = Columns[item.Name];
				if (column == null)
					continue;

				column.DisplayIndex = Math.Min(item.DisplayIndex, Columns.Count - 1);
				column.Width = item.Width;
			}
		}

		public List<ColumnOrder> GetColumnsOrder()
		{
			var order = new List<ColumnOrder>();
			foreach (DataGridViewColumn column in Columns)
				order.Add(new ColumnOrder { Name = column.Name, DisplayIndex = column.DisplayIndex, Width = column.Width });
			return order;
		}

		/// <summary>
		/// Statuses are no longer known once the session ends, so every status cell goes back to
		/// the neutral image.
		/// </summary>
		public void CleanUp()
		{
			foreach (DataGridViewRow row in Rows)
			{
				foreach (DataGridViewCell cell in row.Cells)
				{
					if (cell is DataGridViewImageCell)
						cell.Value = neutral;
				}
			}
		}

		public void SetEnabled(bool enable)
		{
			Enabled = enable;
		}

		private DataGridViewRow FindRow(int id)
		{
			foreach (DataGridViewRow row in Rows)
			{
				if (row.Tag is int && (int)row.Tag == id)
					return row;
			}
			return null;
		}

		/// <summary>
		/// Disabled rows cannot stay selected.
		/// </summary>
		protected override void OnSelectionChanged(EventArgs e)
		{
			var rows = new List<DataGridViewRow>();
			foreach (DataGridViewRow row in SelectedRows)
			{
				if (row.Tag is int && disabledRows.Contains((int)row.Tag))
					rows.Add(row);
			}
			rows.ForEach(row => row.Selected = false);
			base.OnSelectionChanged(e);
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);

			if (!verticalNames || e.RowIndex != -1 || e.ColumnIndex < 0 || !(Columns[e.ColumnIndex] is DataGridViewImageColumn))
				return;

			e.PaintBackground(e.ClipBounds, false);
			var state = e.Graphics.Save();
			e.Graphics.TranslateTransform(e.CellBounds.Left + 4, e.CellBounds.Bottom - 4);
			e.Graphics.RotateTransform(-90);
			using (var brush = new SolidBrush(e.CellStyle.ForeColor))
				e.Graphics.DrawString(Convert.ToString(e.Value), e.CellStyle.Font, brush, 0, 0);
			e.Graphics.Restore(state);
			e.Handled = true;
		}
	}
}
