/*
 * Reads the signal level of each wireless sensor on one DGP. ReadSensorsState opens the DGP and
 * asks for its version. Only for the listed advanced wireless models does it request their status
 * and turn 32 signal-level slots into captioned entries keyed 1 to 32. Any exception is swallowed,
 * so the caller gets an empty or partly filled dictionary instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DL500.Api;
using Ace;
using Ace.Ats;
using DL500.Utilities;
using DL500.Config;

namespace DL500.Panel.Connection.Control
{
	internal class SensorStateCheck : ISensorStateCheck
	{
		private static readonly string[] AdvancedWirelessDgpDevices = { "ATS1234", "ATS1235" };

		private readonly IMessageFactory messageFactory = Protocols.GetAts4000Factory();
		private readonly IMessage versionRequest;
		private readonly CommandAndControlSession session;

		private SensorStateCheck(CommandAndControlSession session, int[] areas)
		{
			this.session = session;
			versionRequest = messageFactory.CreateMessage("version:request-unit");
		}

		public IDictionary<int, WirelessSensorData> ReadSensorsState(int dgpIndex)
		{
			var result = new Dictionary<int, WirelessSensorData>();
			var dgp = session.Panel.CreateDgpDevice(dgpIndex);
			try
			{
				string version = GetVersion(dgp);
				// A null version, which GetVersion returns for a reply of another kind, makes
				// IsKnown throw; the catch below then leaves the result empty.
				if (IsKnown(version, AdvancedWirelessDgpDevices))
					LoadAdvancedWirelessDgpStatus(dgp, result);
			}
			catch (Exception)
			{
				//ignore
			}
			return result;
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal static ISensorStateCheck Activator(CommandAndControlSession session, int[] areas)
		{
			return new SensorStateCheck(session, areas);
		}

		protected internal void Dispose(bool explicitDispose)
		{ }

		private static bool IsKnown(string version, params string[] recognized)
		{
			// Matches by prefix, so any version string that begins with a listed model name
			// counts.
			foreach (string dgp in recognized)
				if (version.StartsWith(dgp))
					return true;
			return false;
		}

		private static IMessage Send(AtsDgpDevice device, IMessage message, TimeSpan timeout)
		{
			// Only DeviceOffline faults are retried. attempt is counted before EndSend, so a DGP
			// that stays offline gets six sends, with a 1 s wait after each of the first five
			// faults, and the sixth fault is rethrown. Other faults are rethrown at once.
			int attempt = 0;
			while (true)
			{
				var asyncResult = device.BeginSend(message, (int)timeout.TotalMilliseconds, 0, null, null);
				try
				{
					attempt++;
					return device.EndSend(asyncResult);
				}
				catch (AtsFaultException exception)
				{
					if (exception.Code != (int)AtsFaultCode.DeviceOffline || attempt > 5)
						throw;
					Thread.Sleep(1000);
				}
			}
		}

		private void LoadAdvancedWirelessDgpStatus(AtsDgpDevice device, IDictionary<int, WirelessSensorData> result)
		{
			var request = messageFactory.CreateMessage("advanced-wireless-dgp-status:request");
			var response = Send(device, request, TimeSpan.FromSeconds(5));

			// A reply of another kind leaves the dictionary empty.
			if (!"advanced-wireless-dgp-status:response".Equals(response.Info.Id))
				return;

			for (int index = 1; index <= 32; index++)
			{
				string propertyName = "signal-level." + index;
				int signalLevel = (int)response.GetProperty(propertyName, 0, typeof(int));
				// A level of 0 gives a null RSSI; any other level is negated, so a level of 70
				// gives -70.
				var sensor = new WirelessSensorData
				{
					Caption = String.Format("{0}-{1}.{2}", CultureResources.GetString("DGP_NAME"), device.Address, index),
					RSSI = signalLevel == 0 ? null : (int?)-signalLevel
				};
				result.Add(index, sensor);
			}
		}

		private string GetVersion(AtsDgpDevice dgp)
		{
			var response = Send(dgp, versionRequest, TimeSpan.FromSeconds(5));
			if (!"version:response".Equals(response.Info.Id))
				return null;
			return (string)response.GetProperty("char", 0, typeof(string));
		}
	}
}
