/*
 * Wraps three panel functions of the "createCC.A_CNFALARM" object behind
 * IControlConfirmPendingAlarms: one starts the confirmation, one steps through the pending alarms
 * and one confirms an alarm by its event id. The constructor is private, so the static Activator
 * is the only way to create an instance.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Confirmation of the pending alarms of the areas on the "createCC.A_CNFALARM" object.
	/// </summary>
	internal class ControlConfirmPendingAlarms : ControlGeneric, IControlConfirmPendingAlarms
	{
		private ControlConfirmPendingAlarms(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.A_CNFALARM")
		{
		}

		bool IControlConfirmPendingAlarms.StartConfirm()
		{
			return ReturnBool(InvokeMethod("fnCC.A_CNFALARM_START"));
		}

		ControlAreaAlarm IControlConfirmPendingAlarms.GetAlarm(bool getFirst)
		{
			// The flag is negated before it goes to the panel, so getFirst=true sends false and
			// getFirst=false sends true.
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_CNFALARM_GETALARM", !getFirst));
		}

		bool IControlConfirmPendingAlarms.ConfirmAlarm(short eventId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.A_CNFALARM_CNFALARM", eventId));
		}

		internal static IControlConfirmPendingAlarms Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlConfirmPendingAlarms(session, areas);
		}
	}
}
