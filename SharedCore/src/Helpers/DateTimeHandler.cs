using System;
using System.Globalization;

namespace SharedCore.Helpers
{
    /// <summary>
    /// Date and time text as the care service and the app store it.
    /// </summary>
    public static class DateTimeHandler
    {
        private const string ISO8601_UTC_FORMAT = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        /// <summary>
        /// ISO 8601 in UTC, for example "2024-05-01T08:30:00.000Z". A local time is converted to
        /// UTC; a time of unspecified kind is taken as UTC already.
        /// </summary>
        public static string GetISO8601UTCString(this DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return utc.ToString(ISO8601_UTC_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads ISO 8601 text as a UTC time (text without zone is taken as UTC).
        /// </summary>
        public static DateTime GetUTCDateTimeFromISO8601UTCString(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static DateTime GetLocalDateTimeFromISO8601UTCString(string text)
        {
            return GetUTCDateTimeFromISO8601UTCString(text).ToLocalTime();
        }

        /// <summary>
        /// Round-trip text of a time (kind kept), read back by GetDateTimeFromString.
        /// </summary>
        public static string GetStringFromDateTime(DateTime dateTime)
        {
            return dateTime.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads round-trip or ISO 8601 text; a zone in the text is kept as the time's kind.
        /// </summary>
        public static DateTime GetDateTimeFromString(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Local date and time for display, for example "2024-05-01 10:30".
        /// </summary>
        public static string GetDateTimeString(DateTime dateTime)
        {
            DateTime local = dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
            return local.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetUTCTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// True when time lies from start up to end; an end before the start spans midnight, so
        /// 23:00 is between 22:00 and 06:00.
        /// </summary>
        public static bool IsTimeBetween(TimeSpan time, TimeSpan start, TimeSpan end)
        {
            if (start <= end)
            {
                return time >= start && time <= end;
            }

            return time >= start || time <= end;
        }
    }
}
