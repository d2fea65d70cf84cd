/*
 * Reads the Google Maps key for the current site from appSettings under "GoogleMapKey_" plus the
 * site ID; a missing entry gives null.
 */
using System.Web.Configuration;
using EPiServer.Shell;
using EPiServer.Configuration;

namespace EPiServer.DemoSite.DynamicContents
{
    public class MapDynamicContentConfiguration
    {
        public static string GetGoogleMapKey()
        {
            string siteId = Settings.Instance.Parent.SiteId;
            return WebConfigurationManager.AppSettings[string.Format("GoogleMapKey_{0}", siteId)];
        }
    }
}
