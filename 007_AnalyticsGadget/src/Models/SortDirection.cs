/*
 * Sort order for a report field; Descending prefixes the field with a minus sign.
 */
namespace AnalyticsGadget.Models
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
