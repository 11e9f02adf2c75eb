/*
 * Drives the panel's walk-test object for the given areas. Each of the three list readers returns
 * one entry per call: getFirst true sends next false, which starts the list again, and a null
 * result means the list has ended. StartWalk returns the panel's success flag.
 */
using System;
using DL500.Api;
using Ace;
using Ace.Ats;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	internal class ControlWalkTest : ControlGeneric, IControlWalkTest
	{
		private ControlWalkTest(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.A_WALKTST")
		{
		}

		ControlAreaAlarm IControlWalkTest.GetWalkList(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_WALKTST_GETLIST", !getFirst));
		}

		ControlAreaAlarm IControlWalkTest.GetWalkEvent(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_WALKTST_GETEV", !getFirst));
		}

		ControlAreaAlarm IControlWalkTest.GetWalkResult(bool getFirst)
		{
			return ReturnControlAreaAlarm(InvokeMethod("fnCC.A_WALKTST_GETRES", !getFirst));
		}

		bool IControlWalkTest.StartWalk()
		{
			return ReturnBool(InvokeMethod("fnCC.A_WALKTST_START"));
		}

		internal static IControlWalkTest Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlWalkTest(session, areas);
		}
	}
}
