/*
 * Completes a room or conference reservation posted from the booking form. Page_Load reads every
 * value from the request into the page's properties and substitutes page-configured defaults for
 * blank or placeholder input. ProcessBookingRequest then draws a reservation number, and SendMail
 * mails a plain-text receipt that GetBodyMessage builds from those same properties. The summary
 * properties only hold meaningful values after a POST has gone through Page_Load, and they feed
 * both the markup and the mail body. Any exception while reading input swaps the completed panel
 * for the failed panel and exposes the exception message through ErrorMessage.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net.Mail;
using System.Text;

using EPiServer.Common.Data;
using EPiServer.Core;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.Mail.Configuration;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.Pages
{
    public class BookingAction : SimplePage
    {
        /// <summary>
        /// Key of the page property written as the first line of the mail body.
        /// </summary>
        const string Heading = "Heading";
        /// <summary>
        /// Last-resort values that the Default* properties use when the current page has no
        /// matching property value.
        /// </summary>
        private const string _defaultFullName = "Default Fullname";
        private const string _defaultEmail = "reservations@hotel.example";
        private const string _defaultPhoneNumber = "Default PhoneNumber";
        private const string _defaultCompany = "Default Company";
        /// <summary>
        /// Seed appended to the e-mail and company before hashing in ClubRegisterPageLink.
        /// </summary>
        private const string SecuritySeed = Utilities.DefaultSettings.SECURITY_SEED;

        /// <summary>
        /// Page_Load makes exactly one of these two panels visible on a POST. On a GET neither is
        /// touched, so both keep their markup visibility.
        /// </summary>
        protected HtmlGenericControl bookingCompleted;
        protected HtmlGenericControl bookingFailed;

        protected BookingType BookingType
        {
            get;
            set;
        }

        protected string ReservationNumber
        {
            get;
            set;
        }

        protected string FullName
        {
            get;
            set;
        }

        protected string Email
        {
            get;
            set;
        }

        protected string PhoneNumber
        {
            get;
            set;
        }

        protected string Company
        {
            get;
            set;
        }

        protected float TotalPrice
        {
            get;
            set;
        }

        protected DateTime FromDate
        {
            get;
            set;
        }

        protected DateTime ToDate
        {
            get;
            set;
        }

        protected int NumberOfAdults
        {
            get;
            set;
        }

        protected int NumberOfChildren
        {
            get;
            set;
        }

        protected int SelectedRoomID
        {
            get;
            set;
        }

        /// <summary>
        /// Both dates use the month name, a two-digit day and a four-digit year, written in the
        /// current culture and inserted into the translated template.
        /// </summary>
        protected string SelectedDatesString
        {
            get
            {
                return string.Format(this.Translate("/book/summary/selecteddatesstring"),
                                     this.FromDate.ToString("MMMM dd, yyyy", CultureInfo.CurrentCulture),
                                     this.ToDate.ToString("MMMM dd, yyyy", CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Holds the raw request text and is only set for conference bookings.
        /// </summary>
        protected string NumberOfAttendees
        {
            get;
            set;
        }

        protected string NumberOfAdultsString
        {
            get
            {
                // There are three cases. Zero or less gives the "noadult" text, 1 gives the
                // singular text, and 2 or more gives the plural template with the count filled in;
                // for example, 3 replaces {0} in the pluraladult text with 3.
                if (this.NumberOfAdults >= 1)
                {
                    return this.NumberOfAdults == 1 ?
                      this.Translate("/book/summary/singularadult") :
                      string.Format(this.Translate("/book/summary/pluraladult"), this.NumberOfAdults);
                }

                return this.Translate("/book/summary/noadult");
            }
        }

        protected string NumberOfChildrenString
        {
            get
            {
                // Same three cases as for adults: none, singular, or the plural template with the
                // count.
                if (this.NumberOfChildren >= 1)
                {
                    return this.NumberOfChildren == 1 ?
                        this.Translate("/book/summary/singularchild") :
                        string.Format(this.Translate("/book/summary/pluralchild"), this.NumberOfChildren);
                }

                return this.Translate("/book/summary/nochild");
            }
        }

        /// <summary>
        /// The room description as posted by the form; it is not looked up from SelectedRoomID.
        /// </summary>
        protected string SelectedRoomString
        {
            get;
            set;
        }

        protected string TotalPriceString
        {
            get
            {
                // This is plain concatenation, not a format call. The translated currency text is
                // followed by the float's default ToString, so a total of 125.5 appends "125.5" in
                // the current culture, with no rounding or fixed decimals.
                return string.Concat(this.Translate("/book/summary/currencyformat"), this.TotalPrice);
            }
        }

        protected string ClubRegisterPageLink
        {
            get
            {
                // Returns an empty string when the start page or the page its "ClubRegisterPage"
                // property points to cannot be loaded.
                PageData startPage = DataFactory.Instance.GetPage(PageReference.StartPage);
                if (startPage != null)
                {
                    PageData clubRegisterPage = DataFactory.Instance.GetPage((PageReference)startPage["ClubRegisterPage"]);
                    if (clubRegisterPage != null)
                    {
                        // The URL is made absolute so it can be followed from the mail. Name,
                        // e-mail and company are added as the fn, em and cn query values.
                        string linkUrl = UriSupport.AbsoluteUrlFromUIBySettings(clubRegisterPage.LinkURL);
                        linkUrl = UriSupport.AddQueryString(linkUrl, "fn", FullName);
                        linkUrl = UriSupport.AddQueryString(linkUrl, "em", Email);
                        linkUrl = UriSupport.AddQueryString(linkUrl, "cn", Company);

                        // The code is the GetMD5Hash value of e-mail, company and seed
                        // concatenated with no separator, so a different e-mail or company yields
                        // a different code.
                        var key = string.Format("{0}{1}{2}", Email, Company, SecuritySeed).GetMD5Hash();
                        linkUrl = UriSupport.AddQueryString(linkUrl, "code", key);

                        // With friendly URLs enabled, the built link is converted to its external
                        // form against the register page.
                        if (UrlRewriteProvider.IsFurlEnabled)
                        {
                            UrlBuilder href = new UrlBuilder(linkUrl);
                            Global.UrlRewriteProvider.ConvertToExternal(href, clubRegisterPage.PageLink, System.Text.Encoding.UTF8);
                            linkUrl = href.ToString();
                        }

                        return linkUrl;
                    }
                }

                return string.Empty;
            }
        }

        protected string ErrorMessage
        {
            get;
            set;
        }

        private string DefaultFullName
        {
            get
            {
                // Each Default* property prefers the page's own property value and only uses the
                // constant when that value is null or empty.
                string defaultFullName = this.CurrentPage.GetPropertyValueString("DefaultFullName");
                if (!string.IsNullOrEmpty(defaultFullName))
                {
                    return defaultFullName;
                }
                return _defaultFullName;
            }
        }

        private string DefaultEmail
        {
            get
            {
                string defaultEmail = this.CurrentPage.GetPropertyValueString("DefaultEmail");
                if (!string.IsNullOrEmpty(defaultEmail))
                {
                    return defaultEmail;
                }
                return _defaultEmail;
            }
        }

        private string DefaultPhoneNumber
        {
            get
            {
                string defaultPhoneNumber = this.CurrentPage.GetPropertyValueString("DefaultPhoneNumber");
                if (!string.IsNullOrEmpty(defaultPhoneNumber))
                {
                    return defaultPhoneNumber;
                }
                return _defaultPhoneNumber;
            }
        }

        private string DefaultCompany
        {
            get
            {
                string defaultCompany = this.CurrentPage.GetPropertyValueString("DefaultCompany");
                if (!string.IsNullOrEmpty(defaultCompany))
                {
                    return defaultCompany;
                }
                return _defaultCompany;
            }
        }

        private bool MailEnableSsl
        {
            get
            {
                try
                {
                    // bool.Parse throws for a missing setting or for text other than true or false
                    // (case-insensitive), so any such value means no SSL.
                    return bool.Parse(ConfigurationManager.AppSettings["Mail.EnableSsl"]);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only POST requests are processed. Assignments happen in order, so a parse failure stops
        /// reading at that point and jumps to the failed panel, with only the earlier properties
        /// set.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Ignore if executed via GET
            if (string.Equals("GET", this.Request.RequestType, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                // Request[...] searches the query string, form, cookies and server variables, so
                // each value may come from either the URL or the posted form.
                string bookingType = Request["bookingType"];
                if (bookingType == null)
                {
                    // A missing booking type is reported as a failure through the catch below,
                    // rather than defaulting to None.
                    throw new ArgumentNullException("BookingType", "BookingType was null");
                }
                this.BookingType = (BookingType)Enum.Parse(typeof(BookingType), bookingType);

                this.FullName = Request["fullName"];
                // Input equal to the translated placeholder text counts as not entered, so leaving
                // the form hint unchanged still yields the page default.
                if (string.IsNullOrEmpty(this.FullName) || string.Equals(this.FullName, this.Translate("/book/summary/defaultfullname")))
                {
                    this.FullName = this.DefaultFullName;
                }
                this.Email = Request["email"];
                if (string.IsNullOrEmpty(this.Email) || string.Equals(this.Email, this.Translate("/book/summary/defaultemail")))
                {
                    this.Email = this.DefaultEmail;
                }
                this.PhoneNumber = Request["phoneNumber"];
                if (string.IsNullOrEmpty(this.PhoneNumber) || string.Equals(this.PhoneNumber, this.Translate("/book/summary/defaultphonenumber")))
                {
                    this.PhoneNumber = this.DefaultPhoneNumber;
                }
                // DateTime.Parse follows the current culture, so posted dates must match the
                // server's culture; a missing value throws and shows the failed panel.
                this.FromDate = DateTime.Parse(Request["fromDate"]);
                this.ToDate = DateTime.Parse(Request["toDate"]);
                // Conference bookings read attendees and company. All other bookings read adult
                // and child counts, which int.Parse requires to be present and numeric.
                if (this.BookingType == BookingType.Conference)
                {
                    this.NumberOfAttendees = Request["numberOfAttendees"];
                    this.Company = Request["company"];
                    if (string.IsNullOrEmpty(this.Company) || string.Equals(this.Company, this.Translate("/book/summary/defaultcompany")))
                    {
                        this.Company = this.DefaultCompany;
                    }
                }
                else
                {
                    this.NumberOfAdults = int.Parse(Request["numberOfAdults"]);
                    this.NumberOfChildren = int.Parse(Request["numberOfChildren"]);
                }
                // Room id, room text and total price are read for every booking type; float.Parse
                // also follows the current culture's decimal separator.
                this.SelectedRoomID = int.Parse(Request["selectedRoomID"]);
                this.SelectedRoomString = Request["selectedRoomString"];
                this.TotalPrice = float.Parse(Request["totalPrice"]);

                // The mail goes from the site's default sender address to the guest's e-mail,
                // which may itself be the configured default e-mail.
                this.ProcessBookingRequest(EPiServerMailSection.Instance.CurrentSite.EditorElement.DefaultFromAddress, this.Email, DatabaseHandler.Instance, MailEnableSsl);

                // This point is reached even when sending failed, because ProcessBookingRequest
                // catches mail errors itself and only records them in ErrorMessage.
                this.bookingCompleted.Visible = true;
                this.bookingFailed.Visible = false;
            }
            catch (Exception ex)
            {
                this.bookingCompleted.Visible = false;
                this.bookingFailed.Visible = true;
                this.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// The reservation number is set before mailing so that GetBodyMessage can include it.
        /// Random.Next excludes its upper bound, so values run from 10000 to 99998.
        /// </summary>
        private void ProcessBookingRequest(string mailFrom, string mailTo, DatabaseHandler databaseHandler, bool enableSsl)
        {
            //Generates a reservation unique (enough) 5 number string.
            this.ReservationNumber = new Random().Next(10000, 99999).ToString();
            try
            {
                this.SendMail(mailFrom, mailTo, databaseHandler, enableSsl);
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
            }
        }

        private void SendMail(string mailFrom, string mailTo, DatabaseHandler databaseHandler, bool enableSsl)
        {
            // The mail is built and sent inside RunInTransaction; the delegate itself does no
            // database work.
            databaseHandler.RunInTransaction(
                delegate
                {
                    var message = new MailMessage(new MailAddress(mailFrom), new MailAddress(mailTo));
                    message.Subject = this.Translate("/book/mail/reservationreceipt");
                    message.IsBodyHtml = false;
                    message.Body = GetBodyMessage();

                    // An SmtpClient with no host set takes its server settings from application
                    // configuration; only SSL is set here.
                    var smtpClient = new SmtpClient
                    {
                        EnableSsl = enableSsl
                    };

                    smtpClient.Send(message);
                    message.Dispose();
                });
        }

        /// <summary>
        /// Each section is a translated label line followed by its value, with a blank line between
        /// sections. Conference mails add the club registration link after the heading and list
        /// attendees instead of adult and child counts. The price comes last and has no trailing
        /// newline.
        /// </summary>
        private string GetBodyMessage()
        {
            StringBuilder messageBodyBuilder = new StringBuilder();
            messageBodyBuilder.AppendFormat("{0}{1}", CurrentPage[Heading], Environment.NewLine);
            if (this.BookingType == BookingType.Conference)
            {
                messageBodyBuilder.AppendFormat("{0}", Environment.NewLine);
                messageBodyBuilder.AppendFormat("{0}{1}", this.Translate("/book/mail/clublink"), Environment.NewLine);
                messageBodyBuilder.AppendFormat("{0}{1}", this.ClubRegisterPageLink, Environment.NewLine);
            }
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}{3}", this.Translate("/book/summary/reservationnumber"), Environment.NewLine, this.ReservationNumber, Environment.NewLine);
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}{3}", this.Translate("/book/summary/reservedfor"), Environment.NewLine, this.FullName, Environment.NewLine);
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}{3}{4}{5}", this.Translate("/book/summary/contactinfo"), Environment.NewLine, this.Email, Environment.NewLine, this.PhoneNumber, Environment.NewLine);
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}{3}", this.Translate("/book/summary/selecteddates"), Environment.NewLine, this.SelectedDatesString, Environment.NewLine);
            messageBodyBuilder.Append(Environment.NewLine);
            if (this.BookingType == BookingType.Conference)
            {
                messageBodyBuilder.AppendFormat("{0}{1}{2}{3}", this.Translate("/book/summary/attendees"), Environment.NewLine, this.NumberOfAttendees, Environment.NewLine);
            }
            else
            {
                messageBodyBuilder.AppendFormat("{0}{1}{2}{3}{4}{5}", this.Translate("/book/summary/guests"), Environment.NewLine, this.NumberOfAdultsString, Environment.NewLine, this.NumberOfChildrenString, Environment.NewLine);
            }
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}{3}", this.Translate("/book/summary/selectedroom"), Environment.NewLine, this.SelectedRoomString, Environment.NewLine);
            messageBodyBuilder.Append(Environment.NewLine);
            messageBodyBuilder.AppendFormat("{0}{1}{2}", this.Translate("/book/summary/totalprice"), Environment.NewLine, this.TotalPriceString);
            return messageBodyBuilder.ToString();
        }
    }
}
