using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Test call of a central station path on the "createCC.TESTCALL" object; the test state is
	/// a TestCallState number.
	/// </summary>
	internal class ControlTestCall : ControlGeneric, IControlTestCall
	{
		private ControlTestCall(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.TESTCALL")
		{
		}

		bool IControlTestCall.StartTest(int index)
		{
			var command = CreateMessage("fnCC.TESTCALL_START");
			command.SetProperty("objectID", 0, index);
			return ReturnBool(Send(command, true));
		}

		short IControlTestCall.GetTestState()
		{
			return (short) (int) InvokeMethod("fnCC.TESTCALL_GETSTATE").GetProperty("state", 0, typeof(int));
		}

		internal static IControlTestCall Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlTestCall(session, areas);
		}
	}
}
