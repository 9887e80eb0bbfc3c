namespace Bradeto.Common.Extensions
{
    public static class DateOnlyExtensions
    {
        public static DateOnly NxToEOM(this DateOnly d)
        {
            // Moving forward a month, then back by the day number, lands on the month's last day,
            // e.g. 2024-01-15 gives 2024-02-15 and then 2024-01-31.
            return d.AddMonths(1).AddDays(-1 * d.Day);
        }
    }
}
