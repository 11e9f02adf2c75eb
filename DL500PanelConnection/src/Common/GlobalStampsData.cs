/*
 * Collects per-category stamp values received under property names, storing each one under the
 * numeric type code that the name maps to. Callers enumerate ListProperties to know which names to
 * supply, then read stamps by code.
 */
using System.Collections.Generic;
using Ace.Ats;

namespace DL500.Panel.Connection.Common
{
	sealed class GlobalStampsData
	{
		private readonly IDictionary<int, int> stamps = new Dictionary<int, int>();
		
		/// <summary>
		/// Names outside this map are ignored by AddData, and a name given twice throws from
		/// Dictionary.Add.
		/// </summary>
		private static readonly IDictionary<string, int> propertyMap = new Dictionary<string, int>() {
			{ "system",               8 },
			{ "area",                 1 },
			{ "user-group",           2 },
			{ "dgp",                  3 },
			{ "ras",                  9 },
			{ "zone",                 0 },
			{ "cev-filter",          15 },
			{ "user",                16 },
			{ "output",              14 },
			{ "cs",                  10 },
			{ "pcc",                 11 },
			{ "dl",                   5 },
			{ "sia-event",           13 },
			{ "trigger",             19 },
			{ "schedule-action",     21 },
			{ "schedule-action-list",22 },
			{ "schedule-exception",  23 },
			{ "schedule",            20 },
			{ "fob",                 25 },
		};
		
		/// <summary>
		/// Reads the user and user-group stamps and throws KeyNotFoundException if the matching
		/// names were never added.
		/// </summary>
		internal int TopUser		{ get { return stamps[16]; } }
		internal int TopUserGroup	{ get { return stamps[2]; } }

		internal static IEnumerable<string> ListProperties()
		{
			return propertyMap.Keys;
		}

		internal void AddData(string propName, int value)
		{
			int type;
			if (propertyMap.TryGetValue(propName, out type))
				stamps.Add(type, value);
		}
		
		internal bool TryGetStamp(int type, out int value)
		{
			return stamps.TryGetValue(type, out value);
		}
	}
}
