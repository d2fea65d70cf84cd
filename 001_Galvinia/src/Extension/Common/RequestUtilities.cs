/*
 * Request helpers for edit screens: a Forms login redirect, moving a URL onto the UI host, cache
 * suppression and reading the view mode.
 */
using System;
using System.Web;
using System.Configuration;
using System.Web.Configuration;
using System.Web.Security;
using static EPiServer.UriSupport;
using Galvinia.Extension.Core;
using static Galvinia.Extension.Core.ExtensionGeneric;

namespace Galvinia.Extension.Common
{
	public static class RequestUtilities
	{
		public static bool AuthenticationRedirect(HttpContext context)
		{
			// Reads the root web.config on every call. The redirect happens only for an anonymous
			// user under Forms mode, and it ends the response.
			Configuration configuration = WebConfigurationManager.OpenWebConfiguration("/");
			AuthenticationSection authentication = (AuthenticationSection)configuration.GetSection("system.web/authentication");
			if (context.User != null && !context.User.Identity.IsAuthenticated && AuthenticationMode.Forms == authentication.Mode)
			{
				FormsAuthentication.RedirectToLoginPage();
				context.Response.End();
				return true;
			}
			return false;
		}

		public static string GetSecureUrlIfEnabled(string path)
		{
			var uriBuilder = new UriBuilder(path) { Scheme = UIUrl.Scheme, Port = UIUrl.Port, Host = UIUrl.Host };
			return uriBuilder.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Tells the browser not to keep the response, so edit screens always show current data.
		/// </summary>
		public static void DisableBrowserCache()
		{
			HttpResponse response = HttpContext.Current.Response;
			response.Cache.SetCacheability(HttpCacheability.NoCache);
			response.Cache.SetNoStore();
			response.Cache.SetExpires(DateTime.Now.AddDays(-1));
		}

		public static ViewMode GetViewMode(HttpContext context)
		{
			string rawViewMode = context.Request["DE_VM"];
			if(string.IsNullOrEmpty(rawViewMode))
			{
				return ViewMode.ExtensionNormalMode;
			}

			// Parsing ignores case. A value that is neither a member name nor a number throws
			// ArgumentException.
			return (ViewMode)Enum.Parse(typeof(ViewMode), rawViewMode, true);
		}
	}
}
