#region

using System;
using System.Web.UI;
using System.Security.Cryptography;
using EPiServer.DemoSite.Utilities;

#endregion

namespace EPiServer.DemoSite.Extensions
{
    public static class ExtensionMethods
    {
        #region other extension
        public static void RegisterClientScriptFile(this Page page, string scriptKey, string url)
        {
            // The key is scoped to the page type, so a second include with the same key is ignored
            // and a script loads once per page.
            page.ClientScript.RegisterClientScriptInclude(page.GetType(), scriptKey, url);
        }

        public static bool HasValidPassword(this EPiServer.Common.Security.IOpenIdUser user)
        {
            // Compares case-insensitively, so hex hashes in either case match the stored password.
            return user.PasswordSalt.HashString(DefaultSettings.SECURITY_SEED).ToUpper() == user.Password.ToUpper();
        }
        #endregion
    }
}
