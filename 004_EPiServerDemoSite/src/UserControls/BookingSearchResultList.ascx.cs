/*
 * Lists the booking products whose availability and capacity fit the dates and party size in the
 * query string, with helpers that the repeater markup calls to format each product. On first load,
 * OnLoad reads the search root from the current page, turns the checkin, checkout, adults and
 * children query values into page criteria, finds the matching pages under that root, and binds
 * them to SearchResult. The many name properties let the current page override which page
 * properties hold each value, falling back to the field defaults. ParamCheckinDate,
 * ParamCheckOutDate and BookingType are read again on each use, so the criteria and the per-item
 * price and date helpers all see the same request values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;
using EPiServer.Filters;
using EPiServer.SpecializedProperties;
using EPiServer.Web;

namespace EPiServer.DemoSite.UserControls
{
    public class BookingSearchResultList : ControlBase
    {
        /// <summary>
        /// Query string keys read by the Param properties and OnLoad. Images is the page property
        /// that holds the product's image links.
        /// </summary>
        private const string ProductId = "productId";
        private const string Checkindate = "checkindate";
        private const string Checkoutdate = "checkoutdate";
        private const string Adult = "adults";
        private const string Children = "children";
        private const string Images = "Images";
        /// <summary>
        /// Two spaces after the month name are kept in the output. For 5 March 2024 in an English
        /// culture this gives "March  05, 2024".
        /// </summary>
        private const string _displayDateFormat = "MMMM  dd, yyyy";
        
        /// <summary>
        /// Fallbacks used only when the current page has no parseable value under the matching
        /// Default...Property name. The setters change only these fallbacks.
        /// </summary>
        private int _defaultNumberOfPeriod = 1;
        private int _defaultNumberOfAdults = 1;
        private int _defaultNumberOfChildren = 0;

        /// <summary>
        /// Default page property names. Each matching public property returns the name set on the
        /// current page under "&lt;PropertyName&gt;Property" when that value is non-empty, and this
        /// field otherwise.
        /// </summary>
        private string _bookingTypeProperty = "BookingType";
        private string _searchRootPageLinkProperty = "SearchRoot";
        private string _productNameProperty = "Heading";
        private string _productDescriptionProperty = "MainBody";
        private string _productPriceProperty = "Price";
        private string _defaultNumberOfPeriodProperty = "DefaultNumberOfPeriod";
        private string _defaultNumberOfAdultsProperty = "DefaultNumberOfAdults";
        private string _defaultNumberOfChildrenProperty = "DefaultNumberOfChildren";
        private string _availableFromProperty = "AvailableFrom";
        private string _availableToProperty = "AvailableTo";
        private string _numberOfAdultsProperty = "NumberOfAdults";
        private string _numberOfChildrenProperty = "NumberOfChildren";

        protected System.Web.UI.HtmlControls.HtmlGenericControl BookingNotAvailable;
        protected System.Web.UI.WebControls.Repeater SearchResult;
        protected System.Web.UI.HtmlControls.HtmlGenericControl NoSearchResult;

        public int DefaultNumberOfPeriod
        {
            get
            {
                int result;
                // The page value must be a string that parses as an int. A missing, non-string or
                // non-numeric value falls back to the field, so a page value of "3" gives 3 and
                // "three" gives 1.
                if (int.TryParse(CurrentPage[DefaultNumberOfPeriodProperty] as string, out result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfPeriod;
                }
            }
            set
            {
                _defaultNumberOfPeriod = value;
            }
        }

        public int DefaultNumberOfAdults
        {
            get
            {
                int result;
                // Same lookup as DefaultNumberOfPeriod. OnLoad uses this when the adults query
                // value is missing or cannot be read.
                if (int.TryParse(CurrentPage[DefaultNumberOfAdultsProperty] as string, out result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfAdults;
                }
            }
            set
            {
                _defaultNumberOfAdults = value;
            }
        }

        public int DefaultNumberOfChildren
        {
            get
            {
                int result;
                // Same lookup. OnLoad uses this when the children query value is not a plain
                // integer; the default of 0 adds no children criterion.
                if (int.TryParse(CurrentPage[DefaultNumberOfChildrenProperty] as string, out result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfChildren;
                }
            }
            set
            {
                _defaultNumberOfChildren = value;
            }
        }
        /// <summary>
        /// The name of the property that determine booking type.
        /// </summary>
        public string BookingTypeProperty
        {
            get
            {
                // The override is read from a page property literally named "BookingTypeProperty".
                // A null or empty value keeps the default name.
                string result = CurrentPage["BookingTypeProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _bookingTypeProperty;
                }
            }
            set
            {
                _bookingTypeProperty = value;
            }
        }

        /// <summary>
        /// The name of the requied property, that contain the link to page that should be used to find pages to list booking products // SearchRoot
        /// </summary>       
        public string SearchRootPageLinkProperty
        {
            get
            {
                // OnLoad reads the PageReference stored under the returned name. Without one the
                // search does not run at all.
                string result = CurrentPage["SearchRootPageLinkProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _searchRootPageLinkProperty;
                }
            }
            set
            {
                _searchRootPageLinkProperty = value;
            }
        }

        /// <summary>
        /// The name of the property on booking product page, that holds the value for room name
        /// </summary>
        public string ProductNameProperty
        {
            get
            {
                string result = CurrentPage["ProductNameProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _productNameProperty;
                }
            }
            set
            {
                _productNameProperty = value;
            }
        }

        /// <summary>
        /// Gets or sets the product description property.
        /// </summary>
        /// <value>The product description property.</value>
        public string ProductDescriptionProperty
        {
            get
            {
                string result = CurrentPage["ProductDescriptionProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _productDescriptionProperty;
                }
            }
            set
            {
                _productDescriptionProperty = value;
            }
        }

        /// <summary>
        /// Gets or sets the product price property.
        /// </summary>
        /// <value>The product price property.</value>
        public string ProductPriceProperty
        {
            get
            {
                string result = CurrentPage["ProductPriceProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _productPriceProperty;
                }
            }
            set
            {
                _productPriceProperty = value;
            }
        }

        /// <summary>
        /// These three names tell the DefaultNumberOf... getters which page property holds each
        /// fallback count.
        /// </summary>
        public string DefaultNumberOfPeriodProperty
        {
            get
            {
                string result = CurrentPage["DefaultNumberOfPeriodProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfPeriodProperty;
                }
            }
            set
            {
                _defaultNumberOfPeriodProperty = value;
            }
        }

        public string DefaultNumberOfAdultsProperty
        {
            get
            {
                string result = CurrentPage["DefaultNumberOfAdultsProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfAdultsProperty;
                }
            }
            set
            {
                _defaultNumberOfAdultsProperty = value;
            }
        }

        public string DefaultNumberOfChildrenProperty
        {
            get
            {
                string result = CurrentPage["DefaultNumberOfChildrenProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _defaultNumberOfChildrenProperty;
                }
            }
            set
            {
                _defaultNumberOfChildrenProperty = value;
            }
        }

        /// <summary>
        /// Names the date properties that OnLoad compares with the checkin and checkout dates.
        /// </summary>
        public string AvailableFromProperty
        {
            get
            {
                string result = CurrentPage["AvailableFromProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _availableFromProperty;
                }
            }
            set
            {
                _availableFromProperty = value;
            }
        }

        public string AvailableToProperty
        {
            get
            {
                string result = CurrentPage["AvailableToProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _availableToProperty;
                }
            }
            set
            {
                _availableToProperty = value;
            }
        }

        /// <summary>
        /// Names the numeric capacity properties that OnLoad filters on when the requested counts
        /// are above zero.
        /// </summary>
        public string NumberOfAdultsProperty
        {
            get
            {
                string result = CurrentPage["NumberOfAdultsProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _numberOfAdultsProperty;
                }
            }
            set
            {
                _numberOfAdultsProperty = value;
            }
        }

        public string NumberOfChildrenProperty
        {
            get
            {
                string result = CurrentPage["NumberOfChildrenProperty"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                else
                {
                    return _numberOfChildrenProperty;
                }
            }
            set
            {
                _numberOfChildrenProperty = value;
            }
        }

        /// <summary>
        /// Gets the selected dates string.
        /// </summary>
        /// <returns></returns>
        protected string GetSelectedDatesString()
        {
            // Both dates are joined with "|", e.g. "March  05, 2024|March  08, 2024". For an
            // Activity both halves are the checkin date.
            return ParamCheckinDate.ToString(_displayDateFormat, CultureInfo.CurrentCulture) + "|" +
                ParamCheckOutDate.ToString(_displayDateFormat, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the total price.
        /// </summary>
        /// <param name="price">The price.</param>
        /// <returns></returns>
        protected string GetTotalPrice(string price)
        {
            float priceValue;
            // An unparseable or missing price counts as 0, so the total becomes "0" and no
            // exception is raised.
            if (!float.TryParse(price, out priceValue))
            {
                priceValue = 0;
            }
            // Multiplies by the whole number of days plus one. Checkin 5 Mar and checkout 8 Mar
            // give 3 + 1 = 4, so "100" becomes "400". Convert.ToInt32 rounds fractional days,
            // which can appear when a date falls back to DateTime.Now with its time of day.
            return (priceValue * (Convert.ToInt32(((ParamCheckOutDate - ParamCheckinDate).TotalDays)) + 1)).ToString();
        }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        protected string GetPrice(PageData page)
        {
            string price = page.GetPropertyValueString(ProductPriceProperty);
            // The raw price string is inserted into a translated template that depends on the
            // booking type. For None, or any other value, the price is returned unformatted.
            switch (this.BookingType)
            {
                case BookingType.Accommodation:
                    return string.Format(Translate("/book/accommodationprice"), price);
                case BookingType.Activity:
                    return string.Format(Translate("/book/activityprice"), price);
                case BookingType.Conference:
                    return string.Format(Translate("/book/conferenceprice"), price);
                default:
                    return price;
            }
        }

        /// <summary>
        /// Get type of booking from current page
        /// </summary>
        protected BookingType BookingType
        {
            get
            {
                // Always reads the fixed "BookingType" page property. A missing value means None;
                // any other value must be an exact enum member name, otherwise Enum.Parse throws.
                string result = CurrentPage["BookingType"] as string;
                if (result == null)
                {
                    return BookingType.None;
                }
                return (BookingType)Enum.Parse(typeof(BookingType), result);
            }
        }

        #region Request query parameter

        /// <summary>
        /// Checkin, for now we expect this parameter contains visitor's selected values
        /// </summary>        
        protected DateTime ParamCheckinDate
        {
            get
            {
                string paramCheckin = Request.QueryString[Checkindate];
                DateTime result;
                // A missing or unparseable date falls back to the current date and time, not
                // midnight.
                if (!DateTime.TryParse(paramCheckin, out result))
                {
                    return DateTime.Now;
                }
                return result;
            }
        }

        /// <summary>
        /// Checkout, for now we expect this parameter contains visitor's selected values
        /// </summary>        
        protected DateTime ParamCheckOutDate
        {
            get
            {
                // Activities last a single day, so the checkout date is the checkin date and the
                // checkout query value is ignored.
                BookingType t = BookingType;
                if (t == BookingType.Activity)
                    return ParamCheckinDate;

                string paramCheckout = Request.QueryString[Checkoutdate];

                DateTime result;
                if (!DateTime.TryParse(paramCheckout, out result))
                {
                    return DateTime.Now;
                }
                return result;

            }
        }

        /// <summary>
        /// Product id
        /// </summary>       
        protected int ParamProductId
        {
            get
            {
                // int.MinValue means no product was requested, and OnLoad then skips the
                // availability check.
                if (string.IsNullOrEmpty(Request.QueryString[ProductId]))
                    return int.MinValue;

                int result;
                string paramCheckout = Request.QueryString[ProductId];
                if (!int.TryParse(paramCheckout, out result))
                {
                    // A value that is present but not numeric gives 0, which OnLoad still looks
                    // for among the results.
                    return 0;
                }
                return result;
            }
        }
        /// <summary>
        /// Set only when the search returns at least one page. Otherwise it keeps its default of 0.
        /// </summary>
        protected int TotalItems { get; set; }
        
        /// <summary>
        /// Gets the product detail link.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        protected string GetProductDetailLink(PageData page)
        {
            string link = page.LinkURL;
            // With friendly URLs enabled, the internal LinkURL is rewritten to its external form
            // for that page.
            if (UrlRewriteProvider.IsFurlEnabled)
            {
                var url = new UrlBuilder(link);
                Global.UrlRewriteProvider.ConvertToExternal(url, page.PageLink, System.Text.Encoding.UTF8);
                link = url.ToString();
            }
            return link;
        }

        /// <summary>
        /// Gets the product presentation image.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>Presentation image url</returns>
        protected string GetPresentationImage(PageData page)
        {
            string imageUrl = GetFirstImageUrl(page);
            // Used when GetFirstImageUrl returns null or empty. The placeholder path is then
            // rewritten to a friendly URL when friendly URLs are enabled.
            if (string.IsNullOrEmpty(imageUrl))
            {
                var url = new UrlBuilder(UriSupport.Combine("/Templates/DemoSite/Styles/Images/", "/noThumbnail-medium.png"));
                if (UrlRewriteProvider.IsFurlEnabled)
                {                    
                    Global.UrlRewriteProvider.ConvertToExternal(url, url.Uri, System.Text.Encoding.UTF8);
                }
                return url.Uri.ToString();

            }
            return imageUrl;
        }
        #endregion

        /// <summary>
        /// Gets url of first image link on the page
        /// </summary>
        private string GetFirstImageUrl(PageData pageData)
        {
            // Only the first entry of the Images link collection is used. A missing or empty
            // collection gives the placeholder path without any URL rewriting.
            LinkItemCollection linkItemCollection = pageData[Images] as LinkItemCollection;
            if (linkItemCollection != null && linkItemCollection.Count() > 0)
            {
                return linkItemCollection[0].GetMappedHref();
            }
            return UriSupport.Combine("/Templates/DemoSite/Styles/Images/", "/noThumbnail-medium.png");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Data is bound only on the first request.
            if(IsPostBack)
                return;

            // The search root is read under a configurable name, so a page without that reference
            // shows the control in its markup default state.
            PageReference searchRootPage = CurrentPage[this.SearchRootPageLinkProperty] as PageReference;
            if (searchRootPage == null)
            {
                return;
            }
            int paramAdults;
            int paramChildren;
            // Adults may be a single number such as "2" or a range such as "3-5", which OnLoad
            // handles below.
            string adults = Request.QueryString[Adult];

            //search pattern like: 1-2,  3-5
            if (!int.TryParse(adults, out paramAdults))
            {
                if (!string.IsNullOrEmpty(adults))
                {

                    // Matches digits, an optional-space dash, then digits, e.g. "3 - 5". Any other
                    // text, such as "abc" or "3-", falls back to the default.
                    var regex = new Regex(@"(^\d+)(\s*-\s*)(\d+)$", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    Match regexMatch = regex.Match(adults);
                    if (regexMatch.Success)
                    {
                        // Only the lower bound of the range is used, so "3-5" searches for rooms
                        // taking at least 3 adults.
                        int.TryParse(regexMatch.Groups[1].Value, out paramAdults);
                    }
                    else
                    {
                        paramAdults = DefaultNumberOfAdults;
                    }
                }
                else
                {
                    paramAdults = DefaultNumberOfAdults;
                }
            }
            // Unlike adults, children accepts only a plain integer. Anything else uses
            // DefaultNumberOfChildren.
            string children = Request.QueryString[Children];
            if (!int.TryParse(children, out paramChildren))
            {
                paramChildren = DefaultNumberOfChildren;
            }

            var pcc = new PropertyCriteriaCollection();

            // AvailableFrom must be earlier than midnight after the checkin day. For a checkin on
            // 10 Mar at 14:00 the value is 11 Mar 00:00, so a product available from any time on
            // 10 Mar qualifies.
            pcc.Add(new PropertyCriteria
            {
                Required = true,
                Type = PropertyDataType.Date,
                Name = AvailableFromProperty,
                Condition = CompareCondition.LessThan,
                Value = ParamCheckinDate.AddDays(1).Date.ToString()
            });

            // AvailableTo must be later than midnight at the start of the checkout day. A checkout
            // on 12 Mar needs AvailableTo after 12 Mar 00:00.
            pcc.Add(new PropertyCriteria
            {
                Required = true,
                Type = PropertyDataType.Date,
                Name = AvailableToProperty,
                Condition = CompareCondition.GreaterThan,
                Value = ParamCheckOutDate.Date.ToString()
            });

            // GreaterThan n-1 means at least n. For 3 adults the value is "2". Zero or negative
            // counts, e.g. from "-2", add no capacity filter.
            if (paramAdults > 0)
            {
                pcc.Add(new PropertyCriteria
                {
                    Required = true,
                    Type = PropertyDataType.Number,
                    Name = NumberOfAdultsProperty,
                    Condition = CompareCondition.GreaterThan,
                    Value = (paramAdults - 1).ToString()
                });
            }

            // Same at-least rule for children. The default of 0 leaves children unfiltered.
            if (paramChildren > 0)
            {
                pcc.Add(new PropertyCriteria
                {
                    Required = true,
                    Type = PropertyDataType.Number,
                    Name = NumberOfChildrenProperty,
                    Condition = CompareCondition.GreaterThan,
                    Value = (paramChildren - 1).ToString()
                });
            }

            // Every criterion is marked Required, so a page has to meet all of them to be
            // returned.
            PageDataCollection pages = DataFactory.Instance.FindPagesWithCriteria(searchRootPage, pcc);
            // With no results the repeater is hidden and the empty message shown.
            // BookingNotAvailable keeps its markup state unless the product check below changes
            // it.
            if (pages.Count < 1)
            {
                SearchResult.Visible = false;
                NoSearchResult.Visible = true;
            }
            else
            {
                // BookingNotAvailable is hidden here, but the product check below can show it
                // again.
                TotalItems = pages.Count;
                SearchResult.Visible = true;
                NoSearchResult.Visible = false;
                BookingNotAvailable.Visible = false;

                SearchResult.DataSource = pages;                
                SearchResult.DataBind();
            }

            // A requested product that is not among the results shows BookingNotAvailable in place
            // of the empty message. A non-empty list stays visible alongside it.
            if (ParamProductId != int.MinValue)
            {
                if (!pages.Any(p => p.PageLink.ID == ParamProductId))
                {
                    BookingNotAvailable.Visible = true;
                    NoSearchResult.Visible = false;
                }
            }
        }
    }
}
