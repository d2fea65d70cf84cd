/*
 * Base class for edit pages whose OnInit redirects unauthenticated requests and stops before base
 * initialization runs. Otherwise it turns off browser caching, initializes the page and then sets
 * content language and UI culture through Globalization. The default constructor passes 0 as the
 * enabled options and the culture-support option as disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using EPiServer;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.Personalization;
using EPiServer.UI;
using EPiServer.Web;
namespace Galvinia.Extension.UI
{
    public class EditPageBase:SystemPageBase
    {
        public EditPageBase():base(0, EPiServer.Web.PageExtensions.CultureSupport.OptionFlag){}

        public EditPageBase(int enable,int disable):base(enable,disable){}

        protected override void OnInit(EventArgs e)
        {
            if (RequestUtilities.AuthenticationRedirect(this.Context))
               return;
            RequestUtilities.DisableBrowserCache();
            base.OnInit(e);
            Globalization.SetContentLanguage();
            Globalization.SetUICulture();    
        }
        public string CurrentUICulture
        {
            get
            {
                return Globalization.GetUICulture();
            }
        }
        /// <summary>
        /// This is the content language, which can differ from CurrentUICulture when a profile or
        /// configured UI language is set.
        /// </summary>
        public string CurrentContentLanguage
        {
            get
            {
                return EPiServer.Globalization.ContentLanguage.PreferredCulture.Name;
            }
        }
    }
}
