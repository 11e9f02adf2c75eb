/*
 * Starts and stops a PC connection of the panel, named by its connection id. Each call sends one
 * "createCC.PCC" function and turns the reply into a bool. The private constructor leaves
 * Activator as the factory.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Starting and stopping a PC connection of the panel on the "createCC.PCC" object.
	/// </summary>
	internal class ControlRemotePCConnection : ControlGeneric, IControlRemotePCConnection
	{
		private ControlRemotePCConnection(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.PCC")
		{
		}

		/// <summary>
		/// The connection id goes to the panel as the argument of the object method.
		/// </summary>
		bool IControlRemotePCConnection.StartPCConnection(short connectionId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.PCC_START", connectionId));
		}

		bool IControlRemotePCConnection.StopPCConnection(short connectionId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.PCC_STOP", connectionId));
		}

		internal static IControlRemotePCConnection Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlRemotePCConnection(session, areas);
		}
	}
}
