/*
 * Prepares the signed-in user's profile panel. It registers the panel's scripts and styles,
 * exposes a club page URL template to client script, and configures two child controls. The image
 * uploader is set to upload the avatar for the current user's ID, and the interests textarea
 * starts from the user's Interests attribute.
 */
#region Imports

using System;
using System.ComponentModel.Composition;

using EPiServer.Community;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Utilities;
using EPiServer.Web;

using log4net;

#endregion

namespace EPiServer.DemoSite.UserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    public partial class ProfilePanel : ControlBase
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProfilePanel));

        #endregion

        #region Properties

        protected string ProfileDataInJSON { get; set; }

        /// <summary>
        /// Returns the club page link with clubid set to the literal {CLUB_ID} token. The link is
        /// converted to its friendly external form when friendly URLs are enabled, and is empty
        /// when no club page exists.
        /// </summary>
        protected string ClubPageUrlPattern
        {
            get
            {
                if (PageBase.ClubPage == null) return string.Empty;
                var url = PageBase.ClubPage.LinkURL;
                url = UriSupport.AddQueryString(url, "clubid", "{CLUB_ID}");

                if(UrlRewriteProvider.IsFurlEnabled)
                {
                    var result = new UrlBuilder(url);
                    Global.UrlRewriteProvider.ConvertToExternal(result, PageBase.ClubPage.PageLink, System.Text.Encoding.UTF8);
                    url = result.ToString();
                }
                return url;
            }
        }

        #endregion

        #region Methods

        #region Event handling

        protected void Page_Load(object sender, EventArgs e)
        {
            // Emits DemoSite.ClubPageTemplate as a global script variable holding the pattern; the
            // key limits it to one block per control type.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "jqueryProfilePanelClubPagePattern", "DemoSite.ClubPageTemplate = '" + ClubPageUrlPattern + "';", true);

            this.Page.RegisterClientScriptFile("jquery.ui.datepicker.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.datepicker.js"));
            this.Page.RegisterClientScriptFile("jquery.profilepanel.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.profilepanel.js"));
            this.Page.RegisterClientScriptFile("jquery.instantprofile.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.instantprofile.js"));
            this.Page.RegisterClientScriptFile("jquery.selectbox-0.5.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.selectbox-0.5.js"));
            this.Page.RegisterCSSFile("selectbox.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/selectbox.css"));
            
            this.Page.RegisterCSSFile("smoothness.jquery.ui.core.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.core.css"));
            this.Page.RegisterCSSFile("smoothness.jquery.ui.slider.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.slider.css"));
            this.Page.RegisterCSSFile("smoothness.jquery.ui.datepicker.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.datepicker.css"));
            this.Page.RegisterCSSFile("smoothness.jquery.ui.theme.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.theme.css"));
            this.Page.RegisterCSSFile("smoothness.jquery.ui.datepicker.custom.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.datepicker.custom.css"));

            // The upload type is set on every request, before the anonymous check.
            instantChangeImage.UploadType = DemoSite.UploadType.UploadUserAvatar;

            // Anonymous visitors get only the scripts, the styles and the upload type.
            if (CurrentUser == null)
                return;

            // The object id and upload right are assigned only on the first load, not on
            // postbacks.
            if (!IsPostBack)
            {
                instantChangeImage.ObjectIdToUpload = CurrentUser.ID.ToString();
                instantChangeImage.HasUploadAccessRight = true;
            }

            // Interests are reloaded on every request and are empty when the attribute is missing.
            InterestsControl.InitValue = CurrentUser.GetAttributeValue<string>("Interests") ?? string.Empty;
        }

        #endregion

        #endregion
    }
}
