namespace EPiServer.DemoSite
{
    /// <summary>
    /// Feed item kinds; numeric values start at 0 in this order.
    /// </summary>
    public enum FeedItemType
    {
        Image = 0,
        Member,
        Message,
        ProductComment
    }

    /// <summary>
    /// None is last, so it has the highest value rather than 0, and the default value is
    /// Conference.
    /// </summary>
    public enum BookingType
    {
        Conference,
        Accommodation,
        Activity,
        Spa,
        Golf,
        Ski,
        None,

        /// <summary>
        /// Another name of Conference, whose bookings count their guests in ranges ("0-10").
        /// </summary>
        Guest = Conference
    }
}
