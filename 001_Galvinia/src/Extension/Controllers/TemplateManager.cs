/*
 * Manages page templates kept as children of a template container page: listing, saving a page as
 * a template, editing settings, deleting, and creating pages from a template. A template is an
 * Extension page whose specialized data, serialized into the ExtensionPageProperty property, holds
 * a TemplatePageSetting with a name. VisibleInMenu serves as the template's enabled flag. Methods
 * that change templates clear the local function bar cache afterwards. New pages are made either
 * by copying a template or by building a language branch from it. In both cases a leading
 * "Template - " prefix is removed from the name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Cache;

using EPiServer;
using EPiServer.Data;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.DataAbstraction;
using EPiServer.Personalization;
using EPiServer.Security;
using Galvinia.Extension.SpecializedProperties;

namespace Galvinia.Extension.Controllers
{
    public class TemplateManager
    {
        private static readonly Logger logger = new Logger(typeof(TemplateManager));
        private const string c_TemplatePrefix = "Template - ";
        private const int maxNameLength = 254;

        /// <summary>
        /// Example: allowed page types {5, 7} keep only the enabled templates whose page type ID is
        /// 5 or 7. An empty AllowedPageTypes array lets through every enabled template.
        /// </summary>
        public static List<ExtensionTemplate> ListAllowedTemplates(PageReference pageLink)
        {
            PageData currentPage = DataFactory.Instance.GetPage(pageLink);
            PageType currentPageType = PageType.Load(currentPage.PageTypeID);
            int[] AllowedTemplatesType = currentPageType.AllowedPageTypes;
            List<ExtensionTemplate> tList = TemplateManager.List(true); // only the page that visible in menu.
            if (AllowedTemplatesType.Length > 0)
            {
                return tList.Where(t => AllowedTemplatesType.Contains<int>(t.OriginalPage.PageTypeID)).ToList();
            }
            else
            {
                return tList;
            }
        }

        public static List<ExtensionTemplate> List()
        {
            List<ExtensionTemplate> tList = new List<ExtensionTemplate>();
            // Templates are read from the container of the start page, in the master language.
            // Children that are not Extension pages are skipped.
            PageReference templateContainer = ContainerManager.GetTemplateContainer(PageReference.StartPage);
            PageDataCollection tCollection = DataFactory.Instance.GetChildren(templateContainer, LanguageSelector.MasterLanguage());
            foreach (PageData tData in tCollection)
            {
                if (PageDataManager.IsExtensionPage(tData))
                {
                    TemplatePageSetting tSetting = GetTemplatePageSetting(tData);
                    tList.Add(new ExtensionTemplate(tData, tSetting));
                }
            }
            return tList;
        }

        /// <summary>
        /// VisibleInMenu acts as the enabled flag that UpdateTemplatePage sets.
        /// </summary>
        public static List<ExtensionTemplate> List(bool visibleInMenu)
        {
            return List().Where(t => t.OriginalPage.VisibleInMenu == visibleInMenu).ToList();
        }

        /// <summary>
        /// Delete Template from Template Holder and clear cache
        /// </summary>
        /// <param name="templateLink"></param>
        public static bool DeleteTemplate(PageReference templateLink)
        {
            return DeleteTemplate(templateLink, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Delete a Template from Template Holder by given AccessLevel and clear cache
        /// </summary>
        /// <param name="templateLink"></param>
        /// <param name="access"></param>
        public static bool DeleteTemplate(PageReference templateLink, AccessLevel access)
        {
            try
            {
                // The true argument forces the delete. Only EPiServerException is caught and
                // turned into false; any other exception propagates.
                DataFactory.Instance.Delete(templateLink, true, access);
                ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
                return true;
            }
            catch (EPiServerException ex)
            {
                logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the template in three saves. First, a default page of the same type is saved
        /// under the template container, holding only the required, editable, non-metadata values
        /// of the source. Next, a language branch is created from the source page into it. Last,
        /// UpdateTemplatePage stores the settings and publishes. Returns the link of that published
        /// version.
        /// </summary>
        public static PageReference SaveAsTemplatePage(PageReference pageLink, string name, string desc, string iconUrl, bool enabled)
        {
            // get template container
            PageReference templateContainer = ContainerManager.GetTemplateContainer(pageLink);
            PageData pageData = DataFactory.Instance.GetPage(pageLink);
            PageData newPage = DataFactory.Instance.GetDefaultPageData(templateContainer, pageData.PageTypeID);
            // get required properties
            System.Collections.Generic.IEnumerable<PropertyData> requiredProperties = pageData.Property.
                Where(p => p.IsRequired && p.DisplayEditUI == true && p.IsMetaData == false);
            foreach (PropertyData p in requiredProperties)
            {
                newPage[p.Name] = p.Value;
            }

            string pageName = string.Format("{0}{1}", c_TemplatePrefix, pageData.PageName);
            // Example: a prefixed name of 260 characters is cut to its first 254.
            newPage.PageName = pageName.Length > maxNameLength ? pageName.Substring(0, maxNameLength) : pageName;
            PageReference savedPage = DataFactory.Instance.Save(newPage, SaveAction.Save);
            PageReference referenceLink = PageDataManager.CreateLanguageBranch(pageData.PageLink, pageData.LanguageBranch, savedPage, newPage.MasterLanguageBranch, true);
            referenceLink = UpdateTemplatePage(DataFactory.Instance.GetPage(referenceLink), name, desc, iconUrl, enabled);
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            return referenceLink;
        }

        /// <summary>
        /// Returns a new setting when the page has no specialized data or no setting, so this
        /// method does not return null.
        /// </summary>
        public static TemplatePageSetting GetTemplatePageSetting(PageData pageData)
        {
            PageReference templateLink = pageData.PageLink;
            SpecializedExtensionPageData tDataObj = PageDataManager.LoadSpecializedPageData(templateLink);
            if (tDataObj == null || tDataObj.TemplatePageSetting == null)
            {
                return new TemplatePageSetting();
            }
            return tDataObj.TemplatePageSetting;
        }

        /// <summary>
        /// Works on a writable clone and saves with Publish and ForceNewVersion, so each update
        /// publishes a separate version. The page name becomes the template's display name, and
        /// enabled is stored as VisibleInMenu. Requires the page to have specialized data, because
        /// tDataObj is used without a null check.
        /// </summary>
        public static PageReference UpdateTemplatePage(PageData pageData, string name, string description, string iconUrl, bool enabled)
        {
            PageReference templateLink = pageData.PageLink;
            SpecializedExtensionPageData tDataObj = PageDataManager.LoadSpecializedPageData(templateLink);
            if (tDataObj.TemplatePageSetting == null)
                tDataObj.TemplatePageSetting = new TemplatePageSetting();
            tDataObj.TemplatePageSetting.Name = name;
            tDataObj.TemplatePageSetting.Description = description;
            tDataObj.TemplatePageSetting.ImageUrl = iconUrl;
            pageData = pageData.CreateWritableClone();
            pageData["ExtensionPageProperty"] = tDataObj.Serialize();
            pageData.PageName = name;
            pageData.VisibleInMenu = enabled;
            DataFactory.Instance.Save(pageData, SaveAction.Publish | SaveAction.ForceNewVersion);
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            return pageData.PageLink;
        }

        [Obsolete("Use CreatePageFromTemplate(PageReference, PageReference")]
        public static PageReference CreatePageFromTemplate(PageReference parentLink, int templateID)
        {
            return CreatePageFromTemplate(parentLink, new PageReference(templateID));
        }

        /// <summary>
        /// Copies the template under parentLink, with Read access required on the source and Create
        /// access on the parent. It then clears the template setting on the copy and saves a new
        /// version with the unprefixed name. That version also gets the current time as its
        /// start-publish and created dates.
        /// </summary>
        public static PageReference CreatePageFromTemplate(PageReference parentLink, PageReference templateLink)
        {
            PageReference newLink = DataFactory.Instance.Copy(templateLink, parentLink, AccessLevel.Read, AccessLevel.Create, false, false);
            PageData templateData = DataFactory.Instance.GetPage(templateLink);
            PageData newData = DataFactory.Instance.GetPage(newLink);
            string name = RemoveTemplatePrefix(templateData.PageName);
            ClearTemplateStatus(newData.PageLink);
            // Re-read because ClearTemplateStatus has just saved a new version, so the clone
            // starts from that version.
            newData = DataFactory.Instance.GetPage(newLink).CreateWritableClone();
            newData.PageName = name;
            newData["PageStartPublish"] = DateTime.Now;
            newData["PageCreated"] = DateTime.Now;
            DataFactory.Instance.Save(newData, SaveAction.Save | SaveAction.ForceNewVersion);
            return newData.PageLink;
        }

        /// <summary>
        /// Creates a default page of the template's page type in targetLanguage under parentLink
        /// and saves it. It then builds a language branch from the template into that page and
        /// returns the link CreateLanguageBranch gives back.
        /// </summary>
        public static PageReference CreatePageFromTemplate(PageReference parentLink, PageReference templateLink, string targetLanguage)
        {
            PageData templateData = DataFactory.Instance.GetPage(templateLink);
            PageData newData = DataFactory.Instance.GetDefaultPageData(parentLink, templateData.PageTypeID, new LanguageSelector(targetLanguage));
            newData.PageName = RemoveTemplatePrefix(templateData.PageName);
            newData["PageStartPublish"] = DateTime.Now;
            newData["PageCreated"] = DateTime.Now;
            PageReference newLink = DataFactory.Instance.Save(newData, SaveAction.Save);
            newLink = PageDataManager.CreateLanguageBranch(templateLink, templateData.LanguageBranch, newData.PageLink, targetLanguage, true);
            return newLink;
        }

        /// <summary>
        /// The prefix is removed only at the start of the name: "Template - News" becomes "News",
        /// while "My Template - News" is left unchanged.
        /// </summary>
        internal static string RemoveTemplatePrefix(string name)
        {
            if (name.IndexOf(c_TemplatePrefix) == 0)
                return name.Substring(c_TemplatePrefix.Length);
            return name;
        }

        /// <summary>
        /// Replaces the template setting of a page with a newly constructed one and saves it as a
        /// new version. Pages without specialized data are left untouched.
        /// </summary>
        internal static void ClearTemplateStatus(PageReference pageLink)
        {
            SpecializedExtensionPageData pageData = PageDataManager.LoadSpecializedPageData(pageLink);
            if (pageData == null)
                return;
            pageData.TemplatePageSetting = new TemplatePageSetting();
            PageDataManager.SaveSpecializedPageData(pageLink, pageData, SaveAction.Save | SaveAction.ForceNewVersion);
        }

        /// <summary>
        /// True only for a container page whose container property has settings with CustomPageType
        /// Template. Any missing piece gives false.
        /// </summary>
        public static bool IsTemplateHolderPage(PageData page)
        {
            if (PageDataManager.IsContainerPage(page) == false)
            {
                return false;
            }
            // get specialized property
            ContainerPageProperty property = ContainerManager.GetContainerPageProperty(page);
            // Not a Extension Page or Container Page
            if (property == null)
            {
                return false;
            }
            // Not a Extension Page or Container Page
            if (property.ContainerPageSettings == null)
            {
                return false;
            }
            if (property.ContainerPageSettings.CustomPageType == ExtensionGeneric.ContainerCustomPageType.Template)
                return true;
            return false;
        }

        public static bool IsTemplateHolderPage(PageReference pageLink)
        {
            PageData page = DataFactory.Instance.GetPage(pageLink);
            return IsTemplateHolderPage(page);
        }

        /// <summary>
        /// A page counts as a template when it is an Extension page whose specialized data holds a
        /// setting with a non-empty Name, wherever the page is stored.
        /// </summary>
        public static bool IsTemplatePage(PageData page)
        {
            if (PageDataManager.IsExtensionPage(page) == false)
                return false;
            SpecializedExtensionPageData specializedData = PageDataManager.LoadSpecializedPageData(page.PageLink);
            return specializedData != null && specializedData.TemplatePageSetting != null && !string.IsNullOrEmpty(specializedData.TemplatePageSetting.Name);
        }

        public static bool IsTemplatePage(PageReference pageLink)
        {
            PageData page = DataFactory.Instance.GetPage(pageLink);
            return IsTemplatePage(page);
        }
    }
}
