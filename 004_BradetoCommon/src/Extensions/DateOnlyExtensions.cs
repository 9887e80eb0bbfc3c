namespace Bradeto.Common.Extensions
{
    public static class DateOnlyExtensions
    {
        public static DateOnly NxToEOM(this DateOnly d)
        {
            // Moving to the month's first day, forward a month, then back one day, lands on the month's last day,
            // e.g. 2024-01-15 gives 2024-01-01, then 2024-02-01 and then 2024-01-31.
            return d.AddDays(1 - d.Day).AddMonths(1).AddDays(-1);
        }
    }
}
