using System;
using System.Globalization;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class AtsTimeZoneInfoTests
    {
        [Theory]
        // UTC+1, summer time from the last Sunday of March to the last Sunday of October
        [InlineData(1, 3, 5, 10, 5, "2021-01-15 12:00", "2021-01-15 13:00")]
        [InlineData(1, 3, 5, 10, 5, "2021-07-01 12:00", "2021-07-01 14:00")]
        [InlineData(1, 3, 5, 10, 5, "2021-03-28 00:59", "2021-03-28 01:59")]
        [InlineData(1, 3, 5, 10, 5, "2021-03-28 01:00", "2021-03-28 03:00")]
        [InlineData(1, 3, 5, 10, 5, "2021-10-31 00:59", "2021-10-31 02:59")]
        [InlineData(1, 3, 5, 10, 5, "2021-10-31 01:00", "2021-10-31 02:00")]
        // UTC+10, southern summer time from the first Sunday of October to the first Sunday of April
        [InlineData(10, 10, 1, 4, 1, "2021-01-15 00:00", "2021-01-15 11:00")]
        [InlineData(10, 10, 1, 4, 1, "2021-07-01 00:00", "2021-07-01 10:00")]
        [InlineData(10, 10, 1, 4, 1, "2021-10-02 16:00", "2021-10-03 03:00")]
        // no summer time
        [InlineData(-5, 0, 0, 0, 0, "2021-07-01 12:00", "2021-07-01 07:00")]
        public void UtcIsConvertedToPanelTime(int utc, int startMonth, int startWeek, int endMonth, int endWeek, string utcTime, string expected)
        {
            var zone = new AtsTimeZoneInfo(utc, startMonth, startWeek, endMonth, endWeek);
            var time = DateTime.SpecifyKind(DateTime.Parse(utcTime, CultureInfo.InvariantCulture), DateTimeKind.Utc);

            Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture), zone.ConvertToLocal(time));
        }
    }
}
