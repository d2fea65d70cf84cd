using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;


using System.Web;
using System.Web.UI;

using Galvinia.Extension.SpecializedProperties;

using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.UI;

using EPiServer.Composer.Extensions;

using Galvinia.Extension.Core;
using Galvinia.Extension.UI;

namespace Galvinia.Extension.Common
{
    /// <summary>
    /// A collection of useful common methods
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings", MessageId = "System.String.Substring(System.Int32,System.Int32)", Justification = "Code is deprecated")]
    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings", MessageId = "System.String.Substring(System.Int32)", Justification = "Code is deprecated")]
    [SuppressMessage("Microsoft.Design", "CA1800:DoNotCastUnnecessarily", MessageId = "EPiServer.Framework.Initialization.Internal.Autoresolve.AutoresolveHelper.FromInstanceId(System.String)", Justification = "Legacy code and is obsolete")]
    [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Follows EPiServer pattern")]
    [Obsolete("This class has been superseded")]
    public static class Utils
    {
        #region Error handling / Debug methods

        /// <summary>
        /// This logger is not used by any of the methods shown.
        /// </summary>
        private static Logger logger = new Logger(typeof(Utils));

        /// <summary>
        /// Dump a message and exception using trace 
        /// </summary>
        [Obsolete()]
        public static void Dump(string message, Exception exception)
        {
            // The message is used as the trace category, and the exception text with its stack
            // trace is the body. A null exception throws NullReferenceException.
            Trace.WriteLine(exception.Message + "\r\n" + exception.StackTrace, message);
        }

        /// <summary>
        /// Dump a message using trace 
        /// </summary>
        [Obsolete()]
        public static void Dump(string message)
        {
            // Writes the message to trace with no category.
            Trace.WriteLine(message);
        }

        #endregion

        #region Translation methods
        /// <summary>
        /// Utilty method to fetch the correct translation for a translations key, the method will search in the currently set language,
        /// by checking the current user language setting, default language in the system and last of all English.
        /// </summary>
        /// <param name="key">The translation key to search for</param>
        /// <returns>The translated string</returns>
        /// <exception cref="ArgumentNullException">Key may not be null</exception>
        [Obsolete("Use the method Galvinia.Extension.UI.Globalization.TranslateText instead")]
        public static string TranslateText(string key)
        {
            // Kept so that old callers still compile. The lookup order and the null handling are
            // those of Globalization.TranslateText.
            return Globalization.TranslateText(key);
        }

        /// <summary>
        /// Utilty method to fetch the correct translation for a translations key, in the supplied language.
        /// Usage: Complete key for general message example: Galvinia.Extension.Common.Message.Success, when looking up the translation for tree0 properties it is often helpful to determine language using: Page.Language.Name
        /// </summary>
        /// <param name="key">Translation key to search for</param>
        /// <param name="language">The language to search for translation</param>
        /// <returns>The translation for the supplied key, in the chosen language</returns>
        /// <exception cref="ArgumentNullException">Key may not be null</exception>
        /// <exception cref="ArgumentException">Language most be a valid language code</exception>
        [Obsolete("Use the method Galvinia.Extension.UI.Globalization.TranslateText instead")]
        public static string TranslateText(string key, string language)
        {
            // The exceptions listed in the documentation come from Globalization.TranslateText,
            // not from this wrapper.
            return Globalization.TranslateText(key, language);
        }
        #endregion

        #region Plugin methods

        /// <summary>
        /// Lists all the plugins supported by the current extension context
        /// </summary>
        /// <param name="plugin">Pluginarea to search</param>
        /// <returns>PlugIndescriptor array of plugins</returns>
        [Obsolete("Use the method Galvinia.Extension.PlugIns.PlugInManager.ListSupportedExtensionPlugin instead")]
        public static PlugInDescriptor[] ListSupportedExtensionPlugin(SystemUserControlBase plugin)
        {
            // Passes the call on to PlugInManager with no change in behavior.
            return PlugIns.PlugInManager.ListSupportedExtensionPlugin(plugin);
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// Trim a series of non-empty strings separated by <c>:</c> (colon) from the front of the input string
        /// </summary>
        /// <param name="s">The input string</param>
        /// <returns>The trimmed input string</returns>
        /// <example>
        ///     in:  "aa bb:cc dd" 
        ///     out: "cc dd"
        /// </example>
        [Obsolete("Use the extension method TrimPrefix() in Galvinia.Extension.Common instead")]
        public static string TrimPrefix(string s)
        {
            // This is called as an extension method, so a null s is passed to TrimPrefix rather
            // than throwing here.
            return s.TrimPrefix();
        }

        /// <summary>
        /// Trim a string to a specific size and remove HTML chars if wanted.
        /// </summary>
        /// <param name="source">Source string to trim</param>
        /// <param name="numberOfChars">New size of string</param>
        /// <returns>The trimmed string</returns>
        [Obsolete("Use the extension method ToShorten() in Galvinia.Extension.Common instead")]
        public static string TrimDescription(string source, int numberOfChars)
        {
            // The true argument makes the shortened text have its HTML removed, which matches the
            // documented "remove HTML chars". Callers cannot turn this off.
            return source.ToShorten(numberOfChars, true);
        }
        #endregion

        #region Content function helpers

        /// <summary>
        /// Retrieves all the page level content functions for current and ancestor pages
        /// </summary>
        /// <param name="pageRef">PageRefence to start search</param>
        /// <returns>A list of content functions found on the searched paths</returns>
        [Obsolete("Use the method Global.GetAllInnerContentFunctions() instead")]
        public static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef)
		{
			// Global functions are left out by default.
			return GetAllInnerContentFunctions(pageRef, false);
		}

        /// <summary>
        /// Retrieves all the page level content functions for current and ancestor pages, and optionally the global functions
        /// </summary>
        /// <param name="pageRef">PageReference to start search</param>
        /// <param name="includeGlobalFunction">Search and include global functions</param>
        /// <returns>A list of content functions found on the searched paths</returns>
        [Obsolete("Use the method Global.GetAllInnerContentFunctions() instead")]
        public static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef, bool includeGlobalFunction)
		{
		    // Both overloads end up here, so changing how content functions are gathered only
		    // needs to happen in Global.
		    return Global.GetAllInnerContentFunctions(pageRef, includeGlobalFunction);
		}

        #endregion

        #region Misc

        /// <summary>
        /// Removes all HTML tags from a string using CompiledRegex
        /// </summary>
        /// <param name="source">Source string</param>
        /// <returns>A string without any HTML artifacts in it</returns>
        [Obsolete("Use the extension method StripHTMLTags() in Galvinia.Extension.Common instead")]
        public static string StripHTMLTags(string source)
        {
            // Passes the call on to the StripHTMLTags extension method, which receives a null
            // source as it is.
            return source.StripHTMLTags();
        }

        /// <summary>
        /// Extracts the key words from a string
        /// </summary>
        /// <param name="text">Source string to extract key words from</param>
        /// <returns>A space seperated items of key words</returns>
        [Obsolete("Use the extension method ExtractKeyWords()in Galvinia.Extension.Common instead")]
        public static string ExtractKeyWords(string text)
        {
            // The extraction rules belong to the ExtractKeyWords extension method.
            return text.ExtractKeyWords();
        }

        /// <summary>
        /// Returns an https url of the current page if SetSecureContent is true
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use the method Galvinia.Extension.Common.RequestUtilities.GetSecureUrlIfEnabled() instead")]
        public static string GetSecureUrlIfEnabled(string path)
        {
            // Whether https is used depends on RequestUtilities.
            return RequestUtilities.GetSecureUrlIfEnabled(path);
            
        }

        /// <summary>
        /// Checks the request for EPiServer AuthenticationRedirect.aspx and redirects if exist
        /// </summary>
        /// <param name="context">current context</param>
        [Obsolete("Use method Galvinia.Extension.Common.RequestUtilities.AuthenticationRedirect instead")]
        public static bool AuthenticationRedirect(HttpContext context)
        {
            // The return value tells the caller whether a redirect was handled. It is passed back
            // unchanged.
            return RequestUtilities.AuthenticationRedirect(context);
        }

        /// <summary>
        /// Shows a localized error message and redirects to access denied page with detailed error message in EPiTrace
        /// </summary>
        [Obsolete("Use method Galvinia.Extension.Core.BaseContentFunction.CommonFunctionErrorHandler() instead")]
        public static bool CommonFunctionErrorHandler(BaseContentFunction sender, string friendlyErrorMessage, Exception ex)
        {
            // The sender and the exception are forwarded as given. Logging and redirecting are
            // done by BaseContentFunction.
            return BaseContentFunction.CommonFunctionErrorHandler(sender, friendlyErrorMessage, ex);
        }

        /// <summary>
        /// Shows a localized error message and redirects to access denied page with detailed error message in EPiTrace
        /// </summary>
        [Obsolete("Use method Galvinia.Extension.Core.BaseContentFunction.CommonErrorHandler() instead")]
        public static bool CommonErrorHandler(Type sender, string friendlyErrorMessage, Exception ex)
        {
            // This is the overload for a sender given only by Type, for callers that have no
            // content function instance.
            return BaseContentFunction.CommonErrorHandler(sender, friendlyErrorMessage, ex);
        }

        /// <summary>
        /// Gets the version number of an assembly even if we don't know all the assembly names for a certain extension
        /// </summary>
        /// <param name="assemblyName">Part of the assembly name we want to version for</param>
        /// <returns>A version of the assembly as a string</returns>
        [Obsolete("Use Galvinia.Extension.Common.Reflector.GetVersionRegardlessAssemblyName instead")]
        public static string GetVersionRegardlessAssemblyName(string assemblyName)
        {
            // The name given may be only part of an assembly name. Matching is done by Reflector.
            return Reflector.GetVersionRegardlessAssemblyName(assemblyName);
        }


        /// <summary>
        /// Retrieves a property if it exists of the specified property type
        /// </summary>
        /// <param name="page">the pagedata page</param>
        /// <param name="propertyType">of the wanted PropertyData sub-part</param>
        /// <example>
        ///     Utils.GetPropertyByType(PageData, typeof(ExtensionPageProperty))
        /// </example>
        /// <returns>the actual internal PropertyData</returns>
        [Obsolete("Use Galvinia.Extension.Common.Reflector.GetPropertyByType instead")]
        public static PropertyData GetPropertyByType(PageData page, Type propertyType)
        {
            // Only the first property of the given type is returned, even if the page holds
            // several.
            return page.GetFirstPropertyByType(propertyType);
        }

        /// <summary>
        /// Checks if the script manager is registered on the current page
        /// </summary>
        /// <returns>True if it is registered, false if not</returns>
        [Obsolete("Use the method Galvinia.Extension.Common.ScriptUtilities.IsScriptManagerRegistered() instead")]
        public static bool IsScriptManagerRegistered()
        {
            // The check uses the current request's page through ScriptUtilities.
            return ScriptUtilities.IsScriptManagerRegistered();
        }


        /// <summary>
        /// Registers a script manager on the current page if not already registered
        /// </summary>
        [Obsolete("Use the method Galvinia.Extension.Common.ScriptUtilities.RegisterScriptManager() instead")]
        public static void RegisterScriptManager()
        {
            // ScriptUtilities handles the case where a script manager is already registered, so
            // calling this twice is meant to be harmless.
            ScriptUtilities.RegisterScriptManager();
        }


        /// <summary>
        /// Returns the current extension version
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use Galvinia.Extension.Common.Reflector.GetExtensionVersion() instead")]
        public static string GetExtensionVersion()
        {
            // Passes the call on to Reflector with no change.
            return Reflector.GetExtensionVersion();
        }
        #endregion

        #region EPiServer View helper methods
        /// <summary>
        /// Retrieves the current view mode
        /// </summary>
        /// <returns>Current view mode</returns>
        /// <remarks>Stored in current http context. May not be reliable when using executor</remarks>
        [Obsolete("Use method Galvinia.Extension.Common.RequestUtilities.GetViewMode() instead")]
        public static ExtensionGeneric.ViewMode GetViewMode(HttpContext context)
        {
            // The view mode comes from the given context. As the documentation notes, it may not
            // be reliable under an executor.
            return RequestUtilities.GetViewMode(context);
        }
        #endregion

        #region PageReference helper methods

        /// <summary>
        /// Gets a list of all the available pagedata versions of this page
        /// </summary>
        /// <returns>PageDataCollection of available pagadata versions</returns>
        [Obsolete("Use extension method GetAvailableVersions() for PageReference in namespace Galvinia.Extension.Common instead")]
        public static PageDataCollection GetAvailableVersions(PageReference pageLink)
        {
            // Passes the call on to the PageReference extension method GetAvailableVersions.
            return pageLink.GetAvailableVersions();
        }

        /// <summary>
        /// Gets a page data objects guid
        /// </summary>
        /// <param name="page">The page to retrieve property from</param>
        /// <returns>Guid for the page data page</returns>
        [Obsolete("Use extension method GetGuid() for PageData in namespace Galvinia.Extension.Common instead.")]
        public static Guid GetGuid(PageData page)
        {
            // The call is written with the class name so it goes to the extension method and does
            // not resolve back to this GetGuid(PageData) overload.
            return PageDataExtensions.GetGuid(page);
        }

        /// <summary>
        /// Retrieves the guid of a specified pagereference
        /// </summary>
        /// <param name="pageRef">PageReference to retrieve guid from</param>
        /// <returns>Guid for the referenced page</returns>
        [Obsolete("Use extension method for GetGuid() for PageRefence in Galvinia.Extension.Common instead")]
        public static Guid GetGuid(PageReference pageRef)
        {
            // Uses the PageReference extension method. It is called through the instance, so the
            // Utils overload is not chosen.
            return pageRef.GetGuid();
        }
        #endregion

        /// <summary>
        /// Finds a control recursive
        /// </summary>
        /// <param name="control">Control to start looking from</param>
        /// <param name="id">ID of control to find</param>
        /// <returns>The control, null if not found</returns>
        [Obsolete("Use extension method FindControlRecursive for Control in namespace EPiServer.Composer.Extensions instead.")]
        public static Control FindControl(Control control, string id)
        {
            // Searches the whole control tree under control, not only its direct children as
            // Control.FindControl does.
            return control.FindControlRecursive(id);
        }
    }
}
