using System;
using System.Collections.Generic;

namespace PFExtensions
{
    /// <summary>
    /// Time helpers. Timestamps are Unix seconds in UTC; the local variants count the device's
    /// wall clock as if it were UTC, so their day boundaries fall at local midnight.
    /// </summary>
    public static class PFExtension
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int GetTimestamp()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// A local or unspecified date is taken as device local time.
        /// </summary>
        public static int GetTimestamp(DateTime date)
        {
            return (int)new DateTimeOffset(date).ToUnixTimeSeconds();
        }

        public static long GetTimestampInMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static int GetLocalTimestamp()
        {
            return GetTimestamp() + (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalSeconds;
        }

        public static int GetNonPluginLocalTimestamp()
        {
            return (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// The start of the day holding the stamp; for a local stamp that is local midnight.
        /// </summary>
        public static int Get12amTimestamp(int timestamp)
        {
            return timestamp - timestamp % 86400;
        }

        /// <summary>
        /// The moment of the stamp in device local time.
        /// </summary>
        public static DateTime TimestampToDateTime(long timestamp)
        {
            return Epoch.AddSeconds(timestamp).ToLocalTime();
        }

        public static DateTime TimestampToDateTimeUtc(long timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// Two-digit fields joined by ':'; the first shown field also carries the hidden larger
        /// units, so 5400 seconds without hours gives "90:00". Negative values show as zero.
        /// </summary>
        public static string SecondsToTime(int seconds, bool showHours = true, bool showMinutes = true, bool showSeconds = true)
        {
            return Format(seconds, new[] { 3600, 60, 1 }, new[] { showHours, showMinutes, showSeconds }, null, ":");
        }

        /// <summary>
        /// Fields with their unit letter, space separated, for example "2d 5h" or "27h 5m".
        /// </summary>
        public static string SecondsToTimeWithChars(int seconds, bool isDayShowed, bool isHourShowed, bool isMinuteShowed, bool isSecondShowed)
        {
            return Format(seconds, new[] { 86400, 3600, 60, 1 }, new[] { isDayShowed, isHourShowed, isMinuteShowed, isSecondShowed },
                new[] { "d", "h", "m", "s" }, " ");
        }

        private static string Format(int seconds, int[] units, bool[] shown, string[] chars, string separator)
        {
            int left = Math.Max(0, seconds);
            List<string> parts = new List<string>();
            for (int i = 0; i < units.Length; i++)
            {
                if (!shown[i])
                    continue;
                int value = left / units[i];
                left -= value * units[i];
                parts.Add(chars == null ? value.ToString("00") : value + chars[i]);
            }
            return string.Join(separator, parts);
        }
    }

    /// <summary>
    /// Only named by MapUI's alias; no member of it is used.
    /// </summary>
    public class Timer
    {
    }
}
