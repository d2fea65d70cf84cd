/*
 * Code-behind for a page that offers ways to create a child under the current page. The child can
 * come from an allowed extension template, or from a page type that both the parent and the
 * current user allow, shown in separate extension and standard lists. OnLoad builds these lists,
 * and when only one page type is allowed it sends the user straight to the edit panel.
 * CreateFromTemplate_Clicked either redirects to the new page or tells the client UI to switch to
 * it. Cancel_Click uses the mode captured in OnLoad to choose how to leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Filters;
using EPiServer.Globalization;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;

namespace Galvinia.Extension.UI.Edit
{
    public class ExtensionNewPage : EPiServer.UI.SystemPageBase
    {
        private static string TranslateTextPrefix = "Extension/UI/Edit/NewPage/";
        protected EPiServer.UI.WebControls.ToolButton Cancel;
        protected DataGrid StandardPageTypeList;
        protected DataList DataListTemplates;
        protected DataGrid ExtensionPageTypeList;
        protected Label lblTemplate;
        protected Label lblExtensionPageType;
        protected Label lblStandardPageType;
        protected PlaceHolder templateHolder;
        protected PlaceHolder extensionPageTypeHolder;
        protected PlaceHolder standardPageTypeHolder;
        /// <summary>
        /// Holds the lower-cased "mode" request parameter, or null when it is absent. It is set in
        /// OnLoad and read by Cancel_Click, which runs later in the postback lifecycle.
        /// </summary>
        string _mode;

        /// <summary>
        /// Base of every create link; the parent id, type and mode are appended for each link.
        /// </summary>
        string editPanelPath = Settings.Instance.UIUrl + "Edit/EditPanel.aspx?parent=";

        #region Constructors

        public ExtensionNewPage()
            : base(0, EPiServer.Web.PageExtensions.SiteRedirect.OptionFlag)
        {
        }
        #endregion Constructors

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Request.Params["mode"] != null)
            {
                _mode = Request.Params["mode"].ToLower();
            }
            
            // Templates are looked up and bound only on the first request; when none are allowed,
            // the whole template section is hidden.
            if (!IsPostBack)
            {
                List<ExtensionTemplate> templates = TemplateManager.ListAllowedTemplates(CurrentPageLink);

                if (templates.Count > 0)
                {
                    DataListTemplates.DataSource = templates;
                    DataListTemplates.DataBind();
                }
                else
                    templateHolder.Visible = false;
            }

            this.lblTemplate.Text = TranslateText("Template");
            this.lblExtensionPageType.Text = TranslateText("ExtensionPageType");
            this.lblStandardPageType.Text = TranslateText("StandardPageType");

            PageType parentPageType = PageType.Load(CurrentPage.PageTypeID);
            IEnumerable<PageType> allPageTypes = PageType.List();
            // Keeps only the page types that the parent allows as children and that the current
            // user may create.
            IList<PageType> list = parentPageType.FilterAllowedChildTypes(allPageTypes, User);

            List<PageType> extPageTypes = list.Where(pt => PageTypeManager.IsExtensionPageType(pt.ID)).ToList();
            // Each allowed type lands in exactly one group: extension types go in the first group,
            // and all the rest count as standard types.
            List<PageType> stdPageTypes = list.Where(pt => !extPageTypes.Contains(pt)).ToList();

            // With a single allowed type there is nothing to choose, so the user goes straight to
            // its edit panel; parent 12 and type 5 give
            // "...EditPanel.aspx?parent=12&type=5&mode=...". The default HandleRedirect ends the
            // response, so the grids below are not built.
            if (list.Count == 1)
                HandleRedirect(string.Format(editPanelPath + CurrentPageLink.ID + "&type={0}&mode=" + HttpUtility.UrlEncode(Request.QueryString["mode"]), list[0].ID));

            if (extPageTypes.Count > 0)
            {
                HyperLinkColumn createColumn = new HyperLinkColumn();
                // Each row's link fills {0} from the row's ID field and keeps the mode. It adds
                // epslanguage only when the request carries one. A missing mode leaves "&mode="
                // empty, because UrlEncode(null) returns null.
                createColumn.DataNavigateUrlFormatString = editPanelPath + CurrentPageLink.ID.ToString() + "&type={0}&mode=" + HttpUtility.UrlEncode(Request.QueryString["mode"]) + (Request.QueryString["epslanguage"] == null ? "" : "&epslanguage=" + HttpUtility.UrlEncode(Request.QueryString["epslanguage"]));
                createColumn.DataNavigateUrlField = "ID";
                createColumn.Text = Translate("/button/create");
                createColumn.ItemStyle.Width = Unit.Pixel(40);
                // The create link becomes the first column, ahead of any existing columns.
                ExtensionPageTypeList.Columns.AddAt(0, createColumn);
                ExtensionPageTypeList.DataSource = extPageTypes;
                ExtensionPageTypeList.DataBind();
            }
            else
                extensionPageTypeHolder.Visible = false;
            
            if (stdPageTypes.Count > 0)
            {
                HyperLinkColumn createColumn = new HyperLinkColumn();
                createColumn.DataNavigateUrlFormatString = editPanelPath + CurrentPageLink.ID.ToString() + "&type={0}&mode=" + HttpUtility.UrlEncode(Request.QueryString["mode"]) + (Request.QueryString["epslanguage"] == null ? "" : "&epslanguage=" + HttpUtility.UrlEncode(Request.QueryString["epslanguage"]));
                createColumn.DataNavigateUrlField = "ID";
                createColumn.Text = Translate("/button/create");
                createColumn.ItemStyle.Width = Unit.Pixel(40);
                StandardPageTypeList.Columns.AddAt(0, createColumn);
                StandardPageTypeList.DataSource = stdPageTypes;
                StandardPageTypeList.DataBind();
            }
            else
                standardPageTypeHolder.Visible = false;
        }

        /// <summary>
        /// Translates the name.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        /// <returns></returns>
        protected string TranslateName(PageType pageType)
        {
            // Looks up the page type's name in the language resources by its name, and falls back
            // to the stored name when there is no translation.
            return LanguageManager.Instance.TranslateFallback(string.Format("/pagetypes/pagetype[@name='{0}']/name", pageType.Name), pageType.Name);
        }

        /// <summary>
        /// Translates the description.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        /// <returns></returns>
        protected string TranslateDescription(PageType pageType)
        {
            // Same lookup for the description, falling back to the description stored on the page
            // type.
            return LanguageManager.Instance.TranslateFallback(string.Format("/pagetypes/pagetype[@name='{0}']/description", pageType.Name), pageType.Description);
        }

        /// <summary>
        /// Replaces the whole response with a tiny page whose script opens the current page's URL
        /// in the top window. It then ends the response, so nothing else is rendered.
        /// </summary>
        private void ReturnToViewMode()
        {
            Response.Clear();
            Response.Write("<html><head>" +
                           string.Format("<script type='text/javascript'>window.open('{0}','_top')</script>", CurrentPage.LinkURL) +
                           "</head></html>");
            Response.End();
        }

        /// <summary>
        /// Handles redirect.
        /// </summary>
        /// <param name="url">The URL.</param>
        protected virtual void HandleRedirect(string url)
        {
            // The redirect can be overridden; the default Response.Redirect ends the current
            // response.
            Response.Redirect(url);
        }

        /// <summary>
        /// Translates the specified text.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Handles the click on the cancel button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Cancel_Click(object sender, EventArgs e)
        {
            // Simple edit mode and page creation mode leave the edit UI by reloading the top
            // window. Any other mode only tells the main frame to show the current page again.
            if (_mode == "simpleeditmode" || _mode == "createpage")
            {
                ReturnToViewMode();
                return;
            }

            ScriptManager.AddEventListener(Page, new EPiServer.UI.ClientScript.Events.ChangePageEvent(EPiServer.ClientScript.EventType.CooperativeOnly, CurrentPage.PageLink, EPiServer.UI.ClientScript.Events.ChangePageEvent.UIFrame.Main));
        }

        protected void CreateFromTemplate_Clicked(object sender, CommandEventArgs args)
        {
            switch (args.CommandName)
            {
                case "CreateNewPage":

                    // Hides the field of the same name and uses ?id=, since this link targets the
                    // newly created page rather than a parent.
                    string editPanelPath = Settings.Instance.UIUrl + "Edit/EditPanel.aspx?id=";

                    PageReference templateReference = PageReference.EmptyReference;
                    // The command argument carries the template page reference as text.
                    PageReference.TryParse(args.CommandArgument.ToString(), out templateReference);

                    // The new page is created in the editor's preferred content language.
                    string language = ContentLanguage.PreferredCulture.Name;

                    PageReference createdRef = TemplateManager.CreatePageFromTemplate(CurrentPageLink, templateReference, language);

                    if (createdRef != null)
                    {
                        // When a mode was requested, the browser goes directly to editing the new
                        // page. Otherwise the client UI is told to show the new page in the
                        // current frame and to record its link, with the specific culture written
                        // into the URL.
                        if (Request.QueryString["mode"] != null)
                            Response.Redirect(editPanelPath + createdRef.ID);
                        else
                        {
                            this.ScriptManager.AddEventListener(Page, new EPiServer.UI.ClientScript.Events.ChangePageEvent(EPiServer.ClientScript.EventType.CooperativeOnly, createdRef, EPiServer.UI.ClientScript.Events.ChangePageEvent.UIFrame.Current));
                            this.ScriptManager.AddEventListener(Page, new EPiServer.UI.ClientScript.Events.CommandEvent(EPiServer.ClientScript.EventType.CooperativeOnly, EPiServer.UI.ClientScript.Events.CommandEvent.CommandType.UpdateCreatedPageLink, null, PageReference.OverrideLanguageInUrl(createdRef, ContentLanguage.SpecificCultureInfo.Name).ToString()));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The Cancel button's click handler is attached before base initialization.
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Cancel.Click += new EventHandler(Cancel_Click);
        }
    }
}
