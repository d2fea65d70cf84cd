/*
 * Lists the dimensions a report can be grouped by. GetReport turns each member name into a "ga:"
 * field by lower-casing only its first letter, so BrowserVersion becomes "ga:browserVersion". It
 * also uses the bare member name as the column key in each returned row.
 */
using System;

namespace AnalyticsGadget.Models
{
    /// <summary>
    /// Only member names matter to the shown code, since GetReport uses ToString. Renaming a member
    /// changes both the field sent to the service and the row key.
    /// </summary>
    public enum DimensionType
    {
        Browser,
        BrowserVersion,
        City,
        ConnectionSpeed,
        Continent,
        Country,
        /// <summary>
        /// GetReport matches this member by name and rewrites its values from yyyyMMdd to
        /// dd/MM-yyyy.
        /// </summary>
        Date,
        Day,
        DaysSinceLastVisit,
        FlashVersion,
        Hostname,
        Hour,
        JavaEnabled,
        Language,
        Latitude,
        Longitude,
        Month,
        NetworkDomain,
        NetworkLocation,
        PageDepth,
        OperatingSystem,
        OperatingSystemVersion,
        Region,
        ScreenColors,
        ScreenResolution,
        SubContinent,
        UserDefinedValue,
        VisitCount,
        VisitLength,
        VisitorType,
        Week,
        Year,
        AdContent,
        AdGroup,
        AdSlot,
        AdSlotPosition,
        Campaign,
        Keyword,
        Medium,
        ReferralPath,
        Source,
        ExitPagePath,
        LandingPagePath,
        PagePath,
        PageTitle,
        AecondPagePath,
        Affiliation,
        DaysToTransaction,
        ProductCategory,
        ProductName,
        ProductSku,
        TransactionId,
        VisitsToTransaction,
        SearchCategory,
        SearchDestinationPage,
        SearchKeyword,
        SearchKeywordRefinement,
        SearchStartPage,
        SearchUsed,
        NextPagePath,
        PreviousPagePath,
        EventCategory,
        EventAction,
        EventLabel
    }
}
