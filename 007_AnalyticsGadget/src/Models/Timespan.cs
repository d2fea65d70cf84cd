/*
 * Report time ranges; StatisticsHelper.Timespans exposes these names as strings.
 */
namespace AnalyticsGadget.Models
{
    public enum Timespan
    {
        Day,
        Week,
        Month,
        Year
    }
}
