using System;
using Ace;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Setting of the panel clock on the "createCC.TIMEDATE" object. The time is the panel's own
	/// wall-clock time and goes field by field.
	/// </summary>
	internal class ControlChangeDateTime : ControlGeneric, IControlChangeDateTime
	{
		private ControlChangeDateTime(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.TIMEDATE")
		{
		}

		bool IControlChangeDateTime.SetTimeDate(DateTime time)
		{
			var command = CreateMessage("fnCC.TIMEDATE_SET");
			command.SetProperty("year", 0, time.Year);
			command.SetProperty("month", 0, time.Month);
			command.SetProperty("day", 0, time.Day);
			command.SetProperty("hour", 0, time.Hour);
			command.SetProperty("minute", 0, time.Minute);
			command.SetProperty("second", 0, time.Second);
			return ReturnBool(Send(command, true));
		}

		internal static IControlChangeDateTime Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlChangeDateTime(session, areas);
		}
	}
}
