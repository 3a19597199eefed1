using System;
using System.Globalization;

namespace Ocean.Commons
{
    public static class TimeUtility
    {
        /// <summary>Parses a date string; without a zone it is taken as local time, or as UTC when isUtc.</summary>
        public static DateTime ParseDate(string value, bool isUtc)
        {
            var styles = isUtc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal;
            return DateTime.Parse(value, CultureInfo.InvariantCulture, styles);
        }

        public static string FormatString(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string NowString(string format)
        {
            return FormatString(DateTime.Now, format);
        }
    }
}
