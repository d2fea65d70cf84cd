/*
 * Four enums name the metrics, dimensions, time ranges and sort directions that analytics reports
 * are built from. None sets values explicitly, so each member's number is its position from 0.
 * Inserting or reordering members renumbers every later member wherever a value is stored or cast
 * to int.
 */
namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    /// <summary>
    /// Describes the metrics for analytics reports
    /// </summary>
    /// <see cref=" http://code.google.com/intl/en/apis/analytics/docs/gdata/gdataReference.html#metrics"/>
    public enum MetricType
    {
        /// <summary>
        /// Numbering runs across the wrapped lines: Bounces is 0, Entrances 1, Exits 2, and so on
        /// to EventValue.
        /// </summary>
        Bounces, Entrances, Exits, NewVisits, Pageviews,
        TimeOnPage, TimeOnSite, Visitors, Visits,
        AdClicks, AdCost, CPC, CPM, CTR, Impressions, UniquePageviews,
        ItemRevenue, ItemQuantity, TransactionRevenue, Transactions,
        TransactionShipping, TransactionTax, UniquePurchases,
        SearchDepth, SearchDuration, SearchExits, SearchRefinements,
        SearchUniques, SearchVisits, Goal1Completions,
        Goal2Completions, Goal3Completions, Goal4Completions,
        GoalCompletionsAll, Goal1Starts, Goal2Starts, Goal3Starts,
        Goal4Starts, GoalStartsAll, Goal1Value, Goal2Value,
        Goal3Value, Goal4Value, GoalValueAll, TotalEvents,
        UniqueEvents, EventValue
    };

    /// <summary>
    /// Describes the dimensions for analytics reports
    /// </summary>
    /// <see cref="http://code.google.com/intl/en/apis/analytics/docs/gdata/gdataReference.html#dimensions"/>
    public enum DimensionType
    {
        /// <summary>
        /// Numbering starts at 0 with Browser and runs through EventCategory, EventAction and
        /// EventLabel.
        /// </summary>
        Browser, BrowserVersion, City, ConnectionSpeed, Continent, Country,
        Date, Day, DaysSinceLastVisit, FlashVersion, Hostname, Hour,
        JavaEnabled, Language, Latitude, Longitude, Month, NetworkDomain,
        NetworkLocation, PageDepth, OperatingSystem, OperatingSystemVersion, Region,
        ScreenColors, ScreenResolution, SubContinent, UserDefinedValue,
        VisitCount, VisitLength, VisitorType, Week, Year, AdContent, AdGroup,
        AdSlot, AdSlotPosition, Campaign, Keyword, Medium,
        ReferralPath, Source, ExitPagePath, LandingPagePath,
        PagePath, PageTitle, AecondPagePath, Affiliation,
        DaysToTransaction, ProductCategory, ProductName,
        ProductSku, TransactionId, VisitsToTransaction, SearchCategory,
        SearchDestinationPage, SearchKeyword, SearchKeywordRefinement,
        SearchStartPage, SearchUsed, NextPagePath, PreviousPagePath,
        EventCategory, EventAction, EventLabel
    };

    /// <summary>
    /// Describes the time range for traffic
    /// </summary>
    public enum Timespan
    {
        /// <summary>
        /// Day is 0, Week 1, Month 2 and Year 3.
        /// </summary>
        Day, Week, Month, Year
    }

    /// <summary>
    /// A file that imports both this namespace and System.Web.UI.WebControls sees two types named
    /// SortDirection and must qualify which one it means.
    /// </summary>
    public enum SortDirection
    {
        Ascending, Descending
    }
}
