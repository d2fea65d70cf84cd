/*
 * Renders a booking search box whose fields depend on the host page's booking type, and turns a
 * submit into a redirect to that type's booking page with the choices in the query string. On the
 * first load, GetQueryString reads and validates dates, adults and children from the query string
 * into fields, and InitUIControls builds the drop-downs, labels and visible panels from them.
 * Conference bookings pick adults from fixed ranges and hide children; accommodation shows both
 * dates; every other type shows only one date. Dates travel in MM/dd/yyyy form both ways.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Linq;

using EPiServer.Configuration;
using EPiServer.Core;

using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    public class BookingFilter : ControlBase
    {
        #region Const

        /// <summary>
        /// Query string keys, read by GetQueryString and written by btnGo_Click, so the page
        /// reached by a search can prefill its filter with the same values.
        /// </summary>
        private const string QueryAdults = "adults";
        private const string QueryChildren = "children";
        private const string QueryCheckInDate = "checkindate";
        private const string QueryCheckOutDate = "checkoutdate";

        /// <summary>
        /// Fallbacks used when a query value is present but invalid: "1" for numeric adults, "0-10"
        /// for conference ranges, 0 children.
        /// </summary>
        private const string DefaultAdults = "1";
        private const string DefaultAdultsRange = "0-10";
        private const int DefaultChildren = 0;

        #endregion

        /// <summary>
        /// The only adult choices offered for conference bookings; a conference adults value
        /// outside this list becomes DefaultAdultsRange.
        /// </summary>
        private readonly string[] _adultRangeValues = new[] { "0-10", "11-20", "21-50", "51-100" };
        /// <summary>
        /// These initial values also stand when a key is absent from the query string, e.g. the
        /// current time for both dates and "1" adults.
        /// </summary>
        private DateTime _checkInDate = DateTime.Now;
        private DateTime _checkOutDate = DateTime.Now;
        private string _adults = DefaultAdults;
        private int _children;

        protected HtmlGenericControl divInputFields;
        protected HtmlGenericControl divCheckInDate;
        protected Label lblCheckInDate;
        protected HtmlGenericControl CheckInDatePicker;
        protected TextBox txtCheckInDate;
        protected HtmlGenericControl divCheckOut;
        protected Label lblCheckOutDate;
        protected HtmlGenericControl CheckOutDatePicker;
        protected TextBox txtCheckOutDate;
        protected HtmlGenericControl divChildren;
        protected DropDownList ddlChildren;
        protected DropDownList ddlAdults;
        protected LinkButton btnGo;

        #region Properties

        /// <summary>
        /// InitUIControls reads this on first load to fill the date box; GetQueryString replaces
        /// the field only when the query string carries that key.
        /// </summary>
        public DateTime CheckInDate
        {
            get { return _checkInDate; }
            set { _checkInDate = value; }
        }

        public DateTime CheckOutDate
        {
            get { return _checkOutDate; }
            set { _checkOutDate = value; }
        }

        /// <summary>
        /// Holds either a number such as "3" or, for conference bookings, a range such as "11-20".
        /// </summary>
        public string Adults
        {
            get { return _adults; }
            set { _adults = value; }
        }

        public int Children
        {
            get { return _children; }
            set { _children = value; }
        }

        protected string MarginAdultsStyle
        {
            get
            {
                // Casts the host page to Booking, so this control expects to sit on a Booking
                // page; conference layouts get no extra margin class on the adults field.
                var bookingType = (Page as Booking).BookingType;
                return bookingType.Equals(BookingType.Conference) ? string.Empty : "marginAdults";
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Add JavaScripts
            Page.RegisterClientScriptFile("jquery.ui.datepicker.js", 
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.datepicker.js"));
            Page.RegisterClientScriptFile("jquery.selectbox-0.5.js", 
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.selectbox-0.5.js"));

            //Add CSSs
            Page.RegisterCSSFile("smoothness.jquery.ui.core.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.core.css"));

            Page.RegisterCSSFile("smoothness.jquery.ui.slider.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.slider.css"));

            Page.RegisterCSSFile("smoothness.jquery.ui.datepicker.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.datepicker.css"));

            Page.RegisterCSSFile("smoothness.jquery.ui.theme.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.theme.css"));

            Page.RegisterCSSFile("selectbox.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/selectbox.css"));

            Page.RegisterCSSFile("BookingFilter.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/BookingFilter.css"));

            Page.RegisterCSSFile("smoothness.jquery.ui.datepicker.custom.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.datepicker.custom.css"));

            // Controls are filled only on the first request; on a postback they keep what the user
            // posted, which btnGo_Click reads.
            if (!IsPostBack)
            {
                var bookingType = (Page as Booking).BookingType;
                GetQueryString(bookingType);
                InitUIControls(bookingType);
            }
        }

        protected void btnGo_Click(object sender, EventArgs e)
        {
            var bookingType = (Page as Booking).BookingType;
            var checkInDate = txtCheckInDate.Text;
            var checkOutDate = txtCheckOutDate.Text;
            // Types other than accommodation and conference have a single date, so both dates in
            // the query take the check-in value.
            if(bookingType != BookingType.Accommodation && bookingType != BookingType.Conference)
                checkInDate = checkOutDate = txtCheckInDate.Text;

            PageData destinationPage = null;
            // Maps each booking type to its configured booking page; a type not listed leaves
            // destinationPage null.
            switch (bookingType)
            {
                case BookingType.Conference:
                    destinationPage = PageBase.ConferenceBookingPage;
                    break;
                case BookingType.Accommodation:
                    destinationPage = PageBase.AccomodationBookingPage;
                    break;
                case BookingType.Activity:
                    destinationPage = PageBase.ActivityBookingPage;
                    break;
                case BookingType.Spa:
                    destinationPage = PageBase.SpaBookingPage;
                    break;
                case BookingType.Ski:
                    destinationPage = PageBase.SkiBookingPage;
                    break;
                case BookingType.Golf:
                    destinationPage = PageBase.GolfBookingPage;
                    break;
            }

            string url;
            // Without a configured destination page the search reloads the current page with the
            // new query; either way the page URL is made absolute against the site URL before
            // HyperlinkAppender adds the query.
            if (destinationPage == null || PageReference.IsNullOrEmpty(destinationPage.PageLink))
            {
                url = HyperlinkAppender.Instance.ModifyHyperLink(
                    new Uri(Settings.Instance.SiteUrl, CurrentPage.LinkURL).ToString(),
                        string.Format("checkindate={0:yyyy-MM-dd}&checkoutdate={1:yyyy-MM-dd}&adults={2}&children={3}",
                            checkInDate, checkOutDate, ddlAdults.SelectedValue, ddlChildren.SelectedValue));
            }
            else
            {
                var page = DataFactory.Instance.GetPage(destinationPage.PageLink);

                url = HyperlinkAppender.Instance.ModifyHyperLink(
                    new Uri(Settings.Instance.SiteUrl, page.LinkURL).ToString(),
                        string.Format("checkindate={0:yyyy-MM-dd}&checkoutdate={1:yyyy-MM-dd}&adults={2}&children={3}",
                            checkInDate, checkOutDate, ddlAdults.SelectedValue, ddlChildren.SelectedValue));
            }

            Response.Redirect(url);
        }
        #endregion

        #region Utils

        private void GetQueryString(BookingType bookingType)
        {
            // TryParseExact writes DateTime.MinValue on failure, so a present but malformed date
            // is reset to now, while an absent key leaves the field unchanged. The '/' in the
            // pattern stands for the current culture's date separator.
            if (Request.QueryString[QueryCheckInDate] != null &&
                !DateTime.TryParseExact(Request.QueryString[QueryCheckInDate], "MM/dd/yyyy", CultureInfo.CurrentCulture,
                    DateTimeStyles.None, out _checkInDate))
            {
                _checkInDate = DateTime.Now;
            }

            if (Request.QueryString[QueryCheckOutDate] != null &&
                !DateTime.TryParseExact(Request.QueryString[QueryCheckOutDate], "MM/dd/yyyy", CultureInfo.CurrentCulture,
                    DateTimeStyles.None, out _checkOutDate))
            {
                _checkOutDate = DateTime.Now;
            }

            if (Request.QueryString[QueryAdults] != null)
            {
                // Validation depends on booking type: for a conference, "21-50" is kept and "5"
                // becomes "0-10"; otherwise any integer text is kept, e.g. "7", and "11-20"
                // becomes "1".
                if (bookingType == BookingType.Conference)
                {
                    _adults = _adultRangeValues.Contains(Request.QueryString[QueryAdults])
                                  ? Request.QueryString[QueryAdults]
                                  : DefaultAdultsRange;
                }
                else
                {
                    int result;
                    _adults = int.TryParse(Request.QueryString[QueryAdults], out result)
                                  ? Request.QueryString[QueryAdults]
                                  : DefaultAdults;
                }
            }

            // int.TryParse leaves 0 in the field on failure, which equals DefaultChildren; the
            // assignment makes that fallback explicit.
            if (Request.QueryString[QueryChildren] != null &&
                !int.TryParse(Request.QueryString[QueryChildren], out _children))
            {
                _children = DefaultChildren;
            }
        }

        private void InitUIControls(BookingType bookingType)
        {
            // Children offers a caption item with value 0 plus 1 to 5, so the default of 0 selects
            // the caption.
            InitDropDownList(ddlChildren, 1, 5, _children, Translate("/book/childrencaption"));

            divInputFields.Visible = true;
            if (bookingType == BookingType.Accommodation)
            {
                lblCheckInDate.Text = Translate("/book/checkindate");
                lblCheckOutDate.Text = Translate("/book/checkoutdate");
                // int.Parse relies on GetQueryString keeping only integer text for non-conference
                // types; a number outside 1 to 5, such as 7, matches no item, so none is marked
                // selected.
                InitDropDownList(ddlAdults, 1, 5, int.Parse(_adults), Translate("/book/adultscaption"));
            }
            else if (bookingType == BookingType.Conference)
            {
                lblCheckInDate.Text = Translate("/book/startdate");
                lblCheckOutDate.Text = Translate("/book/enddate");
                divChildren.Visible = false;
                // When the query has no adults key, _adults is still "1", which matches no range,
                // so no item is marked and the first range, "0-10", is shown.
                InitAdultsByRange(_adults);
            }
            else
            {
                // Other types use a single date: the check-out panel is hidden and btnGo_Click
                // copies the check-in text into both dates.
                divCheckOut.Visible = false;
                lblCheckInDate.Text = Translate("/book/checkindate");
                lblCheckOutDate.Text = Translate("/book/checkoutdate");
                InitDropDownList(ddlAdults, 1, 5, int.Parse(_adults), Translate("/book/adultscaption"));
            }

            // Written in MM/dd/yyyy, the pattern GetQueryString parses, so dates round-trip
            // through the query string.
            txtCheckInDate.Text = string.Format("{0:MM/dd/yyyy}", CheckInDate);
            txtCheckOutDate.Text = string.Format("{0:MM/dd/yyyy}", CheckOutDate);
        }

        /// <summary>
        /// Rebuilds the list from scratch: items startValue to endValue with equal text and value,
        /// then the caption at index 0 with value "0". E.g. (1, 5, 3) gives the caption, then 1 to
        /// 5 with "3" selected; a value with no match marks nothing.
        /// </summary>
        private static void InitDropDownList(DropDownList ddl, int startValue, int endValue, int selectedValue,
            string emptyText)
        {
            ddl.Items.Clear();

            for (var i = startValue; i <= endValue; i++)
            {
                var item = new ListItem(i.ToString());
                ddl.Items.Add(item);
            }

            ddl.Items.Insert(0, new ListItem { Value = "0", Text = emptyText });

            var selectedItem = ddl.Items.Cast<ListItem>().FirstOrDefault(item => item.Value == selectedValue.ToString());
            if (selectedItem != null)
            {
                selectedItem.Selected = true;
            }
        }

        private void InitAdultsByRange(string selectedValue)
        {
            // Unlike InitDropDownList there is no caption item; only the fixed ranges are listed.
            ddlAdults.Items.Clear();

            foreach (var range in _adultRangeValues)
            {
                var item = new ListItem(range);
                if (range == selectedValue)
                {
                    item.Selected = true;
                }
                ddlAdults.Items.Add(item);
            }
        }

        #endregion


    }
}
