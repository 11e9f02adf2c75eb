/*
 * Keeps an observer informed of a panel's system, panel, calendar and selected device statuses,
 * and hands out control objects for areas the logged-in user is privileged for. Login fetches one
 * privileges reply per area index and reads the panel clock. After that, msgCOS.ALL change events
 * set per-category flags and wake the background thread, and Refresh consumes each flag and
 * re-reads only the matching status programs. RequestStatus chooses one device type and a set of
 * indexes, whose replies are cached in deviceStatuses under its own lock. The current deviceType
 * acts as a generation check, so a pass for a superseded selection stops early. msg.MONITOR events
 * are forwarded to the observer as live log entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ace;
using Ace.Ats;
using DL500.Panel.Connection.Common;
using DL500.Panel.Connection.Control;
using DL500.Panel.Connection.Events;
using DL500.Utilities;

namespace DL500.Panel.Connection
{
	class CommandAndControlSession : BackgroundSession
	{
		/// <summary>
		/// Maps each supported control interface to the activator that BeginControl invokes. A type
		/// not listed here throws NotSupportedException.
		/// </summary>
		private static readonly IDictionary<Type, ControlActivator> controlSessionMap = LoadControlSessionMap();
		/// <summary>
		/// Message identifiers for one device category: the flag name inside msgCOS.ALL, the
		/// program returning a changed-object bitset (null when the category has none), and the
		/// program returning one object's status.
		/// </summary>
		private struct StatusProgram
		{
			internal readonly string GlobalName;
			internal readonly string ListCos;
			internal readonly string GetStatus;

			internal StatusProgram(string globalName, string listCos, string getStatus)
			{
				this.GlobalName = globalName;
				this.ListCos = listCos;
				this.GetStatus = getStatus;
			}
		}
		private static readonly IDictionary<int, StatusProgram> statusProgram = LoadStatusProgram();
		
		private readonly IMessage[] privileges;
		private readonly AtomicBool updateSystem = new AtomicBool(true);
		private readonly AtomicBool updatePanel = new AtomicBool(true);
		private readonly AtomicBool updateCalendar = new AtomicBool(false);
		
		private readonly AtomicBool updateStatus = new AtomicBool(false);
		/// <summary>
		/// Keys are the indexes requested through RequestStatus. A null value means the status has
		/// not been fetched yet.
		/// </summary>
		private readonly Dictionary<int, IMessage> deviceStatuses = new Dictionary<int, IMessage>();
		/// <summary>
		/// -1 is not a key of statusProgram, so no device type is tracked until RequestStatus runs.
		/// </summary>
		private int deviceType = -1;
		
		internal CommandAndControlSession(PanelConnection panelConnection, DL500.Api.IPanelStatusObserver observer, IDisposable connectionToken)
			: base(panelConnection, observer, connectionToken)
		{
			int maximumAreaIndex = (int) panelConnection.CreateMessage("is.Alive").Factory.GetProperty("maximum-area-index", 0, typeof(int));
			int? protocol = panelConnection.Info.PanelVersion.Protocol;
			// Calendar status is read only for protocol 15 or later. An unknown protocol leaves
			// the flag false.
			this.updateCalendar.Value = (protocol.GetValueOrDefault() >= 15) & protocol.HasValue;
			// Sized maximum-area-index + 1 so that index 0 has a slot alongside areas 1..maximum.
			// For example, a maximum of 4 gives 5 entries.
			this.privileges = new IMessage[maximumAreaIndex+1];
		}
		
		internal void RequestStatus(int deviceType, int[] indexes)
		{
			lock (deviceStatuses) {
				this.updateSystem.Value = true;
				this.updatePanel.Value = true;
				// A lifted comparison on a nullable protocol yields false when the protocol is
				// unknown, matching the constructor.
				this.updateCalendar.Value = Panel.Info.PanelVersion.Protocol >= 15;
				
				this.updateStatus.Value = true;
				this.deviceStatuses.Clear();
				this.deviceType = deviceType;
				
				// A duplicate index makes Add throw ArgumentException before Update is called.
				foreach (int index in indexes)
					this.deviceStatuses.Add(index, null);
				
				Update();
			}
		}
		
		internal T BeginControl<T>(params int[] areas)
			where T: DL500.Api.IPanelControl
		{
			if (!controlSessionMap.ContainsKey(typeof(T)))
				throw new NotSupportedException();
			
			return (T)controlSessionMap[typeof(T)](this, areas);
		}

		internal T BeginControl<T>(params string[] privileges)
			where T: DL500.Api.IPanelControl
		{
			// Privilege names are resolved to area indexes through the replies stored by Login, so
			// this relies on Login having completed.
			return BeginControl<T>(GetAreasByPrivileges(privileges));
		}
		#region Thread
		private static IDictionary<Type, ControlActivator> LoadControlSessionMap ()
		{
			return new Dictionary<Type, ControlActivator>() {
				{ typeof(IControlFullSetArea),				ControlSetAreas.ActivatorFullSet },
				{ typeof(IControlPartSetArea),				ControlSetAreas.ActivatorPartSet },
				{ typeof(IControlSecondPartSetArea),		ControlSetAreas.ActivatorPartSet2 },
				{ typeof(IControlWalkTest),					ControlWalkTest.Activator },
				{ typeof(IControlUnsetArea),				ControlUnsetArea.Activator },
				{ typeof(IControlConfirmPendingAlarms),		ControlConfirmPendingAlarms.Activator },
				{ typeof(IControlZone),						ControlZone.Activator },
				{ typeof(IControlDevice),					ControlDevice.Activator },
				{ typeof(IControlOutputTrigger),			ControlOutputTrigger.Activator },
				{ typeof(IControlEngineerReset),			ControlEngineerReset.Activator },
				{ typeof(IControlChangeDateTime),			ControlChangeDateTime.Activator },
				{ typeof(IControlRemotePCConnection),		ControlRemotePCConnection.Activator },
				{ typeof(IControlOutputTest),				ControlOutputTest.Activator },
				{ typeof(IControlUser),						ControlUser.Activator },
				{ typeof(IControlTestCall),					ControlTestCall.Activator },
				{ typeof(ISynchronizationRequiredCheck),	SynchronizationRequiredCheck.Activator },
				{ typeof(IUserInfo),						UserInfo.Activator },
				{ typeof(IMonitorControl),					MonitorControl.Activator },
				{ typeof(ISensorStateCheck),				SensorStateCheck.Activator },
			};
		}
		
		private static IDictionary<int, StatusProgram> LoadStatusProgram()
		{
			return new Dictionary<int, StatusProgram>() {
				{ (int) ATSDevices.PanelDev,		new StatusProgram("APPOBJ_DGP0",	null,		"getSTAT.DGP0") },		// system
				{ (int) ATSDevices.SystemDev,		new StatusProgram("APPOBJ_SYS",		null,		"getSTAT.SYS") },		// SYS
				{ (int) ATSDevices.CalendarDev,		new StatusProgram("APPOBJ_SCHDL_CAL",null,		"getSTAT.SCAL") },		// Schedule calendar
				
				{ (int) ATSDevices.ZonesDev,		new StatusProgram("APPOBJ_ZN",		"getCOS.ZONE",	"getSTAT.ZONE") },		// zone
				{ (int) ATSDevices.AreasDev,		new StatusProgram("APPOBJ_AREA",	"getCOS.AREA",	"getSTAT.AREA") },		// Area
				{ (int) ATSDevices.RasDev,			new StatusProgram("APPOBJ_RAS",		"getCOS.RAS",	"getSTAT.RAS") },		// ras
				{ (int) ATSDevices.DgpDev,			new StatusProgram("APPOBJ_DGP",		"getCOS.DGP",	"getSTAT.DGP") },		// dgp
				{ (int) ATSDevices.UserDev,			new StatusProgram("APPOBJ_USER",	"getCOS.USER",	"getSTAT.USER") },		// user
				{ (int) ATSDevices.OutputDev,		new StatusProgram("APPOBJ_OUT",		"getCOS.OUT",	"getSTAT.OUT") },		// output
				{ (int) ATSDevices.FilterDev,		new StatusProgram("APPOBJ_CEVFLT",	"getCOS.FILTER","getSTAT.FILTER") },	// cev filter
				{ (int) ATSDevices.UserGrpDev,		new StatusProgram("APPOBJ_UG",		"getCOS.UG",	"getSTAT.UG") },		// user group
				{ (int) ATSDevices.CSDev,			new StatusProgram("APPOBJ_CS",		"getCOS.CS",	"getSTAT.CS") },		// cs
				{ (int) ATSDevices.PCConnDev,		new StatusProgram("APPOBJ_PCC",		"getCOS.PCC",	"getSTAT.PCC") },		// pcc
				{ (int) ATSDevices.TriggerDev,		new StatusProgram("APPOBJ_TRIGG",	"getCOS.TRIGG",	"getSTAT.TRIGG") },		// trigger
				{ (int) ATSDevices.ExceptionDev,	new StatusProgram("APPOBJ_SCHDL_EXC","getCOS.EXCP",	"getSTAT.EXCP") },		// schedule exception
				{ (int) ATSDevices.FobDev,			new StatusProgram("APPOBJ_FOB",		"getCOS.FOB",	"getSTAT.FOB") },		// fob
			};
		}
		
		private int[] GetAreasByPrivileges(params string[] privileges)
		{
			// An area qualifies when any one of the named privilege properties is true in its
			// reply. An empty privilege list therefore matches nothing.
			Predicate<IMessage> predicate = delegate(IMessage message) {
				foreach (string privilege in privileges)
					if ((bool) message.GetProperty(privilege, 0, typeof(bool)))
						return true;
				return false;
			};
			
			List<int> list = new List<int>();

			// The scan starts at area 1. Example: with five entries where only areas 2 and 4 grant
			// a privilege, the result is [2, 4].
			int index = Array.FindIndex(this.privileges, 1, predicate);
			while ((index != -1) && (index < this.privileges.Length)) {
				list.Add(index);
				index = Array.FindIndex(this.privileges, index + 1, predicate);
			}
			
			// When no numbered area qualifies but entry 0 does, an empty array is returned instead
			// of throwing. Entry 0 is consulted only when the list is empty.
			if ((list.Count == 0) && !predicate(this.privileges[0]))
				throw new UnauthorizedAccessException();
			
			return list.ToArray();
		}

		protected internal override void Setup()
		{
		}

		protected internal override void Login()
		{
			// user log in
			Panel.Login(UserAction.CommandAndControl, "CONTROL_NO_ACCESS");

			// get privileges
			for (int i = 0; i < this.privileges.Length; i++) {
				// One request per area index, from 0 through maximum-area-index inclusive, filling
				// the array in order.
				IMessage get = Panel.CreateMessage("get.privileges");
				get.SetProperty("areaID", 0, i);
				IMessage message = Panel.EndSend(Panel.BeginSend(get), new string[0]);
				this.privileges[i] = message;
			}

			LoadDateTime();
		}
		
		private void LoadDateTime()
		{
			var utcNow = DateTime.Now.ToUniversalTime();
			IMessage message = Panel.EndSend(Panel.BeginSend(Panel.CreateMessage("get.timedate")), new string[0]);
			var rtt = DateTime.Now.ToUniversalTime() - utcNow;
			// Assumes the panel read its clock halfway through the round trip. Example: a request
			// at 12:00:00.000 and a reply at 12:00:00.400 give an estimate of 12:00:00.200.
			var utcPanel = utcNow + TimeSpan.FromMilliseconds(rtt.TotalMilliseconds / 2);
			
			DateTime panel = EventLogUtils.DecodeDateTime((long) message.GetProperty("timeStamp", 0, typeof(long)));
			// The offset of the panel's clock from that UTC estimate. A panel showing 13:00:00.200
			// in the example gives +1 hour.
			TimeSpan offset = panel - utcPanel;
			AtsTimeZoneInfo atsTimeZone = Panel.TimeZone;
			// Both daylight months are passed one lower than the time zone holds them; the week
			// values and Utc are passed unchanged.
			Observer.UpdateTime(offset, atsTimeZone.StartDaylightMonth-1, atsTimeZone.StartDaylightWeek, atsTimeZone.EndDaylightMonth-1, atsTimeZone.EndDaylightWeek, atsTimeZone.Utc);
		}
		
		protected internal override void Cleanup()
		{
			// The calendar flag is not reset here, and deviceType keeps its last value.
			this.updateSystem.Value = false;
			this.updatePanel.Value = false;
			this.updateStatus.Value = false;
			
			lock (this.deviceStatuses) {
				this.deviceStatuses.Clear();
			}
		}
		
		protected internal override void Refresh()
		{
			// Each flag is cleared before its request is sent, so a change event arriving during
			// the request sets it again and causes another pass.
			if (this.updateSystem.GetAndSet(false)) {
				IMessage message = RefreshSystemStatus((int) ATSDevices.SystemDev, "getSTAT.SYS");
				// A panel clock change reported in the system status triggers a fresh offset
				// measurement.
				bool timeChanged = (bool) message.GetProperty("SYSEV_TIMECHG", 0, typeof(bool));
				if (timeChanged)
					LoadDateTime();
			}
			
			if (this.updatePanel.GetAndSet(false))
				RefreshSystemStatus((int) ATSDevices.PanelDev, "getSTAT.DGP0");
			
			if (this.updateCalendar.GetAndSet(false))
				RefreshSystemStatus((int) ATSDevices.CalendarDev, "getSTAT.SCAL");
			
			if (this.updateStatus.GetAndSet(false))
				RefreshDevicesStatus();
		}
		
		protected internal override bool Received(IMessage eventMessage)
		{
			// Only these two event ids are handled; any other event returns false.
			switch (eventMessage.Info.Id) {
				case "msgCOS.ALL":
					return RefreshStatus(eventMessage);
				case "msg.MONITOR":
					return LogLiveView(eventMessage);
			}
			return false;
		}
		
		private bool RefreshStatus(IMessage eventMessage)
		{
			bool update = false;
			if ((bool) eventMessage.GetProperty("APPOBJ_SYS", 0, typeof(bool)))
				update |= !this.updateSystem.GetAndSet(true);
			if ((bool) eventMessage.GetProperty("APPOBJ_DGP0", 0, typeof(bool)))
				update |= !this.updatePanel.GetAndSet(true);
			// Panels without calendar support leave this property unsupported, and reading it
			// unconditionally is avoided.
			if (eventMessage.GetPropertyStatus("APPOBJ_SCHDL_CAL", 0) != PropertyStatus.Unsupported)
			{
				if ((bool) eventMessage.GetProperty("APPOBJ_SCHDL_CAL", 0, typeof(bool)))
					update |= !this.updateCalendar.GetAndSet(true);
			}
			
			// Device changes are ignored until RequestStatus has chosen a device type.
			int index = this.deviceType;
			if (statusProgram.ContainsKey(index)) {
				if ((bool) eventMessage.GetProperty(statusProgram[index].GlobalName, 0, typeof(bool)))
					update |= !this.updateStatus.GetAndSet(true);
			}
			
			if (update)
				Update();
			
			return true;
		}
		
		private bool LogLiveView(IMessage eventMessage)
		{
			DateTime timestamp		= EventLogUtils.DecodeDateTime((long) eventMessage.GetProperty("timeStamp", 0, typeof(long)));
			int uniqueId			= (int) eventMessage.GetProperty("unique_id", 0, typeof(int));
			int type				= (int) eventMessage.GetProperty("logType", 0, typeof(int));
			int eventId				= (int) eventMessage.GetProperty("event_ID", 0, typeof(int));
			int source				= (int) eventMessage.GetProperty("event_source", 0, typeof(int));
			int sourceId			= (int) eventMessage.GetProperty("source_ID", 0, typeof(int));
			string info				= (string) eventMessage.GetProperty("event_text", 0, typeof(string));
			// A nullable cast, so a missing area value stays null instead of failing.
			int? area				= (int?) eventMessage.GetProperty("Area", 0, typeof(int));
			long? details			= LogEventsReader.GetEventLogDetails(eventMessage);
			
			// Delivered synchronously; a false result also comes back when the observer throws.
			return Observer.LogEvent(timestamp, uniqueId, type, eventId, source, sourceId, info, area, details);
		}
		
		private IMessage RefreshSystemStatus(int deviceType, string messageId)
		{
			// Checking before and after the round trip keeps a stopped session from sending a
			// request or reporting its reply.
			CheckCancelled();
			IMessage get = Panel.CreateMessage(messageId);
			get.SetProperty("objectID", 0, 1);
			IMessage message = Panel.EndSend(Panel.BeginSend(get), new string[0]);
			CheckCancelled();
			// System-level objects are requested as objectID 1 but reported to the observer as
			// index 0.
			Observer.UpdateDeviceFlags(deviceType, 0, new MessageFlagsDictionary(message));
			return message;
		}

		#region Devices
		private void RefreshDevicesStatus()
		{
			CheckCancelled();

			// get current state
			List<int> list = null;
			int currentType = 0;
			// Type and keys are copied under the lock so that the network calls below run unlocked
			// and RequestStatus is never blocked by them.
			lock (this.deviceStatuses) {
				currentType = this.deviceType;
				list = new List<int>(this.deviceStatuses.Keys);
			}
			if (!statusProgram.ContainsKey(currentType))
				return;
			
			// request status of the selected devices
			if (list.Count > 0) {
				// Bit N-1 stands for object index N. Example: a bitset byte of 0x05 sets bits 0
				// and 2, which marks objects 1 and 3 as changed.
				BitArray array = new BitArray(list.Count, false);
				string listProgram = statusProgram[currentType].ListCos;
				if (listProgram != null) {
					IMessage get = Panel.CreateMessage(listProgram);
					IMessage message = Panel.EndSend(Panel.BeginSend(get), new string[0]);
					array = new BitArray((byte[]) message.GetProperty("bitSet", 0, typeof(byte[])));
				}
				else
					array[0] = true;

				foreach (int index in list) {
					CheckCancelled();
					
					// An unchanged object is re-read only if it has no cached reply. A changed one
					// is always re-read.
					if (!array.Get(index-1)) {
						lock (this.deviceStatuses) {
							// A new RequestStatus during the pass abandons it; the updateStatus
							// flag that RequestStatus set schedules a pass for the new selection.
							if (currentType != this.deviceType)
								return;

							if (!this.deviceStatuses.ContainsKey(index))
								continue;
							if (this.deviceStatuses[index] != null)
								continue;
						}
					}
				
					IMessage get = Panel.CreateMessage(statusProgram[currentType].GetStatus);
					get.SetProperty("objectID", 0, index);
					try {
						IMessage message = Panel.EndSend(Panel.BeginSend(get), new string[0]);
						
						lock (this.deviceStatuses) {
							if (currentType != this.deviceType)
								return;

							// The reply is dropped if the index was removed while the request was
							// in flight.
							if (!this.deviceStatuses.ContainsKey(index))
								continue;
							
							this.deviceStatuses[index] = message;
						}
						
						// Reported outside the lock so that the observer call cannot hold up
						// RequestStatus.
						Observer.UpdateDeviceFlags(currentType, index, new MessageFlagsDictionary(message));
					}
					catch (AtsFaultException exception) {
						// Faults 2 and 3 remove the index, so it is not requested again until the
						// next RequestStatus. Any other fault propagates out of Refresh.
						switch (exception.Code) {
							case 2:		// InvalidInserted
							case 3:		// InvalidSupported
								lock (this.deviceStatuses) {
									if (currentType != this.deviceType)
										return;
									this.deviceStatuses.Remove(index);
								}
								break;
							default:
								throw;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads one object of the given type; deviceType must be a key of statusProgram. A changed
		/// selection surfaces as OperationCanceledException, and only fault 2 removes the index.
		/// </summary>
		private void UpdateDeviceStatus(int deviceType, int index)
		{
			IMessage get = Panel.CreateMessage(statusProgram[deviceType].GetStatus);
			get.SetProperty("objectID", 0, index);
			try {
				IMessage message = Panel.EndSend(Panel.BeginSend(get), new string[0]);
				
				lock (this.deviceStatuses) {
					if (deviceType != this.deviceType)
						throw new OperationCanceledException();

					if (!this.deviceStatuses.ContainsKey(index))
						return;
					
					this.deviceStatuses[index] = message;
				}
				
				Observer.UpdateDeviceFlags(deviceType, index, new MessageFlagsDictionary(message));
			}
			catch (AtsFaultException exception) {
				switch (exception.Code) {
					case 2:		// InvalidInserted
						lock (this.deviceStatuses) {
							if (deviceType != this.deviceType)
								throw new OperationCanceledException();
							this.deviceStatuses.Remove(index);
						}
						break;
					default:
						throw;
				}
			}
		}
		#endregion
		#endregion
	}
}
