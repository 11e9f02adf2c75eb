/*
 * Isolates, un-isolates, inhibits and un-inhibits single zones through the panel's zone control
 * object created for the given areas. Each call sends the zone id as the function's object id with
 * the state check on, and returns the panel's success flag.
 */
using System;
using DL500.Api;
using Ace;
using Ace.Ats;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	internal class ControlZone : ControlGeneric, IControlZone
	{
		private ControlZone(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.ZONE")
		{
		}

		bool IControlZone.Isolate(short zoneId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.ZONE_ISOLATE", zoneId));
		}

		bool IControlZone.UnIsolate(short zoneId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.ZONE_UNISOLATE", zoneId));
		}

		bool IControlZone.Inhibit(short zoneId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.ZONE_INHIBIT", zoneId));
		}

		bool IControlZone.UnInhibit(short zoneId)
		{
			return ReturnBool(InvokeObjectMethod("fnCC.ZONE_UNINHIBIT", zoneId));
		}

		internal static IControlZone Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlZone(session, areas);
		}
	}
}
