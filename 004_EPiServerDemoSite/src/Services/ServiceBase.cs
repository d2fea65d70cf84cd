/*
 * Base for service classes, giving them the current community user from the request's security
 * context and shortcuts to the language manager's translations.
 */
using EPiServer.Common.Security;
using EPiServer.Community;
using EPiServer.Core;

namespace EPiServer.DemoSite.Services
{
    public class ServiceBase
    {
        protected IUser CurrentUser
        {
            get
            {
                return CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser;
            }
        }

        protected string Translate(string key)
        {
            return LanguageManager.Instance.Translate(key);
        }

        /// <summary>
        /// Translates the key for the named language rather than leaving the choice to the language
        /// manager.
        /// </summary>
        protected string Translate(string key, string language)
        {
            return LanguageManager.Instance.Translate(key, language);
        }
    }
}
