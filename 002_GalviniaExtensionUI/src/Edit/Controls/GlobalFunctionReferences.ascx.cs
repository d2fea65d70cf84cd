/*
 * Toolbar plugin that lists the pages referencing the global function named by the pid query
 * value. OnLoad binds the UsingPages repeater on the first request. Its DataBinding handler
 * fetches the referencing pages again and, when there are none, substitutes one placeholder entry
 * whose empty LinkURL makes GetPageLink print its translated name as plain text. Every other entry
 * becomes a link to the page in View mode, opening in a new window.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;

using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;
using Galvinia.Extension.PlugIns;
using EPiServer.Core;
using EPiServer.Security;

using ViewMode = Galvinia.Extension.Core.ExtensionGeneric.ViewMode;

namespace Galvinia.Extension.UI.Edit.Controls
{
    /// <summary>
    /// Registered in the toolbar area for users with Create access, loaded from the given control
    /// URL without a licence check.
    /// </summary>
    [ExtensionGuiPlugInAttribute(
        Area = ExtensionPlugInArea.Toolbar,
        RequiredAccess = AccessLevel.Create,
        Url = "~/Galvinia/Plugin/Extension/UI/Edit/Controls/GlobalFunctionReferences.ascx",
        DisplayName = "Information",
        Description = "Show reference pages of a global function",
        RequireLicenseForLoad = false,
        LanguagePath = "/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/GlobalFunctionReferences")
    ]
    public class GlobalFunctionReferences : EPiServer.UserControlBase
    {
        /// <summary>
        /// Format slots are 0 for href, 1 for title and 2 for link text; both name slots receive
        /// the HTML-encoded page name.
        /// </summary>
        private const string ATag = "<a href=\"{0}\" title=\"{1}\" target='_blank'>{2}</a>";
        private const string ATagWithoutHref = "{0}";

        protected Repeater UsingPages;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                UsingPages.DataSource = Global.GetReferencedPages(CurrentGlobalFunction);
                UsingPages.DataBind();
            }
        }

        Core.ContentFunctionData _globalFunction;
        /// <summary>
        /// Loaded lazily from pid and kept for the life of this control; wid must be present but is
        /// not used in the lookup, and when nothing is found the field stays null, so the lookup
        /// repeats on the next access.
        /// </summary>
        private Core.ContentFunctionData CurrentGlobalFunction
        {
            get
            {
                if (_globalFunction == null)
                {
                    //Get current function
                    string pageID = HttpContext.Current.Request.QueryString["pid"];
                    string widgetID = HttpContext.Current.Request.QueryString["wid"];

                    if (!string.IsNullOrEmpty(pageID) && !string.IsNullOrEmpty(widgetID))
                    {
                        int pid;
                        // An unparsable pid leaves 0, which still passes the check below.
                        int.TryParse(pageID, out pid);
                        if (pid >= 0)
                        {
                            Core.ContentFunctionData globalFunction = Core.ContentFunctionData.LoadGlobalFunction(new Core.ContentFunctionReference(pid), Guid.Empty);

                            _globalFunction = globalFunction;
                        }
                    }
                }

                return _globalFunction;
            }
        }

        protected void UsingPages_DataBinding(object sender, EventArgs e)
        {
            // Replaces the data source that OnLoad set, so the repeater binds this list, including
            // the placeholder when needed.
            PageDataCollection pages = Global.GetReferencedPages(CurrentGlobalFunction);

            if (pages == null || pages.Count < 1)
            {
                pages = new PageDataCollection();

                // The placeholder is a writable clone of the start page given a new name and an
                // empty LinkURL; the start page itself is not changed.
                PageData nopageWritableClone = DataFactory.Instance.GetPage(PageReference.StartPage).CreateWritableClone();                
                nopageWritableClone.PageName = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/GlobalFunctionReferences/NoPage");
                nopageWritableClone.LinkURL = "";
                pages.Add(nopageWritableClone);
            }


            UsingPages.DataSource = pages;
        }

        /// <summary>
        /// Display page link in link, or just output plain text if you are in view mode and global function has not applied in pages.
        /// </summary>
        public string GetPageLink(PageData page)
        {
            // A null page gives an empty string, an empty LinkURL gives the encoded name alone,
            // and any other page gives an anchor.
            if (page != null)
            {
                if (string.IsNullOrEmpty(page.LinkURL))
                {
                    return string.Format(ATagWithoutHref,
                                        page.PageName.ToHtmlEncoded()
                                        );
                }
                else
                {
                    return string.Format(ATag,
                        PageDataManager.BuildExtensionPageLink(page, ViewMode.View),
                        page.PageName.ToHtmlEncoded(),
                        page.PageName.ToHtmlEncoded());
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
