/*
 * Creates a club from a link whose query string carries the email (em), full name (fn), club name
 * (cn) and a check code (code), then redirects to the club page. On first load the email is
 * prefilled, and a signed-in user whose email matches is given the club at once. Otherwise
 * Confirm_Click checks the code, then either signs in the existing user for that email or creates
 * a new one, sets the forms cookie and calls RegisterClub. RegisterClub creates the club, adds and
 * publishes a news feed story, and redirects with the new club's ID.
 */
using System;
using System.Linq;
using System.Web.Security;
using EPiServer.Community;
using EPiServer.Community.Club;
using EPiServer.Community.NewsFeed;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Utilities;
using EPiServer.Web;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    public class ClubRegister : ControlBase
    {
        protected System.Web.UI.WebControls.Panel pnlRegisterClub;
        protected System.Web.UI.WebControls.TextBox Email;
        protected System.Web.UI.WebControls.TextBox Password;
        protected System.Web.UI.WebControls.ValidationSummary validationSummary;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredEmail;
        protected System.Web.UI.WebControls.RegularExpressionValidator EmailFormat;
        protected System.Web.UI.WebControls.RequiredFieldValidator valPassword;
        protected System.Web.UI.WebControls.Button Confirm;

        private string SecurityCode
        {
            // A missing code becomes an empty string, which IsValidLink always rejects.
            get { return Request.QueryString["code"] ?? string.Empty; }
        }

        private string Fullname
        {
            get
            {
                // Falls back to a translated default name, which CreateUser then splits into given
                // name and surname.
                if (string.IsNullOrEmpty(Request.QueryString["fn"]))        
                    return Translate("/book/summary/defaultfullname");

                return Request.QueryString["fn"];
            }
        }

        private string ClubName
        {
            get
            {
                string s = Request.QueryString["cn"];
                if (string.IsNullOrEmpty(s))
                {
                    // With no cn value, a new GUID is appended to a translated prefix on every
                    // read.
                    s = string.Format("{0}{1}", Translate("/book/summary/defaultcompany"), Guid.NewGuid());
                }
                return s;
            }
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if(!IsPostBack)
            {
                // The email field is filled only on the first request, so an address typed on
                // postback is kept.
                if (!string.IsNullOrEmpty(Request.QueryString["em"]))
                {
                    Email.Text = Request.QueryString["em"];
                }

                if (Request.IsAuthenticated)
                {
                    // The comparison ignores case and trims the typed email. A match redirects
                    // immediately, so the form is never shown.
                    if(CurrentUser.EMail.Equals(Email.Text.Trim(), StringComparison.InvariantCultureIgnoreCase))
                            RegisterClub(CurrentUser);
                }
            }
        }

        protected void Confirm_Click(object sender, EventArgs e)         
        {
            // The link code is checked before any user lookup. A failure is shown through the
            // email format validator.
            if (!IsValidLink())
            {
                EmailFormat.IsValid=false;
                EmailFormat.ErrorMessage = Translate("/club/registerclub/invalidemail");
                return;
            }
            
            string email = Email.Text.Trim();
            // Existing users must give the right password. Unknown emails get a new account with
            // the typed password.
            var user = CommunitySystem.CurrentContext.DefaultSecurity.GetUsersByEMail(email).FirstOrDefault();
            if (user == null)
            {
                user = CreateUser();
            }
            else
            {
                user = AuthenticateUser();
            }

            if(user != null)
            {
                // The cookie is not persistent and is keyed by the user's email, which is also the
                // user name for accounts made here.
                FormsAuthentication.SetAuthCookie(user.EMail, false);                
                RegisterClub(user);           
            }
            else
            {
                EmailFormat.IsValid=false;
                EmailFormat.ErrorMessage = Translate("/login/loginfailure");                
            }                     
        }

        private void RegisterClub(EPiServer.Common.Security.IUser user)
        {
            var club = CreateClub(user);
            if (club != null)
            {
                // Response.Redirect ends the response by default, so nothing runs after it on this
                // request.
                Response.Redirect(GetRedirectLink(club.ID));              
            }
        }
        
        private Club CreateClub(EPiServer.Common.Security.IUser user)
        {
            Club result;
            EPiServer.Common.EntityCollection eCollection;
            NewsFeedStory nStory;

            ClubHandler clubHandler = ClubHandler.Instance;
            // The club name is read twice for the constructor. The club is visible, active, open
            // to anyone who wants to join, uses the current page's language, and is owned by the
            // user.
            var newClub = new Club(ClubName, ClubName, new EPiServer.Common.UserAuthor(user))
                              {
                                  IsHidden = false,
                                  Status = EPiServer.Common.EntityStatus.Active,
                                  LanguageID = CurrentPage.LanguageID,
                                  SecurityStatus = SecurityStatus.OpenMembership,
                                  Owner = user          

                              };

            result = clubHandler.AddClub(newClub);
                    
            eCollection = new EPiServer.Common.EntityCollection { result };
            // The story can appear in both member and club feeds. It is added first and then
            // published to the user's member feed when one exists.
            nStory = new NewsFeedStory(new NewsFeedAction("actionCreateClub",
                                                          NewsFeedActionCapability.PublishInMemberFeed |
                                                          NewsFeedActionCapability.PublishInClubFeed),
                                       EPiServer.Common.AuthorHandler.Instance.ChangeAuthor(null,
                                                                                            new EPiServer.Common.
                                                                                                    UserAuthor(user)),
                                       eCollection, result);
            nStory = NewsFeedHandler.Instance.AddStory(nStory);
            var newsFeed = NewsFeedHandler.Instance.GetNewsFeedByUser(user, NewsFeedType.Member);
            if (newsFeed != null)
            {
                NewsFeedHandler.Instance.PublishStory(newsFeed, nStory);
            }
            return result;
            
        }

        private EPiServer.Common.Security.IUser CreateUser()
        {
            //Get the last name from the fullname: Is assuming that the last name is the last word in the fullname.
            string[] arrName = Fullname.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string lastName = arrName[arrName.Length - 1];
            string fistName = Fullname.Substring(0, Fullname.IndexOf(lastName));

            EPiServer.Common.Security.IUser user = null;
            string email = Email.Text.Trim();
            // The new user is built and added inside a database transaction. AddUser's return
            // value replaces the local user, so the stored user is what gets returned.
            EPiServer.Common.Data.DatabaseHandler.Instance.RunInTransaction(() =>
            { 
                    user = CommunitySystem.CurrentContext.DefaultSecurity.NewUser;
                    user.UserName = email;
                    user.EMail = email;
                    user.Password = Password.Text;
                    user.GivenName = fistName;
                    user.SurName = lastName;
                    user.Alias = Fullname;
                    user.BirthDate = DefaultSettings.DefaultUserBirthdate;
                    user = CommunitySystem.CurrentContext.DefaultSecurity.AddUser(user);
            });
            return user;            
        }

        private EPiServer.Common.Security.IUser AuthenticateUser()
        {
            string email = Email.Text.Trim();
            EPiServer.Common.Security.IUser user = null;

            // The out value is returned as it is. Confirm_Click treats a null user as a failed
            // login.
            EPiServer.Common.Security.SecurityHandler.Instance.AuthenticateUser(email, Password.Text, out user);
            return user;
        }
               
        protected bool IsValidLink()
        {
            // The expected code is the MD5 hash of the untrimmed email text, the club name and a
            // fixed seed. The link's code must equal it exactly, including case.
            string codeSource = string.Format("{0}{1}{2}", Email.Text, ClubName, "EPiServer.DemoSite.SECURITY_SEED");
            string expectedCode = codeSource.GetMD5Hash();
            return (!string.IsNullOrEmpty(SecurityCode) && SecurityCode.Equals(expectedCode, StringComparison.Ordinal));
        }

        private string GetRedirectLink(int clubId)
        {
            // Uses the club page when one is configured and the start page otherwise, adds clubid
            // to its URL, and converts the result to a friendly URL when these are enabled.
            PageData startPage = PageBase.ClubPage ?? PageBase.StartPage;
            string link = startPage.LinkURL;
            
            link = UriSupport.AddQueryString(link, "clubid", clubId.ToString());            
            if (UrlRewriteProvider.IsFurlEnabled)
            {
                var url = new UrlBuilder(link);            

                Global.UrlRewriteProvider.ConvertToExternal(url, startPage.PageLink, System.Text.Encoding.UTF8);
                link = url.ToString();
            }
            return link;
        }        
    }
}
