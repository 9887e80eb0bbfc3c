/*
 * Formats unsigned byte counts and converts Unix timestamps, choosing between seconds and
 * milliseconds by checking whether the value reads sensibly as seconds.
 */
using System.Globalization;

namespace Bradeto.Common.Extensions
{
    public static class ulongExtensions
    {
        /// <summary>
        /// A call with no argument binds here rather than to the overload below, because C# prefers
        /// the candidate that needs no default filled in. Both overloads give the same "Bytes"
        /// text.
        /// </summary>
        public static string NxWithCommas(this ulong l)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:#,##0} Bytes", l);
        }
        public static string NxWithCommas(this ulong l, string x = "B")
        {
            if (x.NxIsEqual("KB"))
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.##} KB", l / 1024D);
            if (x.NxIsEqual("MB"))
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.##} MB", l / 1024D / 1024D);
            if (x.NxIsEqual("GB"))
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.##} GB", l / 1024D / 1024D / 1024D);
            if (x.NxIsEqual("TB"))
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.##} TB", l / 1024D / 1024D / 1024D / 1024D);
            if (x.NxIsEqual("B"))
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0} Bytes", l);
            if (string.IsNullOrEmpty(x))
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0}", l);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:#,##0}", l) + x;
        }

        /// <summary>
        /// Reads the value strictly as milliseconds since the epoch and returns a Utc-kind time.
        /// </summary>
        public static DateTime NxToDateTime(this ulong unixTime)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds((long)unixTime).UtcDateTime;
        }

        public static DateTime NxUnixToDateTime(this ulong unixTime) // We consider this to possibly be either milliseconds or seconds (we saw this in testing as well)
        {
            DateTimeOffset a;
            try
            {
                // A result more than a century past the current year is reread as milliseconds,
                // and so is a value too large for FromUnixTimeSeconds, which throws into the
                // catch. For example, 10,000,000,000 read as seconds falls about 317 years after
                // the epoch, so it is read as milliseconds instead, about 116 days after the
                // epoch.
                a = DateTimeOffset.FromUnixTimeSeconds((long)unixTime);
                if (a.DateTime.Year > DateTime.UtcNow.Year + 100)
                {
                    a = DateTimeOffset.FromUnixTimeMilliseconds((long)unixTime);
                }
            }
            catch (Exception)
            {
                a = DateTimeOffset.FromUnixTimeMilliseconds((long)unixTime);
            }
            return a.UtcDateTime;
        }

        /// <summary>
        /// Uses the same test as NxUnixToDateTime: a value that reads sensibly as seconds is
        /// converted, e.g. 1,700,000,000 gives 1,700,000,000,000, and any other value is returned
        /// unchanged.
        /// </summary>
        public static ulong NxUnixToMilliseconds(this ulong unixTime)
        {
            ulong t2 = unixTime;
            try
            {
                var xd1 = DateTimeOffset.FromUnixTimeSeconds((long)unixTime);
                if (xd1.DateTime.Year > DateTime.UtcNow.Year + 100)
                {
                    return unixTime;
                }
                return (ulong)xd1.ToUnixTimeMilliseconds();
            }
            catch (Exception)
            {
                return t2;
            }
        }
    }

}
