/*
 * Lists the metrics a report can measure. GetReport lower-cases the whole name after "ga:", unlike
 * dimensions, so Goal1Completions becomes "ga:goal1completions" and TimeOnSite becomes
 * "ga:timeonsite".
 */
namespace AnalyticsGadget.Models
{
    public enum MetricType
    {
        Bounces,
        Entrances,
        Exits,
        NewVisits,
        Pageviews,
        TimeOnPage,
        TimeOnSite,
        Visitors,
        Visits,
        AdClicks,
        AdCost,
        /// <summary>
        /// Becomes "ga:cpc", and the same holds for CPM and CTR.
        /// </summary>
        CPC,
        CPM,
        CTR,
        Impressions,
        UniquePageviews,
        ItemRevenue,
        ItemQuantity,
        TransactionRevenue,
        Transactions,
        TransactionShipping,
        TransactionTax,
        UniquePurchases,
        SearchDepth,
        SearchDuration,
        SearchExits,
        SearchRefinements,
        SearchUniques,
        SearchVisits,
        Goal1Completions,
        Goal2Completions,
        Goal3Completions,
        Goal4Completions,
        GoalCompletionsAll,
        Goal1Starts,
        Goal2Starts,
        Goal3Starts,
        Goal4Starts,
        GoalStartsAll,
        Goal1Value,
        Goal2Value,
        Goal3Value,
        Goal4Value,
        GoalValueAll,
        TotalEvents,
        UniqueEvents,
        EventValue
    }
}
