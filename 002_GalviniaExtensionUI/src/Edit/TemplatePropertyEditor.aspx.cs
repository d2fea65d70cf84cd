/*
 * Serves an edit form for a page template's name, description, image URL and enabled flag, in one
 * of two modes chosen by the saveastemplate query value: editing the template page named by tid,
 * or saving a page as a new template. OnInit picks the mode and labels. OnLoad fills the fields
 * from the stored template setting on the first request, builds the single tab and the image URL
 * editor, and binds. On postback Save_Click checks the name and stores it under a static lock,
 * then replaces the response with a script that fires events on the parent window. Delete_Click
 * reports back the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.ComponentArt.Web.UI;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using EPiServer;
using EPiServer.Web.WebControls;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using EPiServer.Web.PageExtensions;
using EPiServer.Web.PropertyControls;
using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;

namespace Galvinia.Extension.UI.Edit
{
	public class TemplatePropertyEditor : EditPageBase
	{
        private static readonly Logger logger = new Logger(typeof(TemplatePropertyEditor));
        /// <summary>
        /// Every resource key this page translates gets this path in front, so
        /// TranslateText("Edit") looks up the key ending in TemplatePropertyEditor/Edit.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/TemplatePropertyEditor/";

        /// <summary>
        /// Stays EmptyReference in save-as mode, and is not a usable link when tid is missing or
        /// does not parse; in both cases LoadPageTemplateProperties returns early.
        /// </summary>
        private PageReference _currentPageLink = PageReference.EmptyReference;
        private PageData _currentPage;
        /// <summary>
        /// Static, so within this process only one request at a time can run the name uniqueness
        /// check together with the save that follows it. Without it, two requests could both pass
        /// the check and store the same name.
        /// </summary>
        static readonly object lockObj = new object();

        protected TabStrip oTabStrip;
        protected MultiPage oMultiPage;
        protected HtmlTable Content;
        protected TextBox txtTemplateName;
        protected TextBox txtTemplateDesc;
        
        protected PlaceHolder ImageUrlContainer;
        /// <summary>
        /// Created anew in each OnInit. It holds the image URL value that the control built in
        /// BuildImageUrlControl shows and, after ApplyChanges, updates.
        /// </summary>
        private PropertyImageUrl propertyImageUrl;
        private IPropertyControl propertyControl;

        protected CheckBox chkEnabled;
        protected ValidationSummary ValidationSummary;
        protected CustomValidator TemplateNameExisted;
        protected HtmlInputHidden oInputPageStruct;
        protected HtmlInputHidden oInputPageReference;
        /// <summary>
        /// True only when saveastemplate parses as boolean true; it decides between creating and
        /// updating in SaveTemplateSettings.
        /// </summary>
        private bool bSaveAsTemplate;
        protected Label lblSubject;
        protected Label lblDescription;

        public TemplatePropertyEditor() : base(SaveCurrentPage.OptionFlag, CultureSupport.OptionFlag)
        {
            SavePageHandler.IgnoreModifiedOnSave = true;
        }

        protected override void OnInit(EventArgs e)
        {
            // When RequestUtilities.AuthenticationRedirect returns true, the method stops before
            // base initialization, so nothing else on the page is set up for that request.
            if (RequestUtilities.AuthenticationRedirect(this.Context)) return;

            base.OnInit(e);
            SystemMessageContainer.Name = string.Empty;
            var pageLinkString = Request.QueryString["tid"];

            // A missing value or one that is not a boolean, such as "yes", fails to parse and
            // gives update mode.
            if (!bool.TryParse(Request.QueryString["saveastemplate"], out bSaveAsTemplate))
            {
                bSaveAsTemplate = false;
            }

            if (bSaveAsTemplate)
            {
                // In save-as mode the client-side TemplatePropertyEditor.OnLoad is registered to
                // run on page load, and the browser shows an alert if that call throws.
                var eventC = new CustomEvent(EventType.OnLoad, "function(){try{TemplatePropertyEditor.OnLoad()}catch(ex){alert('Failed to call TemplatePropertyEditor.OnLoad.')}}");
                EPiServer.ClientScript.ScriptManager.Current.AddEventListener(this, eventC);
                lblSubject.Text = TranslateText("CreateNew");
                lblDescription.Text = TranslateText("CreateNewDescription");
            }
            else
            {
                PageReference.TryParse(pageLinkString, out _currentPageLink);
                lblSubject.Text = TranslateText("Edit");
                lblDescription.Text = TranslateText("EditDescription");
            }

            // It is created after the mode is chosen but before OnLoad, because both
            // LoadPageTemplateProperties and BuildImageUrlControl use it.
            propertyImageUrl = new PropertyImageUrl();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Order matters: the stored image URL is put into propertyImageUrl before
            // BuildImageUrlControl creates the control that displays it.
            LoadPageTemplateProperties();
            BuildTabStrip();
            BuildImageUrlControl();

            if (!IsPostBack)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Fills the form only on the first request in update mode. Postbacks, save-as mode, an
        /// unknown page and a page with no template setting all leave the fields as posted or
        /// blank. Any exception is logged and swallowed, so the page still renders.
        /// </summary>
        protected void LoadPageTemplateProperties()
        {
            try
            {
                if (IsPostBack)
                    return;

                if (PageReference.IsNullOrEmpty(_currentPageLink))
                    return;

                _currentPage = DataFactory.Instance.GetPage(_currentPageLink);
                if (_currentPage == null)
                    return;

                var extensionPageData =  PageDataManager.LoadSpecializedPageData(_currentPageLink);

                var pageTemplateSetting = extensionPageData.TemplatePageSetting;

                if (pageTemplateSetting != null)
                {
                    txtTemplateName.Text = pageTemplateSetting.Name;
                    txtTemplateDesc.Text = pageTemplateSetting.Description;
                    // The Enabled checkbox reflects the page's VisibleInMenu flag, not a field of
                    // the template setting.
                    chkEnabled.Checked = _currentPage.VisibleInMenu;
                    propertyImageUrl.Value = pageTemplateSetting.ImageUrl;

                    // Name and description are HTML-encoded before they appear in the message
                    // container.
                    SystemMessageContainer.Heading = pageTemplateSetting.Name.ToHtmlEncoded();
                    SystemMessageContainer.Description = pageTemplateSetting.Description.ToHtmlEncoded();
                }
                else
                {
                    // A page with no template setting starts with an empty name, and an empty name
                    // makes SaveTemplateSettings return false.
                    txtTemplateName.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                logger.Error("while loading extension page properties for edit", ex);
            }
        }

        /// <summary>
        /// Builds the image URL editor on every request, postbacks included, so it exists before
        /// SaveTemplateSettings calls ApplyChanges on it. The control is bound to propertyImageUrl,
        /// which is where the applied value is later read.
        /// </summary>
        private void BuildImageUrlControl()
        {
            propertyControl = propertyImageUrl.CreatePropertyControl();
            ((PropertyDataControl)propertyControl).PropertyData = propertyImageUrl;
            propertyControl.RenderType = RenderType.EditDefaultView;
            ImageUrlContainer.Controls.Add((Control)propertyControl);
            propertyControl.SetupControl();
        }

        /// <summary>
        /// The tab list is rebuilt on each request, and each tab's ID is its index as a string. The
        /// one Information tab therefore gets ID "0" and is selected.
        /// </summary>
        private void BuildTabStrip()
        {
            var tabs = new[] {
                    "Information"
                };

            oTabStrip.Tabs.Clear();
            int tabId = 0;
            foreach (var value in tabs)
            {
                var tab = new TabStripTab();
                tab.Text = TranslateText(value);
                tab.ID = tabId.ToString();

                oTabStrip.Tabs.Add(tab);
                tabId++;
            }

            oTabStrip.SelectedTab = oTabStrip.Tabs[0];
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Returns false when the trimmed name is empty or when another template already uses the
        /// name. Only the duplicate case marks the TemplateNameExisted validator invalid, with a
        /// translated message and an asterisk. In update mode the comparison uses the current
        /// page's PageName, not its template setting name.
        /// </summary>
        protected bool ValidateTemplateNameExisted(bool saveAs)
        {
            string oldName = string.Empty;
            string newName = txtTemplateName.Text.Trim();

            if (!saveAs)
            {
                _currentPage = DataFactory.Instance.GetPage(_currentPageLink);
                oldName = _currentPage.PageName;
            }

            if (string.IsNullOrEmpty(newName))
            {
                return false;
            }

            var pageTemplates = TemplateManager.List();

            // Example: with the current PageName "Intro", the name "News" fails if any template is
            // called "News", while "Intro" passes even though a template named "Intro" exists.
            bool nameexisted = pageTemplates.Any((t => { return (t.Setting.Name == newName) && (t.Setting.Name != oldName); }));

            if (nameexisted)
            {
                TemplateNameExisted.IsValid = false;
                TemplateNameExisted.ErrorMessage = TranslateText("TemplateNameExisted");
                TemplateNameExisted.Text = "*";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only after a postback that passes page validation, has a non-empty trimmed
        /// name and passes the uniqueness check, and only once the data is stored. On any false
        /// return Save_Click writes nothing, so the page renders again with its validators.
        /// </summary>
        protected bool SaveTemplateSettings()
        {
            if (!IsPostBack)
                return false;

            Page.Validate();
            if (!Page.IsValid)
                return false;

            // Copies the edited value from the image URL control into propertyImageUrl before it
            // is read below.
            propertyControl.ApplyChanges();

            string templateName = txtTemplateName.Text.Trim();
            string templateDesc = txtTemplateDesc.Text.Trim();
            // A null image URL is stored as an empty string.
            string templateImageUrl = (propertyImageUrl.Value ?? string.Empty) as string;
            bool templateEnabled = chkEnabled.Checked;

            if (templateName == string.Empty)
                return false;

            // The check and the write share the lock, so no other save in this process can store
            // the same name between them.
            lock (lockObj)
            {
                if (!ValidateTemplateNameExisted(bSaveAsTemplate))
                    return false;

                //Save as new page template
                if (bSaveAsTemplate)
                {
                    // In save-as mode the client posts the page structure as serialized text in
                    // one hidden field and the source page link in another.
                    var pageStruct = oInputPageStruct.Value;
                    var pageLink = oInputPageReference.Value;

                    var extensionPageData = Serializer.Deserialize<ExtensionPageData>(pageStruct);
                    
                    var pageRef = PageReference.EmptyReference;
                    PageReference.TryParse(pageLink, out pageRef);
                    var pageData = DataFactory.Instance.GetPage(pageRef);
                    // The extension page is saved first, and the reference that call returns is
                    // the one registered as the new template.
                    pageRef = PageDataManager.SaveExtensionPage(pageData, extensionPageData);
                    TemplateManager.SaveAsTemplatePage(pageRef, templateName, templateDesc, templateImageUrl, templateEnabled);
                }
                else
                {
                    // The page is fetched again because _currentPage is not kept across postbacks.
                    _currentPage = DataFactory.Instance.GetPage(_currentPageLink);
                    TemplateManager.UpdateTemplatePage(_currentPage, templateName, templateDesc, templateImageUrl, templateEnabled);
                }
            }


            

            return true;
        }

        /// <summary>
        /// On success the whole response is replaced by a script. It fires the save-OK and
        /// save-complete events on the parent window's Extension.Client, passing CurrentPage's page
        /// ID and work ID, and Response.End stops the normal page output.
        /// </summary>
        protected void Save_Click(object sender, EventArgs args)
        {
            if (!SaveTemplateSettings()) return;

            Response.Clear();
            Response.Write(@"<html><head>
                    <script type='text/javascript'>
                        var wp = window.parent;
                        if(wp.Extension.Client != undefined)
                        {
                            var args = {PageID:" + CurrentPage.PageLink.ID + @",WorkPageID:" + CurrentPage.PageLink.WorkID + @"};
                            wp.Extension.Client.TemplatePropertySaveOKEvent.Fire(window, args);
                            wp.Extension.Client.TemplatePropertySaveCompleteEvent.Fire(window, args);
                        }
                    </script>
                    </head></html>");
            Response.End();
        }

        /// <summary>
        /// Only an extension admin can delete; for anyone else the page renders again with nothing
        /// changed. After the template for the tid link is deleted, a script fires
        /// TemplateDeleteCompleteEvent on the parent window with the absolute URL of edit/.
        /// </summary>
        protected void Delete_Click(object sender, EventArgs args)
        {
            if (!DefaultAccessManager.IsExtensionAdmin())
                return;
            TemplateManager.DeleteTemplate(_currentPageLink);

            string saveOnUrl = UriSupport.AbsoluteUrlFromUIBySettings("edit/");

            Response.Clear();
            Response.Write(@"<html><head>
                <script type='text/javascript'>
                    var wp = window.parent;
                    if(wp.Extension.Client != undefined)
                    {
                        var args = {url:""" + saveOnUrl + @"""};
                        wp.Extension.Client.TemplateDeleteCompleteEvent.Fire(window, args);
                    }
                </script>
                </head></html>");
            Response.End();
        }

    }
}
