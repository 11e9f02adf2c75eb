using System;

namespace DL500.Utilities
{
    /// <summary>
    /// The time zone a panel is set to: its offset from UTC and its summer time rule.
    /// </summary>
    /// <remarks>
    /// Utc is the offset in whole hours; it is also the value of the "timeZone" enum member that
    /// names the zone. Months run from 1 (January) to 12 as the panel gives them; 0 means no
    /// summer time. Weeks 1 to 4 pick the first to fourth Sunday of the month, 5 and above the
    /// last one. Summer time starts and ends at 02:00 standard time on those Sundays.
    /// </remarks>
    public class AtsTimeZoneInfo
    {
        public AtsTimeZoneInfo(int utc, int startDaylightMonth, int startDaylightWeek, int endDaylightMonth, int endDaylightWeek)
        {
            Utc = utc;
            StartDaylightMonth = startDaylightMonth;
            StartDaylightWeek = startDaylightWeek;
            EndDaylightMonth = endDaylightMonth;
            EndDaylightWeek = endDaylightWeek;
        }

        public int Utc { get; private set; }
        public int StartDaylightMonth { get; private set; }
        public int StartDaylightWeek { get; private set; }
        public int EndDaylightMonth { get; private set; }
        public int EndDaylightWeek { get; private set; }

        /// <summary>
        /// Converts a UTC date and time to the panel's local time.
        /// </summary>
        public DateTime ConvertToLocal(DateTime utc)
        {
            var local = DateTime.SpecifyKind(utc, DateTimeKind.Unspecified).AddHours(Utc);
            return IsDaylight(local) ? local.AddHours(1) : local;
        }

        private bool IsDaylight(DateTime standard)
        {
            if (StartDaylightMonth == 0 || EndDaylightMonth == 0)
                return false;
            var start = Sunday(standard.Year, StartDaylightMonth, StartDaylightWeek);
            var end = Sunday(standard.Year, EndDaylightMonth, EndDaylightWeek);
            // On the southern half of the world summer time runs over the new year.
            if (start <= end)
                return standard >= start && standard < end;
            return standard >= start || standard < end;
        }

        private static DateTime Sunday(int year, int month, int week)
        {
            if (week >= 5)
            {
                var last = new DateTime(year, month, DateTime.DaysInMonth(year, month), 2, 0, 0);
                return last.AddDays(-(int)last.DayOfWeek);
            }
            var first = new DateTime(year, month, 1, 2, 0, 0);
            return first.AddDays((7 - (int)first.DayOfWeek) % 7 + 7 * (week - 1));
        }
    }
}
