/*
 * Static helpers that pick the UI culture, apply it and content language to the request, and
 * translate prefixed language keys with an English fallback.
 */
using System;
using System.Threading;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.Personalization;

namespace Galvinia.Extension.UI
{
    public static class Globalization
    {
        public static void SetUICulture()
        {
            string culture = GetUICulture();
            UserInterfaceLanguage.Instance.SetCulture(culture);
        }

        /// <summary>
        /// The order is the profile language if profiles are enabled and it is set, then the
        /// configured UI culture unless it is "auto", then the preferred content culture.
        /// </summary>
        public static string GetUICulture()
        {
            if (EPiServerProfile.Enabled && !String.IsNullOrEmpty(EPiServerProfile.Current.Language))
            {
                return EPiServerProfile.Current.Language;
            }

            if (GlobalizationSettings.UICultureLanguageCode != "auto")
            {
                return GlobalizationSettings.UICultureLanguageCode;
            }

            return ContentLanguage.PreferredCulture.Name;
        }

        public static void SetContentLanguage()
        {
            ContentLanguage.Instance.SetCulture();
        }

        /// <summary>
        /// The shorter overloads default to the current UI culture and to adding the prefix.
        /// </summary>
        public static string TranslateText(string key)
        {
            return TranslateText(key, GetUICulture(), true);

        }
        public static string TranslateText(string key, bool usePrefix)
        {
            return TranslateText(key, GetUICulture(), usePrefix);
        }
        public static string TranslateText(string key, string language)
        {
            return TranslateText(key, language, true);
        }

        /// <summary>
        /// Keys without the "/Galvinia/Plugin" prefix get it added, with a slash inserted if missing.
        /// The prefix check ignores case.
        /// </summary>
        public static string TranslateText(string key, string language, bool usePrefix)
        {            
            string prefix =  "/Galvinia/Plugin";

            // Example: "Edit/Foo" and "/Edit/Foo" both become "/Galvinia/Plugin/Edit/Foo", while a
            // key already starting with the prefix, or usePrefix false, is used unchanged.
            if(usePrefix && !key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {              
                prefix = key.StartsWith("/") ? prefix + key : prefix + "/" + key;
            }
            else
            {
                prefix = key;
            }

            string fallbackLanguage = "en";
            string missingTextFormat = "[Missing text {0} for {1}]";
            string text = string.Empty;
            // Without a language, the translation uses the current context, and the thread's UI
            // culture tag is kept for the missing-text check below.
            if (string.IsNullOrEmpty(language))
            {
                language = Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
                text = LanguageManager.Instance.Translate(prefix);
            }
            else
            {
                text = LanguageManager.Instance.Translate(prefix, language);
            }

            // Because && binds tighter than ||, English is used when the text is empty, or when
            // the language is not "en" and the text equals the missing-text pattern for that key
            // and language.
            if (string.IsNullOrEmpty(text) || language != fallbackLanguage && text.Equals(string.Format(missingTextFormat, prefix, language)))
            {
                text = LanguageManager.Instance.Translate(prefix, fallbackLanguage);
            }
            return text;
        }
    }
}
