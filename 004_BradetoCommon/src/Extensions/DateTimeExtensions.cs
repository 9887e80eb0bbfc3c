/*
 * Formats DateTime values as local-time display text or compact digit strings, converts them to
 * Unix seconds or milliseconds, checks them against sentinel values, and splits them into DateOnly
 * and TimeOnly parts. Each method is a standalone extension, and they share no state.
 */
namespace Bradeto.Common.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// ToLocalTime treats a Utc or Unspecified value as UTC and shifts it by the machine's
        /// offset, and the text then follows the current culture's short date and long time
        /// patterns.
        /// </summary>
        public static string NxFormatAsLocal(this DateTime i)
        {
            return (i.ToLocalTime().ToShortDateString() + " " + i.ToLocalTime().ToLongTimeString()).NxReplace("/", "-");
        }
        public static string NxFormatAsLocalLong(this DateTime i)
        {
            return (i.ToLocalTime().ToLongDateString() + " " + i.ToLocalTime().ToLongTimeString()).NxReplace("/", "-");
        }
        public static string NxFormatRaw(this DateTime i, bool asLocal = false)
        {
            // Gives 14 digits: year, month, day, hour, minute and second in 24-hour form, so these
            // strings sort in time order.
            return asLocal ? i.ToLocalTime().ToString("yyyyMMddHHmmss") : i.ToString("yyyyMMddHHmmss");
        }

        [Obsolete("Use the ulong to DateTime conversion instead.")]
        public static ulong NxToUnix(this DateTime i)
        {
            return (ulong)((DateTimeOffset)i).ToUnixTimeMilliseconds();
        }

        public static ulong NxToUnixSeconds(this DateTime i)
        {
            // ToUniversalTime treats an Unspecified kind as local time before the seconds are
            // counted.
            return (ulong)(new DateTimeOffset(i.ToUniversalTime())).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Treats the minimum, the maximum and the Unix epoch as unset values.
        /// </summary>
        public static bool NxIsValid(this DateTime dt) => dt != DateTime.MinValue && dt != DateTime.UnixEpoch && dt != DateTime.MaxValue;

        public static DateOnly NxDateOnly(this DateTime i) => DateOnly.FromDateTime(i);
        public static TimeOnly NxTimeOnly(this DateTime i) => TimeOnly.FromDateTime(i);

        public static DateTime NxMin(this DateTime d1, DateTime d2)
        {
            if (d1.CompareTo(d2) <= 0)
            {
                return d2;
            }
            return d1;
        }
        public static DateTime NxMax(this DateTime d1, DateTime d2)
        {
            if (d1.CompareTo(d2) <= 0)
            {
                return d1;
            }
            return d2;
        }

    }
}
