/*
 * Formats with at most two decimals, e.g. 3.456 gives 3.46.
 */
namespace Bradeto.Common.Extensions
{
    public static class DecimalExtensions
    {
        public static string ToString(this decimal i)
        {
            return i.ToString("0.##");
        }
    }
}
