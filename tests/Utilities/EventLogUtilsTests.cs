/*
 * Covers EventLogUtils, which turns panel seconds into UTC times and names event details through
 * enum types chosen by event type.
 */
using System;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class EventLogUtilsTests
    {
        private enum Siren
        {
            Internal = 1,
            External = 2
        }

        [Fact]
        public void PanelTimeCountsSecondsFromTheYear2000()
        {
            // 86400 seconds is one day and 3661 is 1 h 1 min 1 s, so the result is 2000-01-02
            // 01:01:01.
            var time = EventLogUtils.DecodeDateTime(86400 + 3661);

            Assert.Equal(new DateTime(2000, 1, 2, 1, 1, 1), time);
            Assert.Equal(DateTimeKind.Utc, time.Kind);
        }

        /// <summary>
        /// SirenFault details are named through SirenType, so 2 gives "External". 7 is not a Siren
        /// member and stays "7", and AlarmAction is not named through SirenType.
        /// </summary>
        [Theory]
        [InlineData(EventType.SirenFault, 2, "External")]
        [InlineData(EventType.SirenFault, 7, "7")]
        [InlineData(EventType.AlarmAction, 2, "2")]
        public void DetailsAreNamedByTheEnumOfTheEvent(EventType eventType, long details, string expected)
        {
            var types = new EventDetailsEnumTypes { SirenType = typeof(Siren) };

            Assert.Equal(expected, EventLogUtils.GetName((int)eventType, details, types));
        }

        [Fact]
        public void DetailsWithoutEnumTypesAreNumbers()
        {
            // With no SirenType set, the details come back as their number.
            Assert.Equal("2", EventLogUtils.GetName((int)EventType.SirenFault, 2, new EventDetailsEnumTypes()));
        }
    }
}
