/*
 * A Windows Forms control that shows the live state of one alarm panel's devices and sends
 * operator commands for the rows selected in its grid. InitControl builds everything from a list
 * of device descriptions: some device types become LED label groups, the rest go into a device
 * combo whose selection drives a status grid filtered by the toolbar. Panel callbacks may arrive
 * on other threads. UpdateDeviceFlags marshals onto the UI thread, while LogEvent only queues
 * items under a lock. The panelTimeRefresh timer later pushes queued items to the log grid and
 * shows the panel clock. Grid column orders are kept per device type and stored in a file in the
 * user's Personal folder between InitControl and CleanUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DL500.Api;
using DL500.Utilities;
using System.Drawing;
using DL500.Config;

namespace DL500.CommandControl
{
	public partial class CommandControl : UserControl, IPanelStatusObserver
	{
		/// <summary>
		/// Cap on eventLog. LogEvent inserts the newest item at index 0 and drops the last (oldest)
		/// one once the count passes this, so at most 1000 items remain.
		/// </summary>
		private const int EventLogLimit = 1000;
		/// <summary>
		/// Device descriptions that every grid rebuild and lookup read. ShowSetup replaces the
		/// reference with the list returned by the setup dialog.
		/// </summary>
		private List<StatusDeviceData> statusDeviceDataList;
		/// <summary>
		/// Filled in InitControl. The array index becomes the filter combo's item order, which
		/// differs from the FilterMethods enum values.
		/// </summary>
		private readonly TextIdData[] filterMethodList = new TextIdData[3];
		private IActiveSystemControl panelConnection;
		/// <summary>
		/// True while InitControl fills the combos. Filling them raises their SelectedIndexChanged
		/// handlers, which check this flag and skip rebuilding the grid or saving column orders.
		/// </summary>
		private bool initInProgress;
		private StatusFilterMgr filterMgr;
		/// <summary>
		/// Device type the grid currently shows. Its enum name is the key into columnsOrder, and
		/// UpdateDeviceFlags passes status changes to the grid only for this type.
		/// </summary>
		private ATSDevices selectedDeviceType;
		private FilterMethods selectedFilterMethod;
		/// <summary>
		/// Index of this panel, passed to every panelConnection call.
		/// </summary>
		private int panelIndex;
		/// <summary>
		/// Status grid hosted in splitContainer3.Panel1; created once and reused across InitControl
		/// calls.
		/// </summary>
		private IStatusControl statusControl;
		/// <summary>
		/// Live event log grid in splitContainer3.Panel2. Its data source is eventLog.
		/// </summary>
		private IStatusControl liveEventLog;
		/// <summary>
		/// Shared between LogEvent, which may run on another thread, and the UI code. Each access
		/// that changes it or binds it to the grid takes a lock on this list.
		/// </summary>
		private List<LiveEventLogItem> eventLog;
		private Types types;
		/// <summary>
		/// Offset added to the current UTC time to get panel time in the timer tick. It is set from
		/// UpdateTime, or after a successful set-time command.
		/// </summary>
		private TimeSpan currentPanelTimeSpan;
		/// <summary>
		/// Built by UpdateTime and handed to types.AtsTimeZone only in InitControl.
		/// </summary>
		private AtsTimeZoneInfo timeZone;
		/// <summary>
		/// PIN taken from toolStripTextBox1 by SetUserPin and sent with SetUser on reconnect.
		/// </summary>
		private string currentLogin;
		/// <summary>
		/// Observer passed to StartCommandAndControl during a reconnect. It is this control only
		/// when the panel was not connected, and it goes back to null after a successful start.
		/// </summary>
		private IPanelStatusObserver reconnectObserver;
		private DateTimePicker datePicker;
		private DateTimePicker timePicker;
        /// <summary>
        /// Info that device is connected
        /// </summary>
        public bool isConected = false;
		/// <summary>
		/// Starts true so the first timer tick binds the log list to the grid. LogEvent sets it
		/// under the log lock, and the tick clears it after rebinding.
		/// </summary>
		private bool logUpdated = true;
		/// <summary>
		/// Stores columns order values for different types of status devices
		/// </summary>
		private Dictionary<string, List<ColumnOrder>> columnsOrder;
        /// <summary>
        /// Id of the first device in the list that is not a flag group, or -1 when there is none.
        /// It picks the device type the grid shows after InitControl and after some reconnects.
        /// </summary>
        private int firstDeviceWithRecords = -1;
		/// <summary>
		/// Result of starting the monitor control in CheckLogAvailability. It decides whether the
		/// live log grid is enabled.
		/// </summary>
		private bool logEnabled = false;

		/// <summary>
		/// Log User Action
		/// </summary>
		public Action<string> LogUserName;

		public CommandControl()
		{
			InitializeComponent();
			// Masks the PIN typed into the login box.
			toolStripTextBox1.TextBox.PasswordChar = '*';
			// Pins the minimum widths of the range text boxes to their designer widths.
			fromTextBox.Control.MinimumSize = new Size(fromTextBox.Width, 0);
			toTextBox.Control.MinimumSize = new Size(toTextBox.Width, 0);
			// Adds the date picker, the time picker and an OK item to the set-time menu.
			this.CreateDateTimeItems();

			columnsOrder = new Dictionary<string, List<ColumnOrder>>();
		}

		/// <summary>
		/// Builds the whole view for one panel. It returns false after showing the exception text
		/// if any step throws, so an empty device list also ends here. Status updates and LogEvent
		/// depend on the grids and list this creates.
		/// </summary>
		public bool InitControl(List<StatusDeviceData> statusDeviceDataList, IActiveSystemControl panelConnection, int panelIndex, Types types, bool connected, PanelVersion panelVersion)
		{
			try
			{
				// Menu items below depend on the panel protocol number. For protocol 15, for
				// example, the single part-set item is hidden, both newer part-set items are
				// shown, the older activate and deactivate items are shown, and the remote-output
				// and schedule items stay hidden. A null Protocol hides every item in this block.
				var protocol = panelVersion.Protocol;

				cantralStationTestCallToolStripMenuItem.Visible = protocol >= 13 && protocol != null;
				toolStripMenuItem1.Visible = protocol >= 13 && protocol != null;

				tsmiPartset.Visible = protocol < 15 && protocol != null;
				tsmiPartset1.Visible = protocol >= 15 && protocol != null;
				tsmiPartset2.Visible = protocol >= 15 && protocol != null;

				activeToolStripMenuItem.Visible = protocol < 19 && protocol != null;
				activeRemoteOutputToolStripMenuItem.Visible = protocol >= 19 && protocol != null;
				deactiveToolStripMenuItem.Visible = protocol < 19 && protocol != null;
				deactiveRemoteOutputToolStripMenuItem.Visible = protocol >= 19 && protocol != null;

				scheduleActiveToolStripMenuItem.Visible = protocol >= 19 && protocol != null;
				scheduleDeactiveToolStripMenuItem.Visible = protocol >= 19 && protocol != null;

				// Raised before the combos are filled so their change handlers return early.
				// Cleared again just before CheckLogAvailability.
				initInProgress = true;
				this.panelIndex = panelIndex;
				this.types = types;
				this.panelConnection = panelConnection;
				this.isConected = connected;

				// In-memory orders are dropped here. The saved file, when readable, replaces the
				// dictionary below.
				this.columnsOrder.Clear();

				this.statusDeviceDataList = statusDeviceDataList;
				// Always starts a fresh, empty event list, so earlier entries are lost on a
				// re-init.
				this.CreateLiveLogGrid(logMenuStrip);
				// The status grid is created only on the first InitControl, then reused.
				if (statusControl == null)
					this.CreateStatusFlagsGrid(null);

				// The three LED images are embedded resources looked up relative to this control's
				// type.
				Image ledOn = new Bitmap(GetType(), "Resources.redbull.gif");
				Image ledOff = new Bitmap(GetType(), "Resources.whitebull.gif");
				Image ledNone = new Bitmap(GetType(), "Resources.empty.gif");

				statusControl.SetStatusImages(ledOn, ledOff, ledNone);

				// Created once, because its constructor adds the location selector to toolStrip1.
				if (filterMgr == null)
					filterMgr = new StatusFilterMgr(toolStrip1);
				var deviceList = new List<DeviceData>();
				firstDeviceWithRecords = -1;

				// Applies the last saved status column choices (the Show flags read by
				// SetupGridView) before the grid is built.
				SetupStatusesDlg.GetLastSavedStatusFlags(statusDeviceDataList);

				var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);


				// Removes LED groups from any earlier init before new ones are added.
				systemFlowLayout.Controls.Clear();
				for (int i = 0; i < statusDeviceDataList.Count; i++)
				{
					// Ids 8, 17 and 20 are drawn as LED flag groups in the flow layout and are not
					// offered in the device combo.
					if (statusDeviceDataList[i].Id == (int)ATSDevices.PanelDev)
						AddFlags(statusDeviceDataList[i], CultureResources.GetString("PANEL_FLAGS"));
					else if (statusDeviceDataList[i].Id == (int)ATSDevices.SystemDev)
						AddFlags(statusDeviceDataList[i], CultureResources.GetString("SYSTEM_FLAGS"));
					else if (statusDeviceDataList[i].Id == (int)ATSDevices.CalendarDev)
						AddFlags(statusDeviceDataList[i], CultureResources.GetString("CALENDAR_NAME"));
					else
					{
						// Every other device type becomes a combo entry. The first one also
						// becomes firstDeviceWithRecords.
						DeviceData deviceData = new DeviceData(statusDeviceDataList[i].Id, statusDeviceDataList[i].Name);
						deviceList.Add(deviceData);

						if (firstDeviceWithRecords == -1)
							firstDeviceWithRecords = statusDeviceDataList[i].Id;

					}
				}
				// Selecting index 0 here raises deviceComboBox_SelectedIndexChanged, which only
				// sets selectedDeviceType while initInProgress is true.
				filterMgr.FillFilterDeviceList(deviceList);

				// The array index is the combo's display order: Configured, Selected, All.
				// FillFilterMethodList and SetDefaultSettings select index 0, so the grid is built
				// with Configured too.
				filterMethodList[2] = new TextIdData(FilterMethods.All, CultureResources.GetString("ALL_SHORT_NAME"));
				filterMethodList[1] = new TextIdData(FilterMethods.Selected, CultureResources.GetString("SELECTED_NAME"));
				filterMethodList[0] = new TextIdData(FilterMethods.Configured, CultureResources.GetString("CONFIGURED_NAME"));
				filterMgr.FillFilterMethodList(filterMethodList);
				selectedFilterMethod = FilterMethods.Configured;
				// Clearing From and To leaves the range boxes empty under the Configured method.
				filterMgr.From = null;
				filterMgr.To = null;
				// The location selector is filled from the first list entry, whatever its type.
				this.FillLocationControl(statusDeviceDataList[0]);
				filterMgr.EnableFilteringToolStripItems(false);
				// Builds the grid for the first non-flag device type. When firstDeviceWithRecords
				// is -1, usually no entry matches, so the grid is left without columns or rows.
				this.SetupGridView((ATSDevices)firstDeviceWithRecords, selectedFilterMethod, null);

				folder = string.Format("{0}\\{1}", folder, "columnsOrder.bin");
				// Any file content that is not this dictionary type, or a missing result, keeps
				// the empty dictionary.
				var deserializeCO = Serializer.DeserializeData(folder) as Dictionary<string, List<ColumnOrder>>;
				if (deserializeCO != null)
					columnsOrder = deserializeCO;

				// A saved order is applied only when it has at least one entry for the type now
				// shown.
				if (columnsOrder.ContainsKey(selectedDeviceType.ToString()))
				{
					if (columnsOrder[selectedDeviceType.ToString()].Count > 0)
						statusControl.SetColumnsOrderList(columnsOrder[selectedDeviceType.ToString()]);
				}

				statusControl.SetContextMenu(this.GetContextMenu(selectedDeviceType));

				panelTimeRefresh.Enabled = true;
				// timeZone holds whatever the last UpdateTime built, or null if none has arrived.
				// The timer tick shows nothing while types.AtsTimeZone is null.
				types.AtsTimeZone = timeZone;
				// Static assignment, so every LiveEventLogItem shares this Types instance.
				LiveEventLogItem.Types = types;
				this.initInProgress = false;
				CheckLogAvailability();
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Only when connected: opens a monitor control with no rows and enables the log grid if
		/// Start succeeds. A throw from Start disables the grid. When disconnected, the grid and
		/// logEnabled keep their current state.
		/// </summary>
		private void CheckLogAvailability()
		{
			if (this.isConected)
			{
				using (var controlReadLog = this.panelConnection.BeginControl<IMonitorControl>(this.panelIndex, (int[])null))
				{
					try
					{
						this.logEnabled = controlReadLog.Start();
						this.liveEventLog.SetEnabled(this.logEnabled);
					}
					catch (Exception)
					{
						this.logEnabled = false;
						this.liveEventLog.SetEnabled(this.logEnabled);
					}
				}
			}
		}

		/// <summary>
		/// First captures the grid's current column order for the shown type, then writes the
		/// dictionary only if it has entries, so an empty set never overwrites the file. The event
		/// log is emptied before command and control stops for this panel.
		/// </summary>
		public void CleanUp()
		{
			this.UpdateColumnOrderList();
			var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			folder = string.Format("{0}\\{1}", folder, "columnsOrder.bin");
			if (this.columnsOrder.Count > 0)
				Serializer.SerializeData(this.columnsOrder, folder);

			if(this.panelConnection != null)
			{
				this.RemoveAllEvents();
				panelConnection.StopCommandAndControl(panelIndex);
			}
		}

		/// <summary>
		/// Panel callback, possibly off the UI thread. Flag-group types update the LED labels,
		/// whose ids are matched to dictionary keys. Other types reach the grid only when they
		/// match the type shown, so updates for hidden types are dropped. Exceptions are shown as a
		/// message.
		/// </summary>
		public void UpdateDeviceFlags(int deviceType, int deviceIndex, IDictionary<string, bool> deviceFlags)
		{
			try
			{
				MethodInvoker action = () =>
				{
					if(deviceType == (int)ATSDevices.SystemDev || deviceType == (int)ATSDevices.PanelDev || deviceType == (int)ATSDevices.CalendarDev)
						UpdateFlags(systemFlowLayout.Controls, deviceFlags);
					else
					{
						if ((int) selectedDeviceType == deviceType)
							statusControl.UpdateStatuses(deviceIndex, deviceFlags);
					}
				};

				// Invoke blocks the calling thread until the UI thread has run the action.
				if (this.InvokeRequired)	// marshal UI code onto UI thread
					this.Invoke(action);
				else // just current thread
					action();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void UpdateAlarms(PanelStatusEvent[] pendingAlarms)
		{
			
		}

		public void UpdateLiveEvents(PanelStatusEvent[] events)
		{
		}

		/// <summary>
		/// Stores the panel's time offset and daylight-saving rules, and marks the panel as
		/// connected.
		/// </summary>
		public void UpdateTime(TimeSpan timeSpan, int startMonth, int startWeek, int endMonth, int endWeek, int utc)
		{
			// Both month values are raised by one before AtsTimeZoneInfo gets them; startMonth 2,
			// for example, is passed as 3. Week values and utc pass unchanged.
			this.timeZone = new AtsTimeZoneInfo(utc, startMonth + 1, startWeek, endMonth + 1, endWeek);
			this.currentPanelTimeSpan = timeSpan;
			this.isConected = true;

		}

		/// <summary>
		/// Queues one panel event, newest first, and returns false while no event list exists yet
		/// (before InitControl). The grid is not touched here: the timer tick rebinds it when
		/// logUpdated is set.
		/// </summary>
		public bool LogEvent(DateTime timeStamp, int uniqueId, int category, int eventId, int eventSource, int sourceId, string eventText, int? area, long? details)
		{
			if (this.eventLog == null)
			{
				return false;
			}
			lock (this.eventLog)
			{
				this.eventLog.Insert(0, new LiveEventLogItem(timeStamp, uniqueId, category, eventId, eventSource, sourceId, eventText, area, details));
				// With 1000 items already held, the insert makes 1001 and the oldest one, at the
				// end, is removed.
				if (this.eventLog.Count > EventLogLimit)
				{
					this.eventLog.RemoveAt(this.eventLog.Count - 1);
				}
				this.logUpdated = true;
			}

			return true;
		}

		public void Cancelled(Exception reason)
		{
			//do nothing
		}

		/// <summary>
		/// Each picker is hosted in a ToolStripControlHost inside the set-time dropdown. The OK
		/// item added last sends the combined value.
		/// </summary>
		private void CreateDateTimeItems()
		{
			this.datePicker = new DateTimePicker();
			this.datePicker.Format = DateTimePickerFormat.Short;
			this.datePicker.ShowUpDown = true;
			ToolStripControlHost host = new ToolStripControlHost(this.datePicker);
			host.Name = "Date";
			setTimeToolStripMenuItem.DropDownItems.Add(host);

			this.timePicker = new DateTimePicker();
			this.timePicker.Format = DateTimePickerFormat.Time;
			this.timePicker.ShowUpDown = true;
			ToolStripControlHost host2 = new ToolStripControlHost(this.timePicker);
			host2.Name = "Time";
			setTimeToolStripMenuItem.DropDownItems.Add(host2);

			var item = setTimeToolStripMenuItem.DropDownItems.Add(CultureResources.GetString("OK"));
			item.Click += new EventHandler(this.setDateTimeOK_Click);
		}

		/// <summary>
		/// Takes the date from datePicker and the time from timePicker. A picked date of 3 March
		/// and a picked time of 14:05:09 give 3 March 14:05:09. Nothing is sent when disconnected.
		/// </summary>
		private void setDateTimeOK_Click(object sender, EventArgs e)
		{
			DateTime date = this.datePicker.Value;
			DateTime time = this.timePicker.Value;
			DateTime newDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
			if (isConected)
			{
				try
				{
					using (var dateTime = this.panelConnection.BeginControl<IControlChangeDateTime>(this.panelIndex, (int[])null))
					{
						if (dateTime.SetTimeDate(newDateTime))
						{
							// On success, the offset becomes the new time minus the local clock,
							// which the timer tick then adds to the current UTC time.
							this.currentPanelTimeSpan = newDateTime.Subtract(DateTime.Now);
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void CreateStatusFlagsGrid(ContextMenuStrip menuStrip)
		{
			statusControl = CustomDataGrid.Create(menuStrip);
			splitContainer3.Panel1.Controls.Add(statusControl as Control);
		}

		/// <summary>
		/// Replaces eventLog with a new empty list on every call. The log grid is created and
		/// docked only once, but it is reinitialised each time.
		/// </summary>
		private void CreateLiveLogGrid(ContextMenuStrip menuStrip)
		{
			if (eventLog != null)
			{
				eventLog.Clear();
				eventLog = null;
			}
			eventLog = new List<LiveEventLogItem>();

			if (liveEventLog == null)
			{
				liveEventLog = CustomDataGrid.Create(menuStrip);

				splitContainer3.Panel2.Controls.Add(liveEventLog as Control);
			}
			liveEventLog.InitControl(false);
		}

		/// <summary>
		/// Adds a "panel flags" title label followed by one LED label per status. Each LED's Tag
		/// holds the status id that UpdateFlags matches.
		/// </summary>
		private void AddPanelFlags(StatusDeviceData deviceData)
		{
			Label label = new Label();
			label.Text = CultureResources.GetString("PANEL_FLAGS");
			label.AutoSize = true;
			systemFlowLayout.Controls.Add(label);
			foreach (StatusData status in deviceData.DeviceStatusList)
			{
				LEDLabel ledLabel = new LEDLabel();
				ledLabel.Text = status.Name;
				ledLabel.Tag = status.Id;

				systemFlowLayout.Controls.Add(ledLabel);
			}
		}

		/// <summary>
		/// Same layout as the fixed-title variants, with the caption passed in. InitControl uses
		/// this for all three flag groups.
		/// </summary>
		private void AddFlags(StatusDeviceData deviceData, string title)
		{
			Label label = new Label();
			label.Text = title;
			label.AutoSize = true;
			systemFlowLayout.Controls.Add(label);
			foreach (StatusData status in deviceData.DeviceStatusList)
			{
				LEDLabel ledLabel = new LEDLabel();
				ledLabel.Text = status.Name;
				ledLabel.Tag = status.Id;

				systemFlowLayout.Controls.Add(ledLabel);
			}
		}

		/// <summary>
		/// Same as AddPanelFlags but titled with the system flags text.
		/// </summary>
		private void AddSystemFlags(StatusDeviceData deviceData)
		{
			Label label = new Label();
			label.Text = CultureResources.GetString("SYSTEM_FLAGS");
			label.AutoSize = true;
			systemFlowLayout.Controls.Add(label);
			foreach (StatusData status in deviceData.DeviceStatusList)
			{
				LEDLabel ledLabel = new LEDLabel();
				ledLabel.Text = status.Name;
				ledLabel.Tag = status.Id;

				systemFlowLayout.Controls.Add(ledLabel);
			}
		}

		/// <summary>
		/// Fills the location selector from the device's locations and shows it. A device without a
		/// LocationList hides the selector and gets an empty list, which also makes
		/// StatusFilterMgr.Location return null.
		/// </summary>
		private void FillLocationControl(StatusDeviceData deviceData)
		{
			List<LocationItemData> locationLabels = new List<LocationItemData>();
			if (deviceData.LocationList != null)
			{
				foreach (LocationData locations in deviceData.LocationList)
					locationLabels.Add(new LocationItemData(locations.Id, 0, locations.Name));

				filterMgr.LocationControlVisible = true;
			}
			else
				filterMgr.LocationControlVisible = false;

			filterMgr.LocationControl.UpdateList(locationLabels);
		}

		/// <summary>
		/// Linear search by Id. It returns the first match, or null when the type is not in the
		/// list.
		/// </summary>
		private StatusDeviceData GetStatusDeviceByDeviceType(ATSDevices deviceType)
		{
			foreach (var deviceData in statusDeviceDataList)
			{
				if (deviceData.Id == (int)deviceType)
					return deviceData;
			}
			return null;
		}

		/// <summary>
		/// Sets selectedDeviceType first, even when no device data matches, and then rebuilds the
		/// grid. The rebuild adds a name column, one column per status with Show set, and one row
		/// per device passing the filter. Each device's Show flag is rewritten to match. The panel
		/// is asked for fresh statuses only when connected.
		/// </summary>
		private void SetupGridView(ATSDevices deviceType, FilterMethods recFilterMethod, StatusDeviceData filteredRange)
		{
			this.selectedDeviceType = deviceType;
			StatusDeviceData deviceData = this.GetStatusDeviceByDeviceType(deviceType);
			if (deviceData == null)
				return;
			statusControl.InitControl(true);
			statusControl.AddTextColumn(CultureResources.GetString("s_name"), "devName");
			foreach (StatusData status in deviceData.DeviceStatusList)
			{
				if (status.Show)
					statusControl.AddStatusColumn(status.Name, status.Id);
			}

			List<int> deviceToDisable = new List<int>();
			// With no device records the grid keeps its columns, but no rows are added and no
			// status request is sent.
			if (deviceData.DeviceList == null)
				return;

			foreach (RecordData device in deviceData.DeviceList)
			{
				// Selected keeps devices whose Index is in the inclusive Min..Max range. When
				// locations were chosen, the Index must also fall in any chosen location's
				// Min..Max or Min2..Max2. For range 1..10 with one location covering 1..4 and
				// 8..12, devices 1–4 and 8–10 are shown. A null filteredRange shows none.
				if (recFilterMethod == FilterMethods.Selected)
				{
					device.Show = false;
					if (filteredRange != null)
					{
						if ((device.Index >= filteredRange.Min) && (device.Index <= filteredRange.Max))
						{
							if (filteredRange.LocationList == null)
								device.Show = true;
							else
							{
								for (int i = 0; i < filteredRange.LocationList.Count; i++)
								{
									if ((device.Index >= filteredRange.LocationList[i].Min 
										&& device.Index <= filteredRange.LocationList[i].Max)
										|| (device.Index >= filteredRange.LocationList[i].Min2&& device.Index <= filteredRange.LocationList[i].Max2))
									{
										device.Show = true;
										break;
									}
								}
							}
						}
					}
					if (device.Show)
						statusControl.AddImageRow(GetLocationDeviceName(device, deviceData.LocationList), device.Index);
				}
				else if (recFilterMethod == FilterMethods.Configured)
				{
					if (device.Enable)
					{
						device.Show = true;
						statusControl.AddImageRow(GetLocationDeviceName(device, deviceData.LocationList), device.Index);
					}
					else
						device.Show = false;

				}
				else if (recFilterMethod == FilterMethods.All)
				{
					device.Show = true;
					statusControl.AddImageRow(GetLocationDeviceName(device, deviceData.LocationList), device.Index);
				}
			}
			statusControl.SetRowsToDisable(deviceToDisable.ToArray());

			if (panelConnection != null && this.isConected)
				panelConnection.RequestStatus(panelIndex, (int)deviceType, deviceData.GetFilteredDevices);
		}

		/// <summary>
		/// Prefixes the device with the first location whose Min..Max or Min2..Max2 range holds its
		/// Index. Device 5 named Door in location Hall (1..10) gives "5. Hall - Door". Otherwise
		/// the record's own ToString is used.
		/// </summary>
		private string GetLocationDeviceName(RecordData device, List<LocationData> locationList)
		{
			if (locationList == null)
				return device.ToString();
			foreach (LocationData locationData in locationList)
			{
				if ((device.Index >= locationData.Min && device.Index <= locationData.Max)
					|| (device.Index >= locationData.Min2 && device.Index <= locationData.Max2))
					return string.Format("{0}. {1} - {2}", device.Index, locationData.Name, device.Name);
			}
			return device.ToString();
		}

		/// <summary>
		/// Puts every LED label into its no-state image. The title labels in the same collection
		/// are skipped by the type test.
		/// </summary>
		private void ClearFlags(Control.ControlCollection collection)
		{
			foreach (object control in collection)
			{
				LEDLabel ledLabel = control as LEDLabel;
				if (ledLabel != null)
					ledLabel.None();
			}
		}

		/// <summary>
		/// For each LED label, the first dictionary key equal to its Tag text, ignoring case, sets
		/// it on or off. LEDs with no matching key keep their state.
		/// </summary>
		private void UpdateFlags(Control.ControlCollection collection, IDictionary<string, bool> flagsList)
		{
			foreach (object control in collection)
			{
				LEDLabel ledLabel = control as LEDLabel;
				if (ledLabel != null)
				{
					foreach (var item in flagsList)
					{
						if (item.Key.Equals(ledLabel.Tag.ToString(), StringComparison.CurrentCultureIgnoreCase))
						{
							if (item.Value)
								ledLabel.On();
							else
								ledLabel.Off();

							break;
						}
					}
				}
			}
		}

		private void CommandControl_Load(object sender, EventArgs e)
		{

		}

		private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			ToolStripComboBox toolStripComboBox = sender as ToolStripComboBox;
			DeviceData selectedItem = toolStripComboBox.SelectedItem as DeviceData;
			// The grid still shows the previous type: its columns are kept under that type.
			if (!this.initInProgress)
				this.UpdateColumnOrderList();
			// Set even during InitControl. SelectedDeviceTypeChanged then returns early, and
			// SetupGridView sets the type again.
			this.selectedDeviceType = (ATSDevices)selectedItem.Id;
			SelectedDeviceTypeChanged();
		}

		/// <summary>
		/// Refreshes the location selector, grid, context menu and saved column order for the newly
		/// selected type. It does nothing while InitControl runs. Errors are shown as a message.
		/// </summary>
		private void SelectedDeviceTypeChanged()
		{
			try
			{
				if (this.initInProgress)
					return;
				foreach (StatusDeviceData data in statusDeviceDataList)
				{
					if (data.Id == (int)selectedDeviceType)
					{
						FillLocationControl(data);
						break;
					}
				}
				// The log type uses FilterMethods.None, which disables the filter selector. All
				// other types reuse whatever method the filter combo shows.
				if (selectedDeviceType == ATSDevices.LogDev)
					filterMethodChanged(FilterMethods.None);
				else
					filterMethodChanged(filterMgr.FilterType);

				statusControl.SetContextMenu(this.GetContextMenu(selectedDeviceType));

				if (statusControl == null)
					this.CreateStatusFlagsGrid(null);

				if (columnsOrder.ContainsKey(selectedDeviceType.ToString()))
				{
					if (columnsOrder[selectedDeviceType.ToString()].Count > 0)
						statusControl.SetColumnsOrderList(columnsOrder[selectedDeviceType.ToString()]);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Saves the grid's current column order under the shown type's name, adding or replacing
		/// the entry. An empty order leaves any stored entry as it was.
		/// </summary>
		private void UpdateColumnOrderList()
		{
			if (statusControl == null)
				return;

			if (!this.columnsOrder.ContainsKey(this.selectedDeviceType.ToString()))
			{
				if (this.statusControl.GetColumnsOrder().Count > 0)
					this.columnsOrder.Add(this.selectedDeviceType.ToString(), this.statusControl.GetColumnsOrder());
			}
			else
			{
				if (this.statusControl.GetColumnsOrder().Count > 0)
					this.columnsOrder[this.selectedDeviceType.ToString()] = this.statusControl.GetColumnsOrder();
			}
		}

		/// <summary>
		/// Picks the context menu for a device type; types not listed get setupMenuStrip. Transmit
		/// outputs and doors share deviceMenuStrip, so its Tag is set to the event source type that
		/// the device isolate handlers read back.
		/// </summary>
		private ContextMenuStrip GetContextMenu(ATSDevices deviceType)
		{
			switch (deviceType)
			{
				case ATSDevices.AreasDev:
					return areaMenuStrip;
				case ATSDevices.ZonesDev:
					return zoneMenuStrip;
				case ATSDevices.LogDev:
					return logMenuStrip;
				case ATSDevices.OutputDev:
					return outputMenuStrip;
				case ATSDevices.TransmitOutput:
					deviceMenuStrip.Tag = EventSourceType.TransmitOut;
					return deviceMenuStrip;
				case ATSDevices.AccessDevice:
					deviceMenuStrip.Tag = EventSourceType.Door;
					return deviceMenuStrip;
				case ATSDevices.PCConnDev:
					return pccMenuStrip;
				case ATSDevices.UserDev:
					return userMenuStrip;
				case ATSDevices.CSDev:
					return centralStationMenuStrip;
				default:
					return setupMenuStrip;
			}
		}

		private void filterMethod_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.initInProgress)
				return;
			ToolStripComboBox toolStripComboBox = sender as ToolStripComboBox;
			TextIdData selectedItem = toolStripComboBox.SelectedItem as TextIdData;
			this.filterMethodChanged(selectedItem.Method);
		}

		/// <summary>
		/// Builds a range object holding the typed From and To values and the chosen locations. A
		/// null location array (selector hidden) leaves LocationList null, so SetupGridView ignores
		/// locations. An empty array (nothing checked) turns the range into 0..0. Otherwise only
		/// the current type's locations whose Id is checked are kept, in checked order.
		/// </summary>
		private StatusDeviceData CalculateMinMax(int filterMin, int filterMax, LocationItemData[] locationList)
		{
			StatusDeviceData range = new StatusDeviceData();
			range.Min = filterMin;
			range.Max = filterMax;
			if (locationList == null)
				return range;

			if (locationList.Length == 0)
			{
				range.Min = 0;
				range.Max = 0;
				return range;
			}
			range.LocationList = new List<LocationData>();
			StatusDeviceData deviceData = GetStatusDeviceByDeviceType(selectedDeviceType);
			foreach (LocationItemData locationItemData in locationList)
			{
				foreach (LocationData locationData in deviceData.LocationList)
				{
					if (locationItemData.Id == locationData.Id)
						range.LocationList.Add(locationData);
				}
			}

			return range;
		}

		/// <summary>
		/// Applies a filter method to the toolbar and rebuilds the grid. The selector and filter
		/// fields are enabled first, then narrowed by method. All and Configured disable and clear
		/// the range fields, and None disables the selector as well.
		/// </summary>
		private void filterMethodChanged(FilterMethods method)
		{
			StatusDeviceData range = null;
			this.selectedFilterMethod = method;
			this.filterMgr.EnableFilterMethodSelector(true);
			if (this.selectedFilterMethod == FilterMethods.None)
			{
				this.filterMgr.EnableFilterMethodSelector(false);
			}
			else if (this.selectedFilterMethod == FilterMethods.All || this.selectedFilterMethod == FilterMethods.Configured)
			{
				this.filterMgr.EnableFilteringToolStripItems(false);
			}
			else if (this.selectedFilterMethod == FilterMethods.Selected)
			{
				// Selected starts from the full device range: every location is checked and From
				// and To are set to the type's Min and Max before the range is calculated.
				this.filterMgr.EnableFilteringToolStripItems(true);
				this.filterMgr.LocationControl.ChangeSelectedList(CheckState.Checked);
				for (int i = 0; i < this.statusDeviceDataList.Count; i++)
				{
					if (this.statusDeviceDataList[i].Id == (int)this.selectedDeviceType)
					{
						this.filterMgr.From = this.statusDeviceDataList[i].Min;
						this.filterMgr.To = this.statusDeviceDataList[i].Max;
						break;
					}
				}
				range = this.CalculateMinMax(this.filterMgr.From.Value, this.filterMgr.To.Value, this.filterMgr.Location);
			}
			this.SetupGridView(this.selectedDeviceType, this.selectedFilterMethod, range);
		}

		/// <summary>
		/// Lets only digits and backspace (8) through; every other key is swallowed.
		/// </summary>
		private void fromTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsDigit(e.KeyChar) && e.KeyChar != 8)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Returns a range only for the Selected method. An empty From box defaults to 1, and an
		/// empty To box defaults to the From value, so two empty boxes filter to 1..1 and the
		/// defaults are written back into the boxes.
		/// </summary>
		private StatusDeviceData StartFiltering()
		{
			if (selectedFilterMethod == FilterMethods.Selected)
			{
				LocationItemData[] selectedLabels = filterMgr.Location;
				if (filterMgr.From == null)
					filterMgr.From = 1;
				if (filterMgr.To == null)
					filterMgr.To = filterMgr.From;
				return CalculateMinMax(filterMgr.From.Value, filterMgr.To.Value, selectedLabels);
			}
			return null;
		}

		private void stratFiltrting_Click(object sender, EventArgs e)
		{
			StatusDeviceData range = StartFiltering();
			SetupGridView(selectedDeviceType, selectedFilterMethod, range);
		}

		private void setupMenuItem_Click(object sender, EventArgs e)
		{
			ShowSetup(ATSDevices.AreasDev);
		}

		/// <summary>
		/// Opens the status setup dialog positioned at the given type. The dialog's list is adopted
		/// whether it closes with OK or not, but the grid is rebuilt only on OK.
		/// </summary>
		private void ShowSetup(ATSDevices deviceType)
		{
			SetupStatusesDlg setupStatusesDlg = new SetupStatusesDlg(statusDeviceDataList, deviceType);
			setupStatusesDlg.StartPosition = FormStartPosition.CenterParent;
			if (setupStatusesDlg.ShowDialog() == DialogResult.OK)
			{
				statusDeviceDataList = setupStatusesDlg.StatusDeviceDataList;
				StatusDeviceData range = StartFiltering();
				SetupGridView(selectedDeviceType, selectedFilterMethod, range);
			}
			else
				statusDeviceDataList = setupStatusesDlg.StatusDeviceDataList;
		}

		/// <summary>
		/// Opens the full-set dialog for the selected area rows. The using blocks dispose the
		/// controller, the dialog and the panel control in that order once the dialog closes. Any
		/// failure is shown as a message.
		/// </summary>
		private void tsmiSet_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (var armController = this.panelConnection.BeginControl<IControlFullSetArea>(panelIndex, selectedRows))
				{
					using (var armDlg = new AreaArmDlg(true))
					{
						using (new AreaArmController(armController, armDlg))
						{
							armDlg.ShowDialog();
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Same pattern as full set, using the unset control with a disarm controller and the
		/// dialog opened with false.
		/// </summary>
		private void tsmiUnset_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (var disarmController = this.panelConnection.BeginControl<IControlUnsetArea>(panelIndex, selectedRows))
				{
					using (var armDlg = new AreaArmDlg(false))
					{
						using (new AreaDisarmController(disarmController, armDlg))
						{
							armDlg.ShowDialog();
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Runs the walk test dialog for the selected rows. The controller is disposed before the
		/// dialog and the walk test control.
		/// </summary>
		private void tsmiWalkTest_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (IControlWalkTest walkTest = this.panelConnection.BeginControl<IControlWalkTest>(panelIndex, selectedRows))
				{
					using (AreaWalkTestDlg areaWalkTestDlg = new AreaWalkTestDlg())
					{
						using (new AreaWalkTestController(walkTest, areaWalkTestDlg))
						{
							areaWalkTestDlg.ShowDialog();
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Clears the live log only after the user confirms with OK.
		/// </summary>
		private void removeAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this,
					CultureResources.GetString("DELETE_ALL_EVENTS"),
					CultureResources.GetString("WARNING_NAME"),
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1,
					0) == DialogResult.OK)
			{
				this.RemoveAllEvents();
			}
		}

		/// <summary>
		/// Unbinds the grid before clearing, then rebinds the same emptied list under the log lock.
		/// It needs eventLog to exist, which InitControl guarantees.
		/// </summary>
		private void RemoveAllEvents()
		{
			liveEventLog.AssignDataSource(null);
			lock (this.eventLog)
			{
				this.eventLog.Clear();
				this.liveEventLog.AssignDataSource(this.eventLog);
			}

		}

		private void logMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{

		}

		/// <summary>
		/// Shows the panel clock and pushes queued log items to the grid. Nothing happens while
		/// disconnected or before a time zone reaches types. Panel time is the current UTC time
		/// plus the stored offset, converted by the panel's zone; with a two-minute offset the box
		/// shows local panel time two minutes ahead.
		/// </summary>
		private void panelTimeRefresh_Tick(object sender, EventArgs e)
		{
			if (!this.isConected)
				return;

			if (this.types.AtsTimeZone == null)
				return;

			DateTime currentTime = DateTime.Now;
			DateTime panelData = currentTime.ToUniversalTime() + this.currentPanelTimeSpan;
			panelData = DateTime.SpecifyKind(panelData, DateTimeKind.Utc);
			this.dateTimeTextBox.Text = this.types.AtsTimeZone.ConvertToLocal(panelData).ToString();

			if (this.logUpdated)
			{
				// Rebinding under the lock keeps LogEvent from changing the list while the grid
				// takes it as its data source.
				lock (this.eventLog)
				{
					this.liveEventLog.AssignDataSource(this.eventLog);
				}
				this.logUpdated = false;
			}
		}

		/// <summary>
		/// Accepts digits, backspace (8) and Enter (13). Enter closes the services menu and, when
		/// the PIN is long enough, drops the in-memory column orders, resets the grid and
		/// reconnects.
		/// </summary>
		private void toolStripTextBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsNumber(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != 13)
			{
				e.Handled = true;
			}
			if (e.KeyChar == 13)
			{
				this.servicesToolStripMenuItem.HideDropDown();
				if (this.SetUserPin())
				{
					this.columnsOrder.Clear();
					statusControl.CleanUp();
					this.ReconnectCommandControl();
				}
			}
		}

		/// <summary>
		/// PINs shorter than four characters are rejected and left in the box. Otherwise the PIN is
		/// stored for SetUser and the box is cleared.
		/// </summary>
		private bool SetUserPin()
		{
			if (this.toolStripTextBox1.TextBox.Text.Length < 4)
			{
				return false;
			}
			this.currentLogin = this.toolStripTextBox1.TextBox.Text;
			this.toolStripTextBox1.TextBox.Text = string.Empty;
			return true;
		}

		/// <summary>
		/// Same login path as pressing Enter in the PIN box.
		/// </summary>
		private void toolStripMenuItemLoginOK_Click(object sender, EventArgs e)
		{
			if (this.SetUserPin())
			{
				this.columnsOrder.Clear();
				statusControl.CleanUp();
				this.ReconnectCommandControl();
			}
		}

		/// <summary>
		/// Logs in again with the stored PIN and restarts command and control. On success the
		/// toolbar and log are reset. On any exception the control switches to its disconnected
		/// state: the log, LEDs, clock text and user name are cleared, and the grid is rebuilt
		/// without a status request.
		/// </summary>
		private void ReconnectCommandControl()
		{
			try
			{
				if (this.panelConnection != null)
				{
					// The observer is passed only when the panel was not connected, and it is
					// cleared again after a successful start.
					this.reconnectObserver = this.isConected ? null : this;
					this.panelConnection.SetUser(this.panelIndex, this.currentLogin);
					this.panelConnection.StartCommandAndControl(this.panelIndex, this.reconnectObserver);
					this.isConected = true;
					this.reconnectObserver = null;

					// If Areas is already shown, the grid is rebuilt for the first non-flag type.
					// Otherwise only the field changes here, and the combo selection made by
					// SetDefaultSettings can raise the device handler that rebuilds the grid.
					if (selectedDeviceType == ATSDevices.AreasDev)
						SetupGridView((ATSDevices)firstDeviceWithRecords, selectedFilterMethod, null);
					else
						selectedDeviceType = ATSDevices.AreasDev;

					this.selectedFilterMethod = FilterMethods.Configured;
					// Selects the first device and the first filter method (Configured) and
					// disables the range fields.
					this.filterMgr.SetDefaultSettings();
					
					this.RemoveAllEvents();

					// Reads the logged-in user's name for LogUserName.
					var userInfoControl = this.panelConnection.BeginControl<IUserInfo>(this.panelIndex, (int[])null);
					if (this.LogUserName != null)
						LogUserName(userInfoControl.Name);

					CheckLogAvailability();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				this.reconnectObserver = this;
				this.isConected = false;
				this.RemoveAllEvents();
				if (this.LogUserName != null)
					LogUserName("");
				this.SelectedDeviceTypeChanged();
				this.ClearFlags(this.systemFlowLayout.Controls);
				this.dateTimeTextBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// Copies the displayed panel time into both pickers. The date picker keeps the date and
		/// the time picker keeps the time when sent. An empty box (disconnected) leaves the pickers
		/// as they are.
		/// </summary>
		private void setTimeToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if (this.dateTimeTextBox.Text == string.Empty)
				return;
			this.datePicker.Value = Convert.ToDateTime(this.dateTimeTextBox.Text);
			this.timePicker.Value = Convert.ToDateTime(this.dateTimeTextBox.Text);
		}

		/// <summary>
		/// Isolates each selected zone through a control opened with the isolate name. Row values
		/// of -1 are skipped, and the rest are cast to short zone numbers.
		/// </summary>
		private void isolateZoneMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlZone>(this.panelIndex, new string[]
				{
					"UGP_ISOLATE"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.Isolate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void zoneMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		/// <summary>
		/// Context menu commands need a connection and a non-null row selection.
		/// </summary>
		private bool AllowOpening()
		{
			return this.isConected == true && this.statusControl.GetSelectedRows() != null;
		}

		private void deviceMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		private void outputMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		/// <summary>
		/// Same as isolating a zone, calling UnIsolate for each selected row.
		/// </summary>
		private void unisolateZoneMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlZone>(this.panelIndex, new string[]
				{
					"UGP_ISOLATE"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.UnIsolate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Inhibits each selected zone through a control opened with the inhibit name, skipping -1
		/// rows.
		/// </summary>
		private void inhibitZoneMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlZone>(this.panelIndex, new string[]
				{
					"UGP_INHIBIT"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.Inhibit((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Reverses the inhibit for each selected zone, skipping -1 rows.
		/// </summary>
		private void uninhibitZoneMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlZone>(this.panelIndex, new string[]
				{
					"UGP_INHIBIT"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.UnInhibit((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Isolates the selected devices of the source type stored in the shared menu's Tag by
		/// GetContextMenu. The Tag is converted to short and sent with each non -1 row.
		/// </summary>
		private void isolateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				ToolStripMenuItem toolStripButton = sender as ToolStripMenuItem;
				ContextMenuStrip menuStrip = toolStripButton.Owner as ContextMenuStrip;

				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlDevice>(this.panelIndex, new string[]
				{
					"UGP_ISOLATE"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.Isolate(Convert.ToInt16(menuStrip.Tag), (short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Unisolate counterpart of the device isolate handler, reading the same menu Tag.
		/// </summary>
		private void unisolateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				ToolStripMenuItem toolStripButton = sender as ToolStripMenuItem;
				ContextMenuStrip menuStrip = toolStripButton.Owner as ContextMenuStrip;

				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlDevice>(this.panelIndex, new string[]
				{
					"UGP_ISOLATE"
				}))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.UnIsolate(Convert.ToInt16(menuStrip.Tag), (short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Sends a scheduled activate for each selected output. The control is opened with no row
		/// list, so rows go only to the per-row calls.
		/// </summary>
		private void scheduleActiveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlOutputTrigger>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.SheduleActivate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Scheduled deactivate for each selected output, skipping -1 rows.
		/// </summary>
		private void scheduleDeactiveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlOutputTrigger>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.SheduleDeactivate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Direct activate for each selected output. This item is shown only for protocols below
		/// 19.
		/// </summary>
		private void activeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlOutputTrigger>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.Activate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Direct deactivate for each selected output. Like activate, it is shown only below
		/// protocol 19.
		/// </summary>
		private void deactiveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlOutputTrigger>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.Deactivate((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Sends the number typed in the reset box. A parse failure or panel error clears the text
		/// boxes and disables every dropdown item until the dropdown is opened again.
		/// </summary>
		private void engResetMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				this.DoEngineerReset(Convert.ToInt32(this.enginneerResetToolStripMenuItem.DropDownItems["engResetTextBox"].Text));
			}
			catch(Exception)
			{
				foreach (ToolStripItem toolStripItem in this.enginneerResetToolStripMenuItem.DropDownItems)
				{
					if (toolStripItem is ToolStripTextBox)
						toolStripItem.Text = string.Empty;
					toolStripItem.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Opens the engineer reset control, sends the code and disposes the control.
		/// </summary>
		private void DoEngineerReset(int engCode)
		{
			using (var engineerReset = this.panelConnection.BeginControl<IControlEngineerReset>(this.panelIndex, (int[])null))
			{
				engineerReset.DoReset(engCode);
			}
		}

		/// <summary>
		/// Starts a PC connection for each selected row, skipping -1 rows.
		/// </summary>
		private void activeToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlRemotePCConnection>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.StartPCConnection((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Stops the PC connection for each selected row, skipping -1 rows.
		/// </summary>
		private void deactiveToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			try
			{
				int[] rows = this.statusControl.GetSelectedRows();
				using (var control = this.panelConnection.BeginControl<IControlRemotePCConnection>(this.panelIndex, (int[])null))
				{
					foreach (var row in rows)
					{
						if (row != -1)
						{
							control.StopPCConnection((short)row);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void pccMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		/// <summary>
		/// Asks the panel for the access code each time the dropdown opens. On success all items
		/// are enabled, the entry box is cleared and the code is shown. On failure the boxes are
		/// cleared and every item is disabled.
		/// </summary>
		private void enginneerResetToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			try
			{
				int enginerCode;
				using (var engineerReset = this.panelConnection.BeginControl<IControlEngineerReset>(this.panelIndex, (int[])null))
				{
					enginerCode = engineerReset.GetResetCode();
				}
				foreach (ToolStripItem toolStripItem in this.enginneerResetToolStripMenuItem.DropDownItems)
				{
					toolStripItem.Enabled = true;
				}
				this.enginneerResetToolStripMenuItem.DropDownItems["engResetTextBox"].Text = string.Empty;
				this.enginneerResetToolStripMenuItem.DropDownItems["accessCodeTextBox"].Text = enginerCode.ToString();
			}
			catch(Exception)
			{
				foreach (ToolStripItem toolStripItem in this.enginneerResetToolStripMenuItem.DropDownItems)
				{
					if (toolStripItem is ToolStripTextBox)
						toolStripItem.Text = string.Empty;
					toolStripItem.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Accepts digits and character codes 8, 13 and 22. Enter closes the menu and sends the
		/// reset. A failure disables the dropdown the same way as the OK item.
		/// </summary>
		private void engResetTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsNumber(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != 13 && e.KeyChar != 22)
			{
				e.Handled = true;
			}
			if (e.KeyChar == 13)
			{
				this.servicesToolStripMenuItem.HideDropDown();
				try
				{
					this.DoEngineerReset(Convert.ToInt32(this.enginneerResetToolStripMenuItem.DropDownItems["engResetTextBox"].Text));
				}
				catch (Exception)
				{
					foreach (ToolStripItem toolStripItem in this.enginneerResetToolStripMenuItem.DropDownItems)
					{
						if (toolStripItem is ToolStripTextBox)
							toolStripItem.Text = string.Empty;
						toolStripItem.Enabled = false;
					}
				}
			}
		}

		private void areaMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		/// <summary>
		/// Without a connection or selection, only untagged items are disabled, so tagged items
		/// keep their last state. With both, every item is enabled, tagged ones included.
		/// </summary>
		private void ContextMenuFilter(object sender)
		{
			ContextMenuStrip menuStrip = sender as ContextMenuStrip;

			if (!AllowOpening())
			{
				foreach (ToolStripItem toolStripItem in menuStrip.Items)
				{
					if (toolStripItem.Tag == null)
						toolStripItem.Enabled = false;

				}
			}
			else
				foreach (ToolStripItem toolStripItem in menuStrip.Items)
				{
					toolStripItem.Enabled = true;
				}
		}

		/// <summary>
		/// Part set for the selected areas, reusing the arm dialog and controller with the part-set
		/// control. This item is shown only below protocol 15.
		/// </summary>
		private void tsmiPartset_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (var armController = this.panelConnection.BeginControl<IControlPartSetArea>(panelIndex, selectedRows))
				{
					using (var armDlg = new AreaArmDlg(true))
					{
						using (new AreaArmController(armController, armDlg))
						{
							armDlg.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return;
		}

		/// <summary>
		/// Second part set, using the same dialog flow with the second part-set control. It is
		/// shown from protocol 15 up.
		/// </summary>
		private void tsmiPartset2_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (var armController = this.panelConnection.BeginControl<IControlSecondPartSetArea>(panelIndex, selectedRows))
				{
					using (var armDlg = new AreaArmDlg(true))
					{
						using (new AreaArmController(armController, armDlg))
						{
							armDlg.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return;
		}

		/// <summary>
		/// Only when connected: opens the output test control with a named access and builds the
		/// output list from the device descriptions before showing the test dialog.
		/// </summary>
		private void testOutputsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!isConected) return;
			try
			{
				using (var outputsControl = panelConnection.BeginControl<IControlOutputTest>(panelIndex, "UGP_LOGSACC"))
				{
					using (var dialog = new TestOutputDialog())
					{
						var outputsList = OutputTestController.PrepareListOfOutputs(statusDeviceDataList);
						using (new OutputTestController(outputsControl, dialog, outputsList))
						{
							dialog.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// This handler and the setup handlers below all open setup at the type currently shown.
		/// setupMenuItem_Click alone always opens at Areas.
		/// </summary>
		private void ToolStripMenuItem_Setup(object sender, EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem2_Click(object sender, EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem3_Click(object sender, System.EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem5_Click(object sender, EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void setupToolStripMenuItem4_Click(object sender, System.EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		/// <summary>
		/// Opens the confirm-alarms dialog for the selected rows. Dispose runs in reverse order of
		/// creation.
		/// </summary>
		private void confirmAlarmsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				int[] selectedRows = statusControl.GetSelectedRows();
				using (var confirmController = this.panelConnection.BeginControl<IControlConfirmPendingAlarms>(panelIndex, selectedRows))
				{
					using (var confirmDlg = new ConfirmAlarmsDlg())
					{
						using (new ConfirmAlarmsController(confirmController, confirmDlg))
						{
							confirmDlg.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void setupToolStripMenuItem6_Click(object sender, System.EventArgs e)
		{
			ShowSetup(this.selectedDeviceType);
		}

		private void userMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.ContextMenuFilter(sender);
		}

		/// <summary>
		/// Enable/Disable SMS Control to selected users
		/// </summary>
		/// <param name="users"></param>
		/// <param name="enable"></param>
		private void UserSmsControl(int[] users, bool enable)
		{
			try
			{
				// Each selected index is applied in turn. Array.ForEach stops at the first call
				// that throws, so users before it are already changed when the message appears.
				using (var control = this.panelConnection.BeginControl<IControlUser>(panelIndex, (int[])null))
				{
					Array.ForEach(users, index => control.SetSmsControl(index, enable));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void startSMSControlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSmsControl(statusControl.GetSelectedRows(), true);
		}

		private void stopSMSControlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSmsControl(statusControl.GetSelectedRows(), false);
		}

		/// <summary>
		/// Set SMS Reporting mode for selected users
		/// </summary>
		/// <param name="users"></param>
		/// <param name="mode"></param>
		private void UserSmsReporting(int[] users, int mode)
		{
			try
			{
				// Mode is applied to each selected user in order. The handlers below pass 0, 1 and
				// 2.
				using (var control = this.panelConnection.BeginControl<IControlUser>(panelIndex, (int[])null))
				{
					Array.ForEach(users, index => control.SetSmsReporting(index, mode));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void stopSMSReportingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSmsReporting(statusControl.GetSelectedRows(), 0);
		}

		/// <summary>
		/// Start SMS Reporting to selected users
		/// </summary>
		private void startSMSReportingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSmsReporting(statusControl.GetSelectedRows(), 1);
		}

		private void stopUntilNextSystemSetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSmsReporting(statusControl.GetSelectedRows(), 2);
		}

		/// <summary>
		/// Only the first selected row is used, and it also goes into the dialog title. With no
		/// selection, indexing throws and the message is shown.
		/// </summary>
		private void cantralStationTestCallToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				var rows = statusControl.GetSelectedRows();
				var deviceIndex = rows[0];

				using (var testControl = this.panelConnection.BeginControl<IControlTestCall>(panelIndex, (int[])null))
				{
					using (var dialog = new TestCallDialog(CultureResources.Format("TEST_CALL_TITLE", deviceIndex)))
					{
						using (new TestCallController(testControl, dialog, deviceIndex))
						{
							dialog.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Enables items tagged "any" when at least one row is selected and items tagged "only"
		/// when exactly one is selected; untagged items and other tags are left alone. Three
		/// selected rows, for example, enable "any" and disable "only". While disconnected the
		/// count stays 0, so both kinds are disabled.
		/// </summary>
		private void SetupMenuStrip(ContextMenuStrip menu)
		{
			// How many rows are selected
			int selectedRows = 0;
			if (isConected)
				selectedRows = (statusControl.GetSelectedRows() ?? new int[0]).Length;

			foreach (ToolStripItem item in menu.Items)
			{
				var tag = item.Tag;
				if (tag == null)
					continue;

				// Enable menu item if it is applicable (some menus have both only/any types of menu)
				// e.g. Test Call works only for single item, while Setup works for any number of items
				switch (tag.ToString())
				{
					case "any":
						item.Enabled = selectedRows > 0;
						break;

					case "only":
						item.Enabled = selectedRows == 1;
						break;
				}
			}
		}

		/// <summary>
		/// Handles all menus related to central station
		/// </summary>
		private void centralStationMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			SetupMenuStrip(centralStationMenuStrip);
		}

		/// <summary>
		/// Only when connected: opens the sensor check control with the isolate name, creates the
		/// state controller for the dialog and shows it modally.
		/// </summary>
		private void wirelessSensorsTestToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!isConected) return;
			try
			{
				using (var sensorsControl = panelConnection.BeginControl<ISensorStateCheck>(panelIndex, "UGP_ISOLATE"))
				{
					using (var dialog = new SensorStatusDialog())
					{
						new SensorStateController(sensorsControl, dialog, this.statusDeviceDataList);
						dialog.ShowDialog();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}

		/// <summary>
		/// Entry in the device combo. Its ToString supplies the shown name, and Id is cast to
		/// ATSDevices on selection.
		/// </summary>
		private class DeviceData
		{
			private int id;
			private string name;

			public DeviceData(int id, string name)
			{
				this.id = id;
				this.name = name;
			}

			public int Id
			{
				get { return id; }
			}

			public override string ToString()
			{
				return name;
			}
		}

		/// <summary>
		/// Entry in the filter method combo, pairing a method with its localized label.
		/// </summary>
		private class TextIdData
		{
			internal TextIdData(FilterMethods method, string text)
			{
				Method = method;
				Text = text;
			}

			internal string Text { get; private set; }

			internal FilterMethods Method { get; private set; }

			public override string ToString()
			{
				return Text;
			}
		}

		/// <summary>
		/// Wraps the named items on the filter toolbar. Every property looks its item up by name on
		/// each call, so these names must match the designer items. The constructor adds the
		/// location selector once.
		/// </summary>
		private class StatusFilterMgr
		{
			private const string LocationSelectorName = "LocationSelector";
			private readonly ToolStrip toolStrip;
			private readonly ToolStripCheckList locationControl = new ToolStripCheckList();

			public StatusFilterMgr(ToolStrip toolStrip)
			{
				this.toolStrip = toolStrip;
				AddLocationControl(locationControl);
			}

			public bool LocationControlVisible
			{
				// Indexing by name gives the selector added in the constructor.
				get { return toolStrip.Items[LocationSelectorName].Visible; }
				set { toolStrip.Items[LocationSelectorName].Visible = value; }
			}

			public ToolStripCheckList LocationControl
			{
				get { return locationControl; }
			}

			/// <summary>
			/// Null while the selector is hidden, which CalculateMinMax reads as no location
			/// filter. Otherwise it returns the items checked in the list hosted in the selector's
			/// first dropdown item.
			/// </summary>
			public LocationItemData[] Location
			{
				get
				{
					ToolStripSplitButton selector = toolStrip.Items[LocationSelectorName] as ToolStripSplitButton;
					if (!selector.Visible)
						return null;
					ToolStripControlHost host = selector.DropDownItems[0] as ToolStripControlHost;
					ToolStripCheckList checkList = host.Control as ToolStripCheckList;
					return checkList.GetSelectedItems;
				}
			}

			/// <summary>
			/// Method of the current filter combo item; the property needs a selected item.
			/// </summary>
			public FilterMethods FilterType
			{
				get
				{
					ToolStripComboBox comboBox = toolStrip.Items["filterMethod"] as ToolStripComboBox;
					return (comboBox.SelectedItem as TextIdData).Method;
				}
			}

			/// <summary>
			/// An empty box reads as null. Other text goes through Convert.ToInt32, which throws on
			/// text that is not a number or out of int range. Setting null empties the box.
			/// </summary>
			public int? To
			{
				get
				{
					ToolStripTextBox textBox = toolStrip.Items["toTextBox"] as ToolStripTextBox;
					if (textBox.Text.Equals(string.Empty))
						return null;
					return Convert.ToInt32(textBox.Text);
				}
				set
				{
					ToolStripTextBox textBox = toolStrip.Items["toTextBox"] as ToolStripTextBox;
					textBox.Text = value.HasValue ? value.ToString() : string.Empty;
				}
			}

			/// <summary>
			/// Same conversion rules as To, on the From box.
			/// </summary>
			public int? From
			{
				get
				{
					ToolStripTextBox textBox = toolStrip.Items["fromTextBox"] as ToolStripTextBox;
					if (textBox.Text.Equals(string.Empty))
						return null;
					return Convert.ToInt32(textBox.Text);
				}
				set
				{
					ToolStripTextBox textBox = toolStrip.Items["fromTextBox"] as ToolStripTextBox;
					textBox.Text = value.HasValue ? value.ToString() : string.Empty;
				}
			}

			/// <summary>
			/// Replaces the items and selects the first, which raises the combo's change handler.
			/// An empty list makes that selection throw.
			/// </summary>
			public void FillFilterMethodList(object[] list)
			{
				ToolStripComboBox comboBox = toolStrip.Items["filterMethod"] as ToolStripComboBox;
				comboBox.Items.Clear();
				comboBox.Items.AddRange(list);
				comboBox.SelectedIndex = 0;
			}

			/// <summary>
			/// Same as the method list: replaced, then index 0 selected, which raises
			/// deviceComboBox_SelectedIndexChanged.
			/// </summary>
			public void FillFilterDeviceList(List<DeviceData> list)
			{
				ToolStripComboBox comboBox = toolStrip.Items["deviceComboBox"] as ToolStripComboBox;
				comboBox.Items.Clear();
				comboBox.Items.AddRange(list.ToArray());
				comboBox.SelectedIndex = 0;
			}

			/// <summary>
			/// Toggles the method combo together with all range fields. filterMethodChanged enables
			/// both first and then disables the range fields for All and Configured.
			/// </summary>
			public void EnableFilterMethodSelector(bool enable)
			{
				ToolStripComboBox comboBox = toolStrip.Items["filterMethod"] as ToolStripComboBox;
				comboBox.Enabled = enable;
				EnableFilteringToolStripItems(enable);
			}

			/// <summary>
			/// Disabling also clears the From and To text. The location selector and start button
			/// are set only when the toolbar holds them.
			/// </summary>
			public void EnableFilteringToolStripItems(bool enable)
			{
				ToolStripItem item = toolStrip.Items["fromTextBox"];
				item.Enabled = enable;
				if (!enable)
					item.Text = string.Empty;

				item = toolStrip.Items["toTextBox"];
				item.Enabled = enable;
				if (!enable)
					item.Text = string.Empty;

				item = toolStrip.Items[LocationSelectorName];
				if (item != null)
					item.Enabled = enable;

				item = toolStrip.Items["startFiltrtingBtn"];
				if (item != null)
					item.Enabled = enable;
			}

			public void SetDefaultSettings()
			{
				SelectDevice(0);
				SelectFilterMethod(0);
				EnableFilteringToolStripItems(false);
			}

			/// <summary>
			/// An index past the item count leaves the selection as it is.
			/// </summary>
			private void SelectDevice(int index)
			{
				ToolStripComboBox comboBox = toolStrip.Items["deviceComboBox"] as ToolStripComboBox;
				if (index >= comboBox.Items.Count)
					return;
				comboBox.SelectedIndex = index;
			}

			private void SelectFilterMethod(int index)
			{
				ToolStripComboBox comboBox = toolStrip.Items["filterMethod"] as ToolStripComboBox;
				if (index >= comboBox.Items.Count)
					return;
				comboBox.SelectedIndex = index;
			}

			/// <summary>
			/// Hosts the check list in a split button inserted just before the toolbar's last item.
			/// When an item with this name already exists (case-insensitive), it is returned and
			/// nothing is added.
			/// </summary>
			private ToolStripItem AddLocationControl(UserControl control)
			{
				ToolStripItem existing = GetItem(LocationSelectorName);
				if (existing != null)
					return existing;

				ToolStripControlHost host = new ToolStripControlHost(control);
				ToolStripSplitButton selector = new ToolStripSplitButton();
				selector.Name = LocationSelectorName;
				selector.DisplayStyle = ToolStripItemDisplayStyle.Text;
				selector.Text = CultureResources.GetString("LOCATION");
				selector.DropDownItems.Add(host);
				toolStrip.Items.Insert(toolStrip.Items.Count - 1, selector);
				return selector;
			}

			/// <summary>
			/// Case-insensitive name search. It returns null when no item matches.
			/// </summary>
			private ToolStripItem GetItem(string name)
			{
				foreach (ToolStripItem item in toolStrip.Items)
				{
					if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return item;
				}
				return null;
			}
		}

		/// <summary>
		/// Values differ from the combo order, which is Configured, Selected, All. None is never
		/// offered in the combo; it is set in code for the log type.
		/// </summary>
		private enum FilterMethods
		{
			All = 0,
			Selected = 1,
			Configured = 2,
			None = 3,
		}
	}
}
