/*
 * Base page for the site's templates. It caches the community user per page instance and keeps
 * special pages in static fields shared by all requests; each is looked up from a start page
 * property on first use. OnInit turns the current page, user profile and booking page IDs into
 * JavaScript globals, and IsEditMode tells edit requests from view requests by the version in the
 * id query value.
 */
using System;
using System.Web;
using EPiServer.Common.Security;
using EPiServer.Community;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DemoSite.Extensions;
using EPiServer.Personalization;
using EPiServer.Web;
using EPiServer.Editor;

namespace EPiServer.DemoSite.Pages
{
    public class PageBase : TemplatePage
    {
        /// <summary>
        /// Holds the user only for this page object; a null result is fetched again on the next
        /// read.
        /// </summary>
        private IUser _currentUser;

        protected IUser CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    // May still be null for an anonymous visitor, and callers get that null.
                    _currentUser = CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser;
                }

                //EPiServer Club: there is no email column while
                //adding user to Community DB.  Instead, the e-mail
                //is stored in the username
                if (_currentUser != null)
                    if (DemoSite.Utilities.Validation.Instance.IsValidEmailAddress(_currentUser.UserName)
                        && (!DemoSite.Utilities.Validation.Instance.IsValidEmailAddress(_currentUser.EMail)))
                        _currentUser.EMail = _currentUser.UserName;

                // The user object itself is changed, so an email copied from the username stays on
                // it for later reads.
                return _currentUser;
            }
        }

        #region Helpers

        /// <summary>
        /// These statics live for the whole application and are shared by every request; nothing in
        /// this class clears them, so a page loaded once is reused even after its content or the
        /// start page's reference changes.
        /// </summary>
        private static PageData _startPage;
        private static PageData _clubPage;
        private static PageData _clubRegisterPage;
        private static PageData _conferenceBookingPage;
        private static PageData _activityBookingPage;
        private static PageData _accomodationBookingPage;
        private static PageData _skiBookingPage;
        private static PageData _spaBookingPage;
        private static PageData _golfBookingPage;
        private static PageData _bookingActionPage;
        private static PageData _blogEntryPage;
        private static PageData _clubBlogPage;
        private static PageData _joinClubPage;
        private static PageData _clubEventPage;
        private static PageData _noAccessPage;

        /// <summary>
        /// Gets the current language page.
        /// </summary>
        /// <value>The page.</value>
        public static PageData StartPage
        {
            // ?? stores the first result, so later calls skip DataFactory, whatever language
            // version was loaded first.
            get { return _startPage ?? (_startPage = DataFactory.Instance.GetPage(PageReference.StartPage)); }
        }

        public static PageData ClubPage
        {
            get
            {
                if (_clubPage == null)
                {
                    // A value that is not a PageReference becomes null and counts as not
                    // configured.
                    var pageRef = StartPage["ClubPage"] as PageReference;
                    // When no reference is set the field stays null, so every access repeats the
                    // start page lookup and returns null.
                    if (!PageReference.IsNullOrEmpty(pageRef)) _clubPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _clubPage;
            }
        }

        public static PageData ClubRegisterPage
        {
            get
            {
                if (_clubRegisterPage == null)
                {
                    var pageRef = StartPage["ClubRegisterPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _clubRegisterPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _clubRegisterPage;
            }
        }

        /// <summary>
        /// The booking page getters below follow the same pattern; callers must handle null when
        /// the start page lacks the property.
        /// </summary>
        public static PageData ConferenceBookingPage
        {
            get
            {
                if (_conferenceBookingPage == null)
                {
                    var pageRef = StartPage["ConferenceBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _conferenceBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _conferenceBookingPage;
            }
        }

        public static PageData ActivityBookingPage
        {
            get
            {
                if (_activityBookingPage == null)
                {
                    var pageRef = StartPage["ActivityBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _activityBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _activityBookingPage;
            }
        }

        /// <summary>
        /// The property name keeps the Accomodation spelling, so the start page property must be
        /// named exactly that for this getter to find it.
        /// </summary>
        public static PageData AccomodationBookingPage
        {
            get
            {
                if (_accomodationBookingPage == null)
                {
                    var pageRef = StartPage["AccomodationBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _accomodationBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _accomodationBookingPage;
            }
        }

        public static PageData SkiBookingPage
        {
            get
            {
                if (_skiBookingPage == null)
                {
                    var pageRef = StartPage["SkiBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _skiBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _skiBookingPage;
            }
        }

        public static PageData SpaBookingPage
        {
            get
            {
                if (_spaBookingPage == null)
                {
                    var pageRef = StartPage["SpaBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _spaBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _spaBookingPage;
            }
        }

        public static PageData GolfBookingPage
        {
            get
            {
                if (_golfBookingPage == null)
                {
                    var pageRef = StartPage["GolfBookingPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _golfBookingPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _golfBookingPage;
            }
        }

        /// <summary>
        /// Like the others, the page is loaded once and then served from the static field.
        /// </summary>
        public static PageData BookingActionPage
        {
            get
            {
                if (_bookingActionPage == null)
                {
                    var pageRef = StartPage["BookingActionPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef))
                        _bookingActionPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _bookingActionPage;
            }
        }

        public static PageData BlogEntryPage
        {
            get
            {
                if (_blogEntryPage == null)
                {
                    var pageRef = StartPage["BlogEntryPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _blogEntryPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _blogEntryPage;
            }
        }

        public static PageData JoinClubPage
        {
            get
            {
                if (_joinClubPage == null)
                {
                    var pageRef = StartPage["JoinClubPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _joinClubPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _joinClubPage;
            }
        }

        public static PageData ClubBlogPage
        {
            get
            {
                if (_clubBlogPage == null)
                {
                    var pageRef = StartPage["ClubBlogPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _clubBlogPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _clubBlogPage;
            }
        }

        public static PageData ClubEventPage
        {
            get
            {
                if (_clubEventPage == null)
                {
                    var pageRef = StartPage["ClubEventPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _clubEventPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _clubEventPage;
            }
        }

        /// <summary>
        /// Returns null until the start page's NoAccessPage property holds a valid reference.
        /// </summary>
        public static PageData NoAccessPage
        {
            get
            {
                if (_noAccessPage == null)
                {
                    var pageRef = StartPage["NoAccessPage"] as PageReference;
                    if (!PageReference.IsNullOrEmpty(pageRef)) _noAccessPage = DataFactory.Instance.GetPage(pageRef);
                }
                return _noAccessPage;
            }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            // The base runs first, and the script blocks below are built afterwards from
            // CurrentPage and CurrentUser.
            base.OnInit(e);

            string epiInit = "EPiServer = {};";
            string epiLangInit = "EPiServer.Lang = {};";

            string language = CurrentPage.LanguageID;
            // Enum names give the strings EditMode or ViewMode.
            string mode = IsEditMode ? PageMode.EditMode.ToString() : PageMode.ViewMode.ToString();
            string id = CurrentPage.PageLink.ID.ToString();
            string version = CurrentPage.PageLink.WorkID.ToString();
            // Request.RawUrl includes the query, so the URL passed to scripts keeps the query
            // string.
            string pageURI = UriSupport.Combine(UriSupport.SiteUrl.AbsoluteUri, Request.RawUrl);

            // Doubled braces emit literal braces; only the URL is encoded, while LanguageID and
            // PageMode go in raw inside single quotes. Example: EPiServer.Page = { LanguageID:
            // 'en', PageMode: 'ViewMode', PageID: 5, PageVersion: 0, URL: '...' };
            string epiPageInit = string.Format("EPiServer.Page = {{ LanguageID: '{0}', PageMode: '{1}', PageID: {2}, PageVersion: {3}, URL: '{4}' }};",
                                                language, mode, id, version, HttpUtility.JavaScriptStringEncode(pageURI));

            string demoSiteInit = "DemoSite = {};";
            // An anonymous visitor (no current user) gets an empty profile.
            string profileInit = CurrentUser.GetUserProfile().ToJSON();
            // The JSON is escaped into a single-quoted JavaScript string and then parsed back in
            // the browser, so quotes in profile values cannot end the string early.
            string currentUserProfileInit = string.Format("DemoSite.CurrentUserProfile = JSON.parse('{0}');", HttpUtility.JavaScriptStringEncode(profileInit));

            // A booking page that is not configured is written as -1, e.g. { Conference: 12,
            // Accommodation: -1, Activity: 30 }.
            string bookingInit = string.Format("DemoSite.Booking = {{ Conference: {0}, Accommodation: {1}, Activity: {2} }};",
                                               ConferenceBookingPage != null ? ConferenceBookingPage.PageLink.ID : -1,
                                               AccomodationBookingPage != null ? AccomodationBookingPage.PageLink.ID : -1,
                                               ActivityBookingPage != null ? ActivityBookingPage.PageLink.ID : -1);

            string clubInit = "DemoSite.Club = {};";

            // Blocks are emitted in the order registered, so EPiServer and DemoSite exist before
            // the members assigned onto them; the true argument wraps each block in script tags,
            // and repeating a key for this type registers nothing.
            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "EPiServer",
                                                    epiInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "EPiServerLang",
                                                    epiLangInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "EPiServer.Page",
                                                    epiPageInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "DemoSite",
                                                    demoSiteInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "DemoSite.CurrentUserProfile",
                                                    currentUserProfileInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "DemoSite.Booking",
                                                    bookingInit,
                                                    true);

            ClientScript.RegisterClientScriptBlock(GetType(),
                                                    "DemoSite.Club",
                                                    clubInit,
                                                    true);
        }

        /// <summary>
        /// True only when the id query value parses to a non-empty reference with a version, e.g.
        /// 5_12 gives WorkID 12 and edit mode, while 5 or a missing id gives view mode.
        /// </summary>
        public bool IsEditMode
        {
            get
            {
                PageReference pageLink;
                return PageReference.TryParse(Request.QueryString["id"], out pageLink) &&
                       !PageReference.IsNullOrEmpty(pageLink) && pageLink.WorkID > 0;
            }
        }
    }
}
