using System;

namespace DL500.Utilities
{
    /// <summary>
    /// The panel's time zone and the event enum types built from the firmware's definitions, as
    /// the live event log needs them.
    /// </summary>
    public class Types
    {
        public AtsTimeZoneInfo AtsTimeZone { get; set; }
        public Type EventTypeEnum { get; set; }
        public Type EventSourceEnum { get; set; }
        public Type EventCategoryEnum { get; set; }
        public Type EventDetailEnum { get; set; }
        public EventDetailsEnumTypes EventDetailTypes { get; set; }
    }
}
