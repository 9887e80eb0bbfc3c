/*
 * Turns long byte counts into grouped text under the invariant culture, so thousands are separated
 * by commas and decimals use a period whatever the machine's locale.
 */
using System.Globalization;

namespace Bradeto.Common.Extensions
{
    public static class longExtensions
    {
        /// <summary>
        /// KB through TB divide by powers of 1024 and keep up to two decimals, e.g. 1536 with "KB"
        /// gives "1.5 KB". Any other non-empty suffix is appended with no space, e.g. 1234 with "x"
        /// gives "1,234x".
        /// </summary>
        public static string NxWithCommas(this long l, string x = "B")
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
        /// The thresholds and divisors step from 1024 to 1,024,000 to 1,024,000,000. The division
        /// is on long, so the fraction is dropped before formatting: 1536 gives "1.0 KB" and
        /// 5,000,000 gives "4.0 MB".
        /// </summary>
        public static string NxFileSizeFMT(this long Length)
        {
            string result = "0 Bytes";
            try
            {
                var length = Length;
                if (length < 1024)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:#,##0} Bytes", length);
                }
                if (length < 1024000)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.0} KB", length / 1024);
                }
                if (length < 1024000000)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.0} MB", length / 1024000);
                }
                return string.Format(CultureInfo.InvariantCulture, "{0:#,##0.0} GB", length / 1024000000);
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
