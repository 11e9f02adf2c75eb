using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Isolation of a device on the "createCC.DEVICE" object; the device is named by its class
	/// (event source type) and its index.
	/// </summary>
	internal class ControlDevice : ControlGeneric, IControlDevice
	{
		private ControlDevice(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.DEVICE")
		{
		}

		bool IControlDevice.Isolate(short deviceClassId, short deviceId)
		{
			return ReturnBool(Send(CreateDeviceMessage("fnCC.DEVICE_ISOLATE", deviceClassId, deviceId), true));
		}

		bool IControlDevice.UnIsolate(short deviceClassId, short deviceId)
		{
			return ReturnBool(Send(CreateDeviceMessage("fnCC.DEVICE_UNISOLATE", deviceClassId, deviceId), true));
		}

		private IMessage CreateDeviceMessage(string functionId, short deviceClassId, short deviceId)
		{
			var command = CreateMessage(functionId);
			command.SetProperty("classID", 0, (int) deviceClassId);
			command.SetProperty("objectID", 0, (int) deviceId);
			return command;
		}

		internal static IControlDevice Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlDevice(session, areas);
		}
	}
}
