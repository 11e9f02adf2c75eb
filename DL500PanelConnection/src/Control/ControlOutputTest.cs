/*
 * Tests outputs of the panel. Each method sends one "createCC.OUTTEST" function with the output id
 * as its argument and turns the reply into a bool. Activator is the factory, because the
 * constructor is private.
 */
using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Test of outputs on the "createCC.OUTTEST" object.
	/// </summary>
	internal class ControlOutputTest : ControlGeneric, IControlOutputTest
	{
		private ControlOutputTest(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.OUTTEST")
		{
		}

		bool IControlOutputTest.Activate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTTEST_ACTIVATE", outputId));
		}

		bool IControlOutputTest.Deactivate(short outputId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.OUTTEST_DEACTIVATE", outputId));
		}

		internal static IControlOutputTest Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlOutputTest(session, areas);
		}
	}
}
