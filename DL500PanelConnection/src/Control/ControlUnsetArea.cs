/*
 * Unsets areas through the "createCC.A_UNSET" object. Alarms and faults are read one by one with a
 * first or next flag and confirmed by event id, and Skip sends its own function without a result.
 * Each method sends one named panel function. Activator is the factory.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Unsetting of areas on the "createCC.A_UNSET" object: alarms and faults met on the way are
	/// listed and confirmed by event id.
	/// </summary>
	internal class ControlUnsetArea : ControlGeneric, IControlUnsetArea
	{
		private ControlUnsetArea(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.A_UNSET")
		{
		}

		bool IControlUnsetArea.UnsetAreas()
		{
			return ReturnBool(InvokeMethod("fnCC.A_UNSET_UNSET"));
		}

		ControlAreaAlarm IControlUnsetArea.GetAlarm(bool getFirst)
		{
			// getFirst is negated before it is sent, so getFirst=true sends false. GetFault below
			// does the same.
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_UNSET_GETALARM", !getFirst));
		}

		bool IControlUnsetArea.ConfirmAlarm(short eventId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.A_UNSET_CNFALARM", eventId));
		}

		ControlAreaAlarm IControlUnsetArea.GetFault(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_UNSET_GETFAULT", !getFirst));
		}

		bool IControlUnsetArea.ConfirmFault(short eventId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.A_UNSET_CNFFAULT", eventId));
		}

		void IControlUnsetArea.Skip()
		{
			// The reply of the skip function is discarded, so the caller gets no success flag.
			InvokeMethod("fnCC.A_UNSET_SKIP");
		}

		internal static IControlUnsetArea Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlUnsetArea(session, areas);
		}
	}
}
