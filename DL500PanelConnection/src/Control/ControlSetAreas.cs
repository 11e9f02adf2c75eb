/*
 * One class serves all three set modes. Each instance knows its mode only through the object name
 * it was built with, which fixes both the panel object and the prefix of every function it sends.
 * The caller sets the areas, reads faults, active and inhibited events, inhibits some of them by
 * event id, or forces the set. Which interface an instance is handed depends on the factory used.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Setting of areas, in one of three modes: full set ("createCC.A_FULLSET"), part set
	/// ("createCC.A_PARTSET") and second part set ("createCC.A_PARTSET2"). The functions of each
	/// mode are named after its object, e.g. "fnCC.A_FULLSET_SET".
	/// </summary>
	internal class ControlSetAreas : ControlGeneric, IControlFullSetArea, IControlPartSetArea, IControlSecondPartSetArea
	{
		/// <summary>
		/// This is the function prefix of the mode, ending in an underscore. For "A_PARTSET2",
		/// adding "GETFAULT" gives "fnCC.A_PARTSET2_GETFAULT".
		/// </summary>
		private readonly string function;

		private ControlSetAreas(CommandAndControlSession session, int[] areas, string objectName) : base(session, areas, "createCC." + objectName)
		{
			this.function = "fnCC." + objectName + "_";
		}

		bool IControlSetArea.SetAreas()
		{
			return ReturnBool(InvokeMethod(this.function + "SET"));
		}

		ControlAreaAlarm IControlSetArea.GetFault(bool getFirst)
		{
			// As in the other readers, getFirst is negated before sending, so true sends false.
			return ReturnControlAreaAlarm(InvokeMethod(this.function + "GETFAULT", !getFirst));
		}

		ControlAreaAlarm IControlSetArea.GetActive(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod(this.function + "GETACTIVE", !getFirst));
		}

		ControlAreaAlarm IControlSetArea.GetInhibited(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod(this.function + "GETINHIBITED", !getFirst));
		}

		bool IControlSetArea.InhibitFault(short eventId)
		{
			return ReturnBool(InvokeObjectMethod(this.function + "INHIBITFAULT", eventId));
		}

		bool IControlSetArea.InhibitActive(short eventId)
		{
			return ReturnBool(InvokeObjectMethod(this.function + "INHIBITACTIVE", eventId));
		}

		bool IControlSetArea.ForcedSetAreas()
		{
			return ReturnBool(InvokeMethod(this.function + "FORCEDSET"));
		}

		/// <summary>
		/// The three factories differ only in the object name they pass. Each returns the same
		/// class typed as the interface of its mode.
		/// </summary>
		internal static IControlFullSetArea ActivatorFullSet(CommandAndControlSession session, int[] areas)
		{
			return new ControlSetAreas(session, areas, "A_FULLSET");
		}

		internal static IControlPartSetArea ActivatorPartSet(CommandAndControlSession session, int[] areas)
		{
			return new ControlSetAreas(session, areas, "A_PARTSET");
		}

		internal static IControlSecondPartSetArea ActivatorPartSet2(CommandAndControlSession session, int[] areas)
		{
			return new ControlSetAreas(session, areas, "A_PARTSET2");
		}
	}
}
