/*
 * Wraps one raw event record and exposes it as read-only display strings, each with a localization
 * key attribute. The getters turn stored integer codes into enum member names and convert the UTC
 * timestamp to local time, all through the shared static Types, which must be set before any
 * getter is read.
 */
using System;
using System.ComponentModel;
using DL500.Utilities;

namespace DL500.CommandControl
{
    class LiveEventLogItem
    {
        private readonly DateTime timeStamp;
        private readonly int uniqueId;
        private readonly int category;
        private readonly int eventId;
        private readonly int eventSource;
        private readonly int sourceId;
        private readonly int? area;
        private readonly string eventSrcName;
        private readonly long? details;


        public LiveEventLogItem(DateTime timeStamp, int uniqueId, int category, int eventId, int eventSource, int sourceId, string sourceName, int? area, long? details)
        {
            this.timeStamp = timeStamp;
            this.uniqueId = uniqueId;
            this.category = category;
            this.eventId = eventId;
            this.eventSource = eventSource;
            this.sourceId = sourceId;
            this.area = area;
            this.details = details;
            this.eventSrcName = sourceName;
        }

        /// <summary>
        /// Shared by every item; a null value here makes the getters that use it throw.
        /// </summary>
        public static Types Types { get; set; }

        [LocalizedDisplayName("s_dateTime")]
        public string DataTime
        {
            get
            {
                // Stamps the stored value as UTC without shifting it, so the conversion always
                // starts from UTC.
                var tempTime = DateTime.SpecifyKind(this.timeStamp, DateTimeKind.Utc);//KI've encountered seemilingly a series bug where the Datetime didn't know it's kind.
                return Types.AtsTimeZone.ConvertToLocal(tempTime).ToString();
            }
        }

        [LocalizedDisplayName("s_eventType")]
        public string EventType
        {
            // Enum.GetName yields null for a code with no named member, so such a cell shows
            // empty.
            get { return Enum.GetName(Types.EventTypeEnum, this.eventId); }
        }
        [LocalizedDisplayName("s_eventSrc")]
        public string EventSrc
        {
            get { return Enum.GetName(Types.EventSourceEnum, this.eventSource); }
        }

        [LocalizedDisplayName("s_eventSrcId")]
        public string SrcId
        {
            get { return this.sourceId.ToString(); }
        }

        [LocalizedDisplayName("EVENT_SRC_NAME")]
        public string EventSrcName
        {
            get { return this.eventSrcName; }
        }

        [LocalizedDisplayName("s_evCategory")]
        public string Category
        {
            get { return Enum.GetName(Types.EventCategoryEnum, this.category); }
        }

        [LocalizedDisplayName("AREA_NAME")]
        public string Area
        {
            // A missing area shows as an empty string, whereas Detail yields null for missing
            // details.
            get{ return this.area == null ? string.Empty : this.area.ToString();}
        }

        [LocalizedDisplayName("s_eventDetails")]
        public string Detail
        {
            // Because details is already known to be non-null here, the ?? 0 only satisfies the
            // non-nullable parameter and never supplies the zero.
            get { return this.details == null ? null : EventLogUtils.GetName(this.eventId, this.details ?? 0, Types.EventDetailTypes); }
        }
    }
}
