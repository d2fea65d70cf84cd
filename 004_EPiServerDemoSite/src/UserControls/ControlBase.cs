/*
 * Base class for the site's user controls. It exposes the host page as the site's PageBase, a mail
 * SSL switch read from app settings, and the current community user and club, both cached per
 * control instance.
 */
using System.Web;
using System.Configuration;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Extensions;

using EPiServer;
using EPiServer.Security;
using EPiServer.PlugIn;
using EPiServer.Community.Blog;
using EPiServer.Community.Calendar;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.Club;
using EPiServer.Common;
using EPiServer.Common.Security;

namespace EPiServer.DemoSite.UserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    public class ControlBase : EPiServer.UserControlBase
    {
        private IUser _currentUser;
        private Community.Club.Club _currentClub;

        public PageBase ParentPageBase
        {
            get
            {
                return (Page as PageBase);
            }
        }

        protected bool MailEnableSsl
        {
            get
            {
                try
                {
                    // A missing or unparsable Mail.EnableSsl value makes bool.Parse throw, and the
                    // catch turns that into false; "true" in any letter case gives true.
                    return bool.Parse(ConfigurationManager.AppSettings["Mail.EnableSsl"]);
                }
                catch
                {
                    return false;
                }
            }
        }

        protected IUser CurrentUser
        {
            get
            {
                // Only a non-null user is cached, so an anonymous request asks the security
                // context again on each read.
                if (_currentUser != null) return _currentUser;

                _currentUser = EPiServer.Community.CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser;

                return _currentUser;
            }
        }

        protected Community.Club.Club CurrentClub
        {
            get
            {
                if (_currentClub == null)
                {
                    int clubID;
                    // A missing or non-numeric clubid leaves clubID at 0, which is still passed to
                    // GetClub; a null result is looked up again on the next read.
                    int.TryParse(Request.QueryString["clubid"], out clubID);
                    _currentClub = Community.Club.ClubHandler.Instance.GetClub(clubID);
                }

                return _currentClub;
            }
            set
            {
                _currentClub = value;
            }
        }

        public bool IsAdmin
        {
            get
            {
                return CurrentUser.IsAdmin();
            }
        }

        protected bool IsLoggedIn
        {
            get
            {
                // Requires both an authenticated request and a community user for it.
                return Request.IsAuthenticated && CurrentUser != null;
            }
        }
    }
}
