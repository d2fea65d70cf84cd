/*
 * Builds XML strings for a page's version list and for its enabled languages, for display in the
 * edit toolbar. Page_Load reads the "mode" query value and the current page link. It then fills
 * the version collection either from every language the user may edit (any mode other than "0") or
 * from the current page's language only. VersionXmlData passes that collection to
 * VersionListHandler.GenerateXml, while LanguageBranchXmlData builds a separate list of
 * per-language edit links. Both properties depend on Page_Load having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace Galvinia.Extension.UI.Edit.Controls
{
    using global::EPiServer.PlugIn;
    using global::Galvinia.Extension.PlugIns;

    /// <summary>
    /// Control used for showing versions of a page, both in the standard edit interface and in the Extension edit interface
    /// </summary>
    [ExtensionGuiPlugInAttribute(
        Area = ExtensionPlugInArea.Toolbar,
        RequiredAccess = AccessLevel.Create,
        Url = "~/Galvinia/Plugin/Extension/UI/Edit/Controls/VersionList.ascx",
        DisplayName = "Versions",
        Description = "Show versions of page",
        RequireLicenseForLoad = false,
        LanguagePath = "/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/Versions")]
    public class VersionList : global::EPiServer.UserControlBase
    {
        /// <summary>
        /// Starts as an empty collection so that mode 1 can AddRange onto it, and so that a user
        /// without edit access in mode 0 still gets an empty Versions element rather than nothing.
        /// </summary>
        private PageVersionCollection _versions = new PageVersionCollection();
        /// <summary>
        /// Raw "mode" query value; every reader treats null as "0".
        /// </summary>
        private string _mode;
        private PageReference _pageLink;

        /// <summary>
        /// Property for serializing content languages to Xml
        /// </summary>
        protected string LanguageBranchXmlData
        {
            get
            {
                // Built from the ID alone, so the WorkID of the current link is dropped and each
                // language loads its default version rather than the version being edited.
                PageReference pageReference = new PageReference(CurrentPage.PageLink.ID);
                return LoadLanguageBranch(pageReference);
            }
        }

        /// <summary>
        /// Property used for mode
        /// </summary>
        protected string Mode
        {
            get
            {
                if (_mode == null)
                {
                    _mode = "0";
                }
                return _mode;
            }
        }

        /// <summary>
        /// Property for serializing versionlist to Xml
        /// </summary>
        protected string VersionXmlData
        {
            get
            {
                if (_mode == null)
                {
                    _mode = "0";
                }
                // Only the exact string "0" gives mode 0; any other value, for example "2" or
                // "all", gives mode 1, the all-languages list.
                int displayMode = _mode == "0" ? 0 : 1;

                // _pageLink is assigned in Page_Load, so reading this property before then yields
                // an empty string.
                if (_versions != null && _pageLink != null)
                {
                    return VersionListHandler.GenerateXml(_versions, _pageLink, displayMode, false);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads available languages
        /// </summary>
        /// <param name="pageLink">Content to show versions of</param>
        /// <returns>List of available languages</returns>
        private string LoadLanguageBranch(PageReference pageLink)
        {
            StringBuilder languageBranchBuilder = new StringBuilder("<Versions>");
            // Enabled languages on which the user has edit access, ordered by name; this is the
            // same filter Page_Load applies in mode 1.
            var langs = global::EPiServer.DataAbstraction.LanguageBranch.ListEnabled().
                            Where(languageBranch => languageBranch.ACL.QueryDistinctAccess(AccessLevel.Edit)).
                            OrderBy(languageBranch => languageBranch.Name);

            foreach (LanguageBranch langBranch in langs)
            {
                var extensionLink = string.Empty;
                var page = DataFactory.Instance.GetPage(pageLink, new LanguageSelector(langBranch.LanguageID));

                // If no page is returned for this language, the link stays empty but the language
                // is still listed.
                if (page != null)
                {
                    extensionLink = Controllers.PageDataManager.BuildExtensionPageLink(page, Core.ExtensionGeneric.ViewMode.Edit);
                }

                languageBranchBuilder.Append("<Version>");
                languageBranchBuilder.Append(string.Format("<Link><![CDATA[{0}]]></Link>", extensionLink));
                // Writes the language ID and the name separated by a pipe; only the name is
                // wrapped in CDATA.
                languageBranchBuilder.Append(string.Format("<Language>{0}|<![CDATA[{1}]]></Language>", langBranch.LanguageID, langBranch.Name));
                languageBranchBuilder.Append("</Version>");
            }
            languageBranchBuilder.Append("</Versions>");

            return languageBranchBuilder.ToString();
        }

        /// <summary>
        /// Handles the Page.Load event
        /// </summary>
        /// <param name="sender">Current control</param>
        /// <param name="e">Event arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            _mode = Request.QueryString["mode"];
            _pageLink = CurrentPage.PageLink;
            if (_mode == null)
            {
                _mode = "0";
            }
            // Uses the same rule as VersionXmlData, so both agree on which mode is active.
            int displayMode = _mode == "0" ? 0 : 1;
            if (displayMode == 1)
            {
                var langs = global::EPiServer.DataAbstraction.LanguageBranch.ListEnabled().
                                Where(languageBranch => languageBranch.ACL.QueryDistinctAccess(AccessLevel.Edit)).
                                OrderBy(languageBranch => languageBranch.Name);

                foreach (LanguageBranch langBranch in langs)
                {
                    // Versions are appended language by language in name order, so the list is
                    // grouped by language rather than sorted by date.
                    _versions.AddRange(PageVersion.List(_pageLink, langBranch.LanguageID));
                }

            }
            else
            {
                // Only access to the page's own language is checked; without edit access,
                // _versions stays the empty collection.
                bool langBranchHasAccess = LanguageBranch.Load(CurrentPage.LanguageBranch).ACL.QueryDistinctAccess(AccessLevel.Edit);
                if (langBranchHasAccess)
                {
                    _versions = PageVersion.List(_pageLink, CurrentPage.LanguageBranch);
                }
            }
        }
    }

    /// <summary>
    /// Writes a page's versions as the XML the version list reads: one Version element each with
    /// its edit link, name, status, save date and author, whether it is the version at pageLink,
    /// and in all-languages mode (displayMode 1) its language.
    /// </summary>
    internal static class VersionListHandler
    {
        public static string GenerateXml(PageVersionCollection versions, PageReference pageLink, int displayMode, bool readOnly)
        {
            StringBuilder builder = new StringBuilder("<Versions>");
            foreach (PageVersion version in versions)
            {
                // Read-only lists, and versions that no longer load, carry an empty link.
                var page = readOnly ? null : DataFactory.Instance.GetPage(version.ID);
                var link = page == null ? string.Empty : Controllers.PageDataManager.BuildExtensionPageLink(page, Core.ExtensionGeneric.ViewMode.Edit);
                builder.Append("<Version>");
                builder.Append(string.Format("<Link><![CDATA[{0}]]></Link>", link));
                builder.Append(string.Format("<Name><![CDATA[{0}]]></Name>", version.Name));
                builder.Append(string.Format("<Status>{0}</Status>", version.Status));
                // Save time with minute precision on a 24-hour clock, with no seconds.
                builder.Append(string.Format("<Saved>{0:yyyy-MM-dd HH:mm}</Saved>", version.Saved));
                builder.Append(string.Format("<SavedBy><![CDATA[{0}]]></SavedBy>", version.SavedBy));
                // True only for the same page with the same WorkID; for example, when editing work
                // version 12, only the version whose WorkID is 12 is marked. The bool is written
                // as "True" or "False".
                builder.Append(string.Format("<Current>{0}</Current>", version.ID.CompareToIgnoreWorkID(pageLink) && version.ID.WorkID == pageLink.WorkID));
                if (displayMode == 1)
                {
                    // The Language element is added only in all-languages mode, since in mode 0
                    // every version shares one language.
                    builder.Append(string.Format("<Language>{0}</Language>", version.LanguageBranch));
                }
                builder.Append("</Version>");
            }
            builder.Append("</Versions>");
            return builder.ToString();
        }
    }
}
