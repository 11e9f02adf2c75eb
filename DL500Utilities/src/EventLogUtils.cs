using System;

namespace DL500.Utilities
{
    /// <summary>
    /// Helpers for panel event log entries.
    /// </summary>
    public static class EventLogUtils
    {
        /// <summary>
        /// Panel time stamps count seconds from this moment (UTC).
        /// </summary>
        private static readonly DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a panel time stamp to a UTC date and time.
        /// </summary>
        public static DateTime DecodeDateTime(long timeStamp)
        {
            return epoch.AddSeconds(timeStamp);
        }

        /// <summary>
        /// Names the details of an event: the siren, fuse or tamper named by the matching enum
        /// type, otherwise the number itself.
        /// </summary>
        public static string GetName(int eventId, long details, EventDetailsEnumTypes types)
        {
            Type detailType = null;
            if (types != null)
            {
                switch ((EventType)eventId)
                {
                    case EventType.SirenFault:
                    case EventType.SirenTamperAlarmAction:
                        detailType = types.SirenType;
                        break;
                    case EventType.FuseFault:
                        detailType = types.FuseType;
                        break;
                    case EventType.TamperAlarmAction:
                    case EventType.DeviceTamperAlarmAction:
                    case EventType.ZoneTamper:
                        detailType = types.TamperType;
                        break;
                }
            }
            if (detailType != null)
            {
                var name = Enum.GetName(detailType, Enum.ToObject(detailType, details));
                if (name != null)
                    return name;
            }
            return details.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
