/*
 * Edits one FunctionData object in place: the constructor fills the area checklist from the
 * "AreaDev" list and the function list from the "FunctionTypeNames" enum type that typeMaker
 * provides, then selects the stored function. A change of function looks up its parts in the
 * functionParts table and refills the mode and device lists, showing only the parts that function
 * has. On OK, only the shown parts are read back into the same object, and hidden parts are
 * written as 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;
using DL500.Utilities;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// Edits a function (FUNCTIONS row) of a calendar action, a fob or a RAS: the function type
	/// and, as the type needs them, its mode, its device (up to four for an output test) and its
	/// areas.
	/// </summary>
	/// <remarks>
	/// Which parts a type has follows the function description of DataStoreMgr. The caller also
	/// names an image set for the functions of its device kind; the resources hold no such image
	/// sets, so the functions are shown as text only.
	/// </remarks>
	internal partial class CalendarFunctionsForm : Form
	{
		/// <summary>
		/// The parts of one function type.
		/// </summary>
		private class FunctionParts
		{
			/// <summary>
			/// The name of an enum type from typeMaker whose values are the modes; when set, it
			/// wins over ModeList.
			/// </summary>
			public string ModeEnum;
			public string ModeList;
			/// <summary>
			/// A key into the devices dictionary; DeviceCount is how many of the four device boxes
			/// are filled and shown.
			/// </summary>
			public string DeviceList;
			public int DeviceCount;
			public bool Areas;
		}

		/// <summary>
		/// A function type that is not in this table gets an empty FunctionParts from
		/// SelectedParts, so it has no mode, no device and no areas.
		/// </summary>
		private static readonly Dictionary<FunctionType, FunctionParts> functionParts = new Dictionary<FunctionType, FunctionParts>
		{
			{ FunctionType.Set, new FunctionParts { Areas = true } },
			{ FunctionType.Unset, new FunctionParts { Areas = true } },
			{ FunctionType.Partset, new FunctionParts { Areas = true } },
			{ FunctionType.SecondPartset, new FunctionParts { Areas = true } },
			{ FunctionType.SetWithoutExitTimer, new FunctionParts { Areas = true } },
			{ FunctionType.WalkTest, new FunctionParts { Areas = true } },
			{ FunctionType.FireReset, new FunctionParts { Areas = true } },
			{ FunctionType.UserGroupControl, new FunctionParts { Areas = true, DeviceList = "UsergroupDev", DeviceCount = 1, ModeList = "UserGrpParams" } },
			{ FunctionType.DoorBell, new FunctionParts { Areas = true, ModeEnum = "CalendarDoorbell" } },
			{ FunctionType.Trigger, new FunctionParts { ModeEnum = "CalendarSetTrigger", DeviceList = "TriggerDev", DeviceCount = 1 } },
			{ FunctionType.RasControl, new FunctionParts { ModeEnum = "CalendarRAS", DeviceList = "RasDev", DeviceCount = 1 } },
			{ FunctionType.OutputTest, new FunctionParts { DeviceList = "OutputDev", DeviceCount = 4 } }
		};

		private readonly TypeMaker typeMaker;
		private readonly Dictionary<string, List<ItemData2>> devices;
		private readonly string imageSet;
		private readonly FunctionData data;
		private readonly ComboBox[] deviceBoxes;

		public CalendarFunctionsForm(TypeMaker typeMaker, Dictionary<string, List<ItemData2>> devices, FunctionData functionData, string imageSet)
		{
			InitializeComponent();
			this.typeMaker = typeMaker;
			this.devices = devices;
			this.imageSet = imageSet;
			// The caller's object itself is edited on OK and returned by FunctionData; a null
			// input gets a fresh object.
			data = functionData ?? new FunctionData();
			// The order matches DeviceIndex to DeviceIndex4 in the change handler and in OK.
			deviceBoxes = new ComboBox[] { deviceCombo, device2Combo, device3Combo, device4Combo };
			okBtn.Text = CultureResources.GetString("OK_NAME");
			cancelBtn.Text = CultureResources.GetString("CANCEL_NAME");
			areasLabel.Text = CultureResources.GetString("AREA_NAME");

			List<ItemData2> areas;
			if (devices != null && devices.TryGetValue("AreaDev", out areas))
			{
				// Indexes outside 1 to 32 have no bit and are shown unchecked; for example, Areas
				// 5 (binary 101) checks areas 1 and 3.
				foreach (ItemData2 area in areas)
				{
					// Area n is bit n-1 of the areas value.
					areasList.Items.Add(area, area.index > 0 && area.index <= 32 && (data.Areas & (1 << (area.index - 1))) != 0);
				}
			}

			// When typeMaker has no such type, the function list stays empty and SelectIndex
			// leaves it at -1.
			Type functions = typeMaker.GetDefType("FunctionTypeNames");
			if (functions != null)
			{
				foreach (object value in Enum.GetValues(functions))
				{
					functionCombo.Items.Add(new ItemData2(Enum.GetName(functions, value), Convert.ToInt32(value)) { onlyName = true });
				}
			}
			// A stored function that is not in the list falls back to the first item.
			SelectIndex(functionCombo, data.Function);
		}

		/// <summary>
		/// The function as edited; read it after OK.
		/// </summary>
		public FunctionData FunctionData
		{
			get { return data; }
		}

		private FunctionParts SelectedParts
		{
			get
			{
				ItemData2 function = functionCombo.SelectedItem as ItemData2;
				FunctionParts parts;
				if (function != null && functionParts.TryGetValue((FunctionType)function.index, out parts))
				{
					return parts;
				}
				return new FunctionParts();
			}
		}

		private static void SelectIndex(ComboBox box, int index)
		{
			for (int i = 0; i < box.Items.Count; i++)
			{
				if (((ItemData2)box.Items[i]).index == index)
				{
					box.SelectedIndex = i;
					return;
				}
			}
			// If no item has the index, the first item is selected, or -1 for an empty box.
			box.SelectedIndex = box.Items.Count > 0 ? 0 : -1;
		}

		private static int SelectedIndexValue(ComboBox box)
		{
			ItemData2 item = box.SelectedItem as ItemData2;
			// Nothing selected reads as 0, the same value that hidden parts are written as.
			return item != null ? item.index : 0;
		}

		/// <summary>
		/// Fills the mode and device lists for the chosen function and shows only its parts.
		/// </summary>
		private void functionCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			FunctionParts parts = SelectedParts;
			// The stored mode and devices are kept only while the stored function is chosen;
			// picking another function selects the item with index 0, or the first item.
			bool sameFunction = SelectedIndexValue(functionCombo) == data.Function;

			modeCombo.Items.Clear();
			if (parts.ModeEnum != null)
			{
				Type modes = typeMaker.GetDefType(parts.ModeEnum);
				if (modes != null)
				{
					foreach (object value in Enum.GetValues(modes))
					{
						modeCombo.Items.Add(new ItemData2(Enum.GetName(modes, value), Convert.ToInt32(value)) { onlyName = true });
					}
				}
			}
			else if (parts.ModeList != null)
			{
				AddItems(modeCombo, parts.ModeList);
			}
			SelectIndex(modeCombo, sameFunction ? data.Mode : 0);
			modeLabel.Visible = modeCombo.Visible = parts.ModeEnum != null || parts.ModeList != null;

			int[] current = new int[] { data.DeviceIndex, data.DeviceIndex2, data.DeviceIndex3, data.DeviceIndex4 };
			for (int i = 0; i < deviceBoxes.Length; i++)
			{
				deviceBoxes[i].Items.Clear();
				// Boxes past DeviceCount stay empty, so SelectIndex leaves them at -1; an output
				// test fills all four boxes.
				if (i < parts.DeviceCount)
				{
					AddItems(deviceBoxes[i], parts.DeviceList);
				}
				SelectIndex(deviceBoxes[i], sameFunction ? current[i] : 0);
				deviceBoxes[i].Visible = i < parts.DeviceCount;
			}
			deviceLabel.Visible = parts.DeviceCount > 0;
			areasLabel.Visible = areasList.Visible = parts.Areas;
		}

		private void AddItems(ComboBox box, string listName)
		{
			List<ItemData2> items;
			if (devices != null && listName != null && devices.TryGetValue(listName, out items))
			{
				box.Items.AddRange(items.ToArray());
			}
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			FunctionParts parts = SelectedParts;
			data.Function = SelectedIndexValue(functionCombo);
			// A hidden mode box means the function has no mode, so 0 is written.
			data.Mode = modeCombo.Visible ? SelectedIndexValue(modeCombo) : 0;
			data.DeviceIndex = parts.DeviceCount > 0 ? SelectedIndexValue(deviceCombo) : 0;
			data.DeviceIndex2 = parts.DeviceCount > 1 ? SelectedIndexValue(device2Combo) : 0;
			data.DeviceIndex3 = parts.DeviceCount > 2 ? SelectedIndexValue(device3Combo) : 0;
			data.DeviceIndex4 = parts.DeviceCount > 3 ? SelectedIndexValue(device4Combo) : 0;
			// The areas are rebuilt from the checked items, so a function without areas clears
			// them to 0; for example, areas 1 and 3 checked give 1 | 4 = 5.
			int areas = 0;
			if (parts.Areas)
			{
				foreach (ItemData2 area in areasList.CheckedItems)
				{
					if (area.index > 0 && area.index <= 32)
					{
						areas |= 1 << (area.index - 1);
					}
				}
			}
			data.Areas = areas;
			DialogResult = DialogResult.OK;
		}
	}
}
