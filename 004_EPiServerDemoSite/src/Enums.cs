namespace EPiServer.DemoSite
{
    /// <summary>
    /// Specifycation name for Club File listing
    /// </summary>
    public enum ClubFileListingMode {
        /// <summary>
        /// Values are 0 and 2; a listing mode parsed from a number other than these has no name.
        /// </summary>
        Full = 0,
        Compact = 2
    }

    /// <summary>
    /// Kind of item a comment is attached to; the comment service contract takes it as a parameter.
    /// </summary>
    public enum CommentableEntityType
    {
        BlogEntry = 0,
        Image,
        PageEntity
    }

    /// <summary>
    /// Authentication result; AuthenticatedNoAccount means identity confirmed but no local account
    /// linked yet.
    /// </summary>
    public enum OpenIDAuthStatus
    {
		Authenticated = 0,
		NotAuthenticated,
		AuthenticatedNoAccount,
		Cancelled,
		Failed
    }

    /// <summary>
    /// Simple enumer for enum about page type.
    /// </summary>
    public enum PageEntityTypes
    {
        Undefined = 0,
        Product = 1,
    }

    /// <summary>
    /// This enumerable specifies the page mode
    /// </summary>
    public enum PageMode
    {
        ViewMode = 0,
        EditMode = 1,
    }

    /// <summary>
    /// This enumerable specifies visitor type
    /// </summary>
    public enum VisitorTypeFlag
    {
        /// <summary>
        /// Tag the visitor is private type
        /// </summary>
        Private = 0,

        /// <summary>
        /// Tag the visitor is business type
        /// </summary>
        Business = 1,
    }

    /// <summary>
    /// This enumerates visitor flag
    /// </summary>
    public enum VisitorViewFlag
    {
        /// <summary>
        /// Mark visitor is looking power page for the first time
        /// </summary>
        FirstTime = 0,

        /// <summary>
        /// Mark visitor is looking power page but not for the first time
        /// </summary>
        Returning = 1,
    }

    /// <summary>
    /// This enumerable specifies image pixel size
    /// </summary>
    public enum ImageSize : byte
    {
        /// <summary>
        /// 35x35 pixel
        /// </summary>
        Tiny = 0,

        /// <summary>
        /// 115x85 pixel
        /// </summary>
        Small = 1,

        /// <summary>
        /// 153x300 pixel
        /// </summary>
        Medium = 2,

        /// <summary>
        /// 419x617 pixel
        /// </summary>
        Large = 3,

        /// <summary>
        /// 1067x800 pixel
        /// </summary>
        Huge = 4,

        /// <summary>
        /// 391x508 pixel
        /// </summary>
        PostCard = 5,

        /// <summary>
        /// 193x133 pixel, the size of an uploaded club logo
        /// </summary>
        PostCardLarge = 6,

        /// <summary>
        /// 97x67 pixel
        /// </summary>
        PostCardSmall = 7,

        /// <summary>
        /// 600x600 pixel
        /// </summary>
        ImageGalleryMedium = 8,

        /// <summary>
        /// 800x800 pixel
        /// </summary>
        ImageGalleryLarge = 9,

        /// <summary>
        /// 90x90 pixel, a user's portrait
        /// </summary>
        ThumbnailFormat1 = 10
    }

    /// <summary>
    /// This enumerable specifies type of upload control
    /// </summary>
    public enum UploadType
    {
        /// <summary>
        /// Kind of upload a shared upload control handles.
        /// </summary>
        UploadClubLogo = 0,
        UploadUserAvatar,
        UploadGalleryImage
    }
}
