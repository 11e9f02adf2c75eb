/*
 * Loads one CONDITION_FILTERS row, picked by panel and filter index, into four rows of controls,
 * lets the user edit it, and writes it back on OK. The constructor builds the controls before
 * ReadFilter, because reading works by selecting items that must already be in the combo boxes.
 * Changing a source refills that row's event list and calls UpdateRows, which enables a row only
 * while every row above it has a source. SaveFilter applies the same rule, so rows after the first
 * empty source are stored as null or zero. The shared dbCommand has its parameters cleared before
 * and after each query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Edits the logic of a condition filter (CONDITION_FILTERS): up to four conditions, each an
	/// event source, an event of that source, an object number and an invert flag, joined to the
	/// next condition by a logic operator.
	/// </summary>
	/// <remarks>
	/// The conditions end at the first one without a source, as the filter description reads
	/// them; the conditions after it are stored empty.
	/// </remarks>
	internal partial class FilterDlg : Form
	{
		/// <summary>
		/// Each condition takes five columns (source, event, object, invert, operator), and the
		/// last has no operator, so the SELECT returns 4 * 5 - 1 = 19 columns, matching new
		/// object[19] in ReadFilter.
		/// </summary>
		private const int Count = 4;
		private const string SelectSql = "SELECT FLT_EV_SRC_CLASS1, FLT_EV_ID1, FLT_EV_OBJ_NO1, FLT_1_INVERT, FLT_OP_1, FLT_EV_SRC_CLASS2, FLT_EV_ID2, FLT_EV_OBJ_NO2, FLT_2_INVERT, FLT_OP_2, FLT_EV_SRC_CLASS3, FLT_EV_ID3, FLT_EV_OBJ_NO3, FLT_3_INVERT, FLT_OP_3, FLT_EV_SRC_CLASS4, FLT_EV_ID4, FLT_EV_OBJ_NO4, FLT_4_INVERT FROM CONDITION_FILTERS WHERE ID_PANEL = @PANEL AND ID_INDEX = @INDEX";
		private const string UpdateSql = "UPDATE CONDITION_FILTERS SET FLT_EV_SRC_CLASS1 = @S1, FLT_EV_ID1 = @E1, FLT_EV_OBJ_NO1 = @O1, FLT_1_INVERT = @I1, FLT_OP_1 = @P1, FLT_EV_SRC_CLASS2 = @S2, FLT_EV_ID2 = @E2, FLT_EV_OBJ_NO2 = @O2, FLT_2_INVERT = @I2, FLT_OP_2 = @P2, FLT_EV_SRC_CLASS3 = @S3, FLT_EV_ID3 = @E3, FLT_EV_OBJ_NO3 = @O3, FLT_3_INVERT = @I3, FLT_OP_3 = @P3, FLT_EV_SRC_CLASS4 = @S4, FLT_EV_ID4 = @E4, FLT_EV_OBJ_NO4 = @O4, FLT_4_INVERT = @I4 WHERE ID_PANEL = @PANEL AND ID_INDEX = @INDEX";

		/// <summary>
		/// Event enum of each source, as the filter description (DataStoreMgr) maps them.
		/// </summary>
		private static readonly Dictionary<int, string> eventTypes = new Dictionary<int, string>
		{
			{ 1, "ZoneEventType" }, { 2, "AreaEventType" }, { 3, "RASEventType" }, { 4, "DGPEventType" },
			{ 5, "PanelEventType" }, { 6, "UserEventType" }, { 7, "OutputEventType" }, { 8, "FilterEventType" },
			{ 9, "UGEventType" }, { 10, "SystemEventType" }, { 15, "CSEventType" }, { 20, "ExternalTriggerType" },
			{ 25, "ExceptionEventType" }, { 27, "CalendarEventType" }, { 28, "FobEventType" }
		};

		/// <summary>
		/// Sources without an object number (panel, system, calendar).
		/// </summary>
		private static readonly int[] sourcesWithoutObject = new int[] { 5, 10, 27 };

		private readonly DbCommand dbCommand;
		private readonly int panelId;
		private readonly int filterIndex;
		private readonly TypeMaker typeMaker;
		private readonly ComboBox[] sourceBoxes = new ComboBox[Count];
		private readonly ComboBox[] eventBoxes = new ComboBox[Count];
		private readonly NumericUpDown[] objectBoxes = new NumericUpDown[Count];
		private readonly CheckBox[] invertBoxes = new CheckBox[Count];
		/// <summary>
		/// Operator i joins condition i to condition i + 1, so there is one operator fewer than
		/// there are conditions.
		/// </summary>
		private readonly ComboBox[] operatorBoxes = new ComboBox[Count - 1];

		/// <summary>
		/// An entry of a combo box: an enum value and its text; a null value means none.
		/// </summary>
		private class EnumItem
		{
			/// <summary>
			/// The null value marks only the "none" entry, which is added to the source boxes
			/// alone.
			/// </summary>
			public int? Value;
			public string Text;

			public override string ToString()
			{
				return Text;
			}
		}

		public FilterDlg(DbCommand dbComm, int panelId, int filterIndex, TypeMaker typeMaker)
		{
			InitializeComponent();
			dbCommand = dbComm;
			this.panelId = panelId;
			this.filterIndex = filterIndex;
			this.typeMaker = typeMaker;
			Text = string.Format("{0} {1}", CultureResources.GetString("FILTER_NAME"), filterIndex);
			sourceHeader.Text = CultureResources.GetString("s_eventSrc");
			eventHeader.Text = CultureResources.GetString("s_eventType");
			objectHeader.Text = CultureResources.GetString("s_eventSrcId");
			invertHeader.Text = CultureResources.GetString("CEVFLT_INVERS_NAME");
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			CreateRows();
			ReadFilter();
		}

		private void CreateRows()
		{
			Type sources = typeMaker.GetDefType("FilterEventSources");
			Type operators = typeMaker.GetDefType("LogicOperator");
			for (int i = 0; i < Count; i++)
			{
				// Rows are 30 pixels apart, starting at 32; each operator box sits at top + 15,
				// between its own row and the next one.
				int top = 32 + i * 30;
				ComboBox source = NewCombo(12, top, 150);
				source.Items.Add(new EnumItem { Value = null, Text = CultureResources.GetString("NONE_SHORT_NAME") });
				AddEnumItems(source, sources);
				source.SelectedIndexChanged += new EventHandler(source_SelectedIndexChanged);
				sourceBoxes[i] = source;
				eventBoxes[i] = NewCombo(168, top, 170);
				NumericUpDown number = new NumericUpDown();
				number.Location = new Point(344, top);
				number.Size = new Size(60, 20);
				// 65535 is also the clamp used in ReadFilter and SaveFilter.
				number.Maximum = ushort.MaxValue;
				Controls.Add(number);
				objectBoxes[i] = number;
				CheckBox invert = new CheckBox();
				invert.Location = new Point(414, top);
				invert.Size = new Size(20, 20);
				Controls.Add(invert);
				invertBoxes[i] = invert;
				if (i < Count - 1)
				{
					operatorBoxes[i] = NewCombo(444, top + 15, 80);
					AddEnumItems(operatorBoxes[i], operators);
				}
			}
		}

		private ComboBox NewCombo(int left, int top, int width)
		{
			ComboBox box = new ComboBox();
			box.DropDownStyle = ComboBoxStyle.DropDownList;
			box.Location = new Point(left, top);
			box.Size = new Size(width, 21);
			Controls.Add(box);
			return box;
		}

		private static void AddEnumItems(ComboBox box, Type enumType)
		{
			if (enumType == null)
			{
				return;
			}
			foreach (object value in Enum.GetValues(enumType))
			{
				// Convert.ToInt32 takes the enum's numeric value and Enum.GetName gives the member
				// name, which is the text shown.
				box.Items.Add(new EnumItem { Value = Convert.ToInt32(value), Text = Enum.GetName(enumType, value) });
			}
		}

		private static void Select(ComboBox box, object value)
		{
			// Clearing the selection first means a stored value that is not in the list leaves
			// nothing selected.
			box.SelectedIndex = -1;
			for (int i = 0; i < box.Items.Count; i++)
			{
				int? itemValue = ((EnumItem)box.Items[i]).Value;
				// A null or DBNull value matches only the null-value item; any other value is
				// compared as an integer.
				if ((value == null || value == DBNull.Value) ? itemValue == null : itemValue == Convert.ToInt32(value))
				{
					box.SelectedIndex = i;
					return;
				}
			}
			// Only the operator boxes lack a null item, so a null operator falls through to here
			// and gets the first entry.
			if (box.Items.Count > 0 && (value == null || value == DBNull.Value))
			{
				box.SelectedIndex = 0;
			}
		}

		private static int? SelectedValue(ComboBox box)
		{
			EnumItem item = box.SelectedItem as EnumItem;
			// A box with no selection gives null, just as the "none" entry does.
			return item != null ? item.Value : null;
		}

		private void AddParameter(string name, object value)
		{
			DbParameter parameter = dbCommand.CreateParameter();
			parameter.ParameterName = name;
			// A null value becomes DBNull, so the UPDATE stores SQL NULL.
			parameter.Value = value ?? DBNull.Value;
			dbCommand.Parameters.Add(parameter);
		}

		private void ReadFilter()
		{
			dbCommand.Parameters.Clear();
			AddParameter("@PANEL", panelId);
			AddParameter("@INDEX", filterIndex);
			List<object[]> rows;
			try
			{
				rows = DBMgr.GetArray(dbCommand, SelectSql);
			}
			finally
			{
				// Clearing in finally keeps this query's parameters off the shared command even if
				// GetArray throws.
				dbCommand.Parameters.Clear();
			}
			// If no row is found, an all-null array leaves every source on "none" and every number
			// at 0.
			object[] row = rows.Count > 0 ? rows[0] : new object[19];
			for (int i = 0; i < Count; i++)
			{
				// For i = 2 this reads source 10, event 11, object 12, invert 13 and operator 14.
				int column = i * 5;
				Select(sourceBoxes[i], row[column]);
				// The event list depends on the source, so it must be filled after the source is
				// selected and before the stored event is selected.
				FillEvents(i);
				Select(eventBoxes[i], row[column + 1]);
				object number = row[column + 2];
				// The value is clamped to 0..65535 because setting NumericUpDown.Value outside
				// Minimum..Maximum throws.
				objectBoxes[i].Value = (number == null || number == DBNull.Value) ? 0 : Math.Max(0, Math.Min(ushort.MaxValue, Convert.ToInt32(number)));
				object invert = row[column + 3];
				invertBoxes[i].Checked = invert != null && invert != DBNull.Value && Convert.ToBoolean(invert);
				if (i < Count - 1)
				{
					Select(operatorBoxes[i], row[column + 4]);
					if (operatorBoxes[i].SelectedIndex < 0 && operatorBoxes[i].Items.Count > 0)
					{
						operatorBoxes[i].SelectedIndex = 0;
					}
				}
			}
			// Enabling is set once more after every row is loaded, so each row sees its
			// neighbours' final sources.
			UpdateRows();
		}

		/// <summary>
		/// Fills the events of the source chosen in a row.
		/// </summary>
		private void FillEvents(int row)
		{
			eventBoxes[row].Items.Clear();
			int? source = SelectedValue(sourceBoxes[row]);
			string typeName;
			// A source missing from eventTypes leaves the event box empty.
			if (source.HasValue && eventTypes.TryGetValue(source.Value, out typeName))
			{
				AddEnumItems(eventBoxes[row], typeMaker.GetDefType(typeName));
			}
			if (eventBoxes[row].Items.Count > 0)
			{
				eventBoxes[row].SelectedIndex = 0;
			}
		}

		/// <summary>
		/// A row can be edited only while every row above has a source.
		/// </summary>
		private void UpdateRows()
		{
			// Example: with sources in rows 0 and 2 but none in row 1, row 1's source box stays
			// enabled, while row 2's source box and all of row 2's other controls are disabled.
			bool open = true;
			for (int i = 0; i < Count; i++)
			{
				int? source = SelectedValue(sourceBoxes[i]);
				sourceBoxes[i].Enabled = open;
				bool used = open && source.HasValue;
				eventBoxes[i].Enabled = used;
				// The && means source.Value is read only when used is true, so a null source never
				// reaches it.
				objectBoxes[i].Enabled = used && Array.IndexOf(sourcesWithoutObject, source.Value) < 0;
				invertBoxes[i].Enabled = used;
				if (i < Count - 1)
				{
					// An operator is editable only when the next row also has a source, because
					// otherwise it joins nothing.
					operatorBoxes[i].Enabled = used && SelectedValue(sourceBoxes[i + 1]).HasValue;
				}
				open = used;
			}
		}

		private void source_SelectedIndexChanged(object sender, EventArgs e)
		{
			int row = Array.IndexOf(sourceBoxes, sender);
			FillEvents(row);
			UpdateRows();
		}

		private void SaveFilter()
		{
			dbCommand.Parameters.Clear();
			try
			{
				bool open = true;
				for (int i = 0; i < Count; i++)
				{
					int n = i + 1;
					// Once a row has no source, later rows are stored as null even if their boxes
					// still show a source.
					int? source = open ? SelectedValue(sourceBoxes[i]) : null;
					bool used = source.HasValue;
					bool hasObject = used && Array.IndexOf(sourcesWithoutObject, source.Value) < 0;
					// Mono's NumericUpDown may leave a typed number out of Value: the number the field shows is stored.
					decimal shown;
					if (hasObject && decimal.TryParse(objectBoxes[i].Text, out shown))
					{
						objectBoxes[i].Value = Math.Max(0, Math.Min(ushort.MaxValue, shown));
					}
					AddParameter("@S" + n, source);
					AddParameter("@E" + n, used ? SelectedValue(eventBoxes[i]) : null);
					// Sources without an object, and unused rows, store 0.
					AddParameter("@O" + n, hasObject ? (int)objectBoxes[i].Value : 0);
					AddParameter("@I" + n, used && invertBoxes[i].Checked);
					if (i < Count - 1)
					{
						bool joined = used && SelectedValue(sourceBoxes[i + 1]).HasValue;
						// An operator with no following condition, or with nothing selected, is
						// stored as 0.
						AddParameter("@P" + n, joined ? (SelectedValue(operatorBoxes[i]) ?? 0) : 0);
					}
					open = used;
				}
				AddParameter("@PANEL", panelId);
				AddParameter("@INDEX", filterIndex);
				DBMgr.ModifyData(dbCommand, UpdateSql);
			}
			finally
			{
				dbCommand.Parameters.Clear();
			}
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			try
			{
				SaveFilter();
				DialogResult = DialogResult.OK;
			}
			catch (DbException ex)
			{
				// None keeps the dialog open after the error message, so the user can correct the
				// input or cancel; only a DbException is caught here.
				DialogResult = DialogResult.None;
				MessageBox.Show(this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
