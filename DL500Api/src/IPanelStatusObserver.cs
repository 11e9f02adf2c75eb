using System;
using System.Collections.Generic;

namespace DL500.Api
{
    /// <summary>Panel status observer</summary>
    public interface IPanelStatusObserver
    {
        /// <summary>Panel status update.</summary>
        /// <param name="deviceType">Summary update, device statuses for each display device, alarm mask update, other flags.</param>
        /// <param name="deviceIndex">Device controller index.</param>
        /// <param name="deviceFlags">Status update for given device.</param>
        void UpdateDeviceFlags(int deviceType, int deviceIndex, IDictionary<string, bool> deviceFlags);

        /// <summary>Panel alarms update.</summary>
        /// <param name="alarms">Alarms.</param>
        void UpdateAlarms(PanelStatusEvent[] alarms);

        /// <summary>Panel live events update.</summary>
        /// <param name="events">Flash events.</param>
        void UpdateLiveEvents(PanelStatusEvent[] events);

        /// <summary>Panel update time.</summary>
        /// <param name="timeSpan">Panel time span</param>
        /// <param name="startMonth">Summer time start month</param>
        /// <param name="startWeek">Summer time start week</param>
        /// <param name="endMonth">Summer time end month</param>
        /// <param name="endWeek">Summer time end week</param>
        /// <param name="utc">Time zone</param>
        void UpdateTime(TimeSpan timeSpan, int startMonth, int startWeek, int endMonth, int endWeek, int utc);

        /// <summary>Event received from panel.</summary>
        /// <param name="timeStamp">Time stamp in UTC.</param>
        /// <param name="uniqueId">Unique event id.</param>
        /// <param name="type">Device type that generated this event: -1 control unit or 0..63</param>
        /// <param name="eventId">Event type: 0xe000.. or 0x6000...</param>
        /// <param name="eventSource">Device type, typically panel data source or one of the embedded device types </param>
        /// <param name="sourceId">Device index.</param>
        /// <param name="eventText">Text for that event as per panel type, country region and pin code privilege.</param>
        /// <param name="area">Event area. Null if event does not have area.</param>
        /// <param name="details">Event details. Null if not available.</param>
        /// <returns>true if event should be marked as read. If not, same events can be read twice.</returns>
        bool LogEvent(DateTime timeStamp, int uniqueId, int type, int eventId, int eventSource, int sourceId, string eventText,
                        int? area, long? details);

        /// <summary>Called when execution has encountered an exception.</summary>
        /// <param name="reason">Exception object.</param>
        void Cancelled(Exception reason);
    }
}
