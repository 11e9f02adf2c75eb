using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Remote engineer reset on the "createCC.ENGRESET" object: the panel gives a code, the
	/// engineer answers with the reset code, and the result follows.
	/// </summary>
	internal class ControlEngineerReset : ControlGeneric, IControlEngineerReset
	{
		private ControlEngineerReset(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.ENGRESET")
		{
		}

		int IControlEngineerReset.GetResetCode()
		{
			return (int) InvokeMethod("fnCC.ENGRESET_GETCODE").GetProperty("code", 0, typeof(int));
		}

		void IControlEngineerReset.DoReset(int engineerResetCode)
		{
			var command = CreateMessage("fnCC.ENGRESET_RESET");
			command.SetProperty("code", 0, engineerResetCode);
			Send(command, true);
		}

		bool IControlEngineerReset.GetResetResult()
		{
			return ReturnBool(InvokeMethod("fnCC.ENGRESET_GETRESULT"));
		}

		internal static IControlEngineerReset Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlEngineerReset(session, areas);
		}
	}
}
