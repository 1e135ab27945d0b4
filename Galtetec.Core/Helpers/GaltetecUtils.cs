using System;
using Galtetec.Core.Models;

namespace Galtetec.Core.Helpers
{
    /// <summary>
    /// Unix time (seconds since 1970-01-01 UTC) and date rounding.
    /// </summary>
    public static class GaltetecUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ConvertToUnixTimestamp(this DateTime date)
        {
            return (long)Math.Floor((date.ToUniversalTime() - Epoch).TotalSeconds);
        }

        /// <summary>
        /// Returns local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this double unixTimeStamp)
        {
            return Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// The first day on or after start that falls on the given weekday.
        /// </summary>
        public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
        {
            return start.AddDays(((int)day - (int)start.DayOfWeek + 7) % 7);
        }

        /// <summary>
        /// Rounds down to a 5-minute step, so the result stays within the hour.
        /// </summary>
        public static int GetRoundedMinute(int minute)
        {
            return minute - minute % 5;
        }

        /// <summary>
        /// Rounds up to the next multiple of d, keeping the DateTimeKind (10:02 gives 10:05 for
        /// 5 minutes).
        /// </summary>
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }
    }

    /// <summary>
    /// A task with its computed next alarm time.
    /// </summary>
    public class TaskAndTime
    {
        public TaskEventData Task { get; set; }
        public DateTime AlarmTime { get; set; }
    }
}
