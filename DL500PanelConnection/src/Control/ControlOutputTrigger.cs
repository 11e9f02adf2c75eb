/*
 * Switches outputs of the panel through the "createCC.OUTPUT" object, either at once or through
 * the output's schedule. Each method sends one function with the output id as its argument and
 * turns the reply into a bool. Instances come only from the static Activator.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Switching of outputs on the "createCC.OUTPUT" object, at once or through their schedule.
	/// </summary>
	internal class ControlOutputTrigger : ControlGeneric, IControlOutputTrigger
	{
		private ControlOutputTrigger(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.OUTPUT")
		{
		}

		bool IControlOutputTrigger.Activate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTPUT_ACTIVATE", outputId));
		}

		bool IControlOutputTrigger.Deactivate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTPUT_DEACTIVATE", outputId));
		}

		/// <summary>
		/// This sends the same output id in the same way as Activate, and differs only in the
		/// function name.
		/// </summary>
		bool IControlOutputTrigger.SheduleActivate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTPUT_SCHDLACTIVATE", outputId));
		}

		bool IControlOutputTrigger.SheduleDeactivate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTPUT_SCHDLDEACTIVATE", outputId));
		}

		internal static IControlOutputTrigger Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlOutputTrigger(session, areas);
		}
	}
}
