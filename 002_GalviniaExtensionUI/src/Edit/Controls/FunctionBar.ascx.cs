/*
 * Renders the edit-mode function bar: a translated title, a license message area, reset and
 * collapse icons, and a tab strip with matching page views. OnInit first wires Page_Load, then
 * builds the tab strip during Init. The strip gets two fixed tabs, then one tab and one PageView
 * for each enabled toolbar plug-in that the user may access on the current page and that passes
 * the page-type checks. Page_Load runs later: it hides the message area and shows it again only
 * when the license test returns a message. The version-list tab also gets a count of unpublished
 * versions in the current language.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.ComponentArt.Web.UI;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.Web;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.License;
using Galvinia.Extension.PlugIns;
using Galvinia.Extension.UI.Edit;
using EPiServer.Configuration;

namespace Galvinia.Extension.UI.Edit.Controls
{
	public class FunctionBar : UserControl
    {
        /// <summary>
        /// Prepended by TranslateText, so a key such as "Title" is looked up under this path.
        /// </summary>
        private const string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/FunctionBar/";

        protected HtmlImage imgClose;
        protected HtmlImage imgReset;
        protected MultiPage oMultiPage;
        protected PageView oPageView3;
        protected TabStrip oTabStrip;
        protected HtmlGenericControl RssTab;
        protected HtmlGenericControl spnTitle;
        protected HtmlGenericControl SystemPrefixControl;

		private void Page_Load(object sender, EventArgs e)
		{
            // Hiding the area first means it stays hidden whenever the license test passes with an
            // empty message.
            ClearSystemMessage();

          spnTitle.InnerHtml = TranslateText("Title");

          string Message;

          // A passing test with a message shows it as a notice, and a failing test always shows
          // its message; both paths set the same area the same way.
          bool Result = LicenseControl.Test(out Message);

          if (Result)
          {
             if (!String.IsNullOrEmpty(Message))
             {
                ShowNotCommercialWarning(Message);
             }
          }
          else
          {
             ShowInvalidLicenseWarning(Message);
          }

          // Icon paths start from the site root path, so they resolve the same from any edit page
          // URL.
          imgReset.Src = UriSupport.SiteUrl.AbsolutePath + "Galvinia/Plugin/Extension/UI/Images/FunctionBar/Icons/fb_reset.gif";
          imgClose.Src = UriSupport.SiteUrl.AbsolutePath + "Galvinia/Plugin/Extension/UI/Images/FunctionBar/Icons/fb_collapse.gif";

          imgClose.Attributes["Title"] = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/FunctionBar/ExpandCollapse");
          imgClose.Alt = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/FunctionBar/ExpandCollapse");
          
          imgReset.Attributes["Title"] = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/FunctionBar/Reset");
          imgReset.Alt = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/ExtensionEdit/FunctionBar/Reset");
        }

       private void ClearSystemMessage()
       {
          SystemPrefixControl.Visible = false;
       }

       private void ShowNotCommercialWarning(String message)
       {
          SystemPrefixControl.Visible = true;
          SystemPrefixControl.InnerHtml = message;
       }

       private void ShowInvalidLicenseWarning(String message)
       {
          SystemPrefixControl.Visible = true;
          SystemPrefixControl.InnerHtml = message;
       }

       private void BuildTabStrip()
       {
          // These tabs get IDs "0" and "1", so index 1 below is always the Administer tab.
          String[] TabMainItems = new[] { "FunctionLib", "Administer" };

          oTabStrip.Tabs.Clear();

          Int32 I = 0;
          foreach (String Title in TabMainItems)
          {
             var Tab = new TabStripTab
             {
                Text = TranslateText(Title),
                ID = I.ToString()
             };

             oTabStrip.Tabs.Add(Tab);

             I++;
          }

          // This local shadows the control's Page property; the code below uses this.Page where it
          // needs the control's own page. A handler that is not a PageBase leaves only the two
          // fixed tabs.
          var Page = HttpContext.Current.Handler as PageBase;

          if (Page == null)
          {
             return;
          }

          // Administer is shown only to extension admins, and never on a global function edit page
          // or a template page.
          oTabStrip.Tabs[1].Visible = DefaultAccessManager.IsExtensionAdmin() && !GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page) && !TemplateManager.IsTemplatePage(Page.CurrentPage);
          oTabStrip.SelectedTab = oTabStrip.Tabs[0];

          Type UiPlugInAttribute = typeof(ExtensionGuiPlugInAttribute);
          
          ExtensionGuiPlugInAttribute UiExtensionplugInAttribute;

          PlugInDescriptor[] plugInDescriptors = PlugInManager.LoadExtensionPluginByArea(ExtensionPlugInArea.Toolbar);

          var PlugInCount = 0;

          foreach (PlugInDescriptor Descriptor in plugInDescriptors)
          {
             if (Descriptor.Enabled)
             {
                // Access UI plugin attribute
                UiExtensionplugInAttribute = Descriptor.GetAttribute(UiPlugInAttribute) as ExtensionGuiPlugInAttribute;

                if (UiExtensionplugInAttribute != null)
                {
                   // A plug-in is skipped unless the user holds its RequiredAccess on the current
                   // page.
                   if (Page.CurrentPage.ACL.QueryDistinctAccess(UiExtensionplugInAttribute.RequiredAccess))
                   {
                      var MoreTab = new TabStripTab
                      {
                         Text = UiExtensionplugInAttribute.DisplayName,
                         ToolTip = UiExtensionplugInAttribute.Description
                      };

                      // Tab and MoreTab are the same object, so text changes made by
                      // DisplayUnpublishedWarning show on the added tab.
                      TabStripTab Tab = MoreTab;

                      // The version list is left out on global function edit and template pages,
                      // and elsewhere gets the unpublished count before it is added.
                      if (Descriptor.TypeName == "Galvinia.Extension.UI.Edit.Controls.VersionList")
                      {
                         if (GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
                         {
                            continue;
                         }

						 if (TemplateManager.IsTemplatePage(Page.CurrentPage))
                         {
                            continue;
                         }

                         DisplayUnpublishedWarning(Tab);
                      }

                      // The references tab appears only while a global function page is being
                      // edited.
                      if (Descriptor.TypeName == "Galvinia.Extension.UI.Edit.Controls.GlobalFunctionReferences")
                      {
                         if (!GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
                         {
                            continue;
                         }
                      }

                      oTabStrip.Tabs.Add(Tab);

                      // A PageView is added even when no control loads, so each plug-in tab still
                      // has its own view in the same order.
                      Control Control = LoadControl(UiExtensionplugInAttribute.Url);

                      var oPageView = new PageView();

                      if (Control != null)
                      {
                         oPageView.Controls.Add(Control);
                      }

                      oPageView.CssClass = "Ext3PageContent";

                      oMultiPage.PageViews.Add(oPageView);

                      PlugInCount++;
                   }
                }
             }
          }

          // Scrolling is turned on only when at least one plug-in tab was added.
          if (PlugInCount > 0)
          {
             oTabStrip.ScrollingEnabled = true;
          }
       }

       /// <summary>
       /// Counts the current page's versions that are checked in or checked out in its language
       /// branch. With 3 such versions, "Versions" becomes "Versions (3)", and a translated tooltip
       /// is appended. Nothing changes when the count is zero or the page link is empty.
       /// </summary>
       private void DisplayUnpublishedWarning(TabStripTab tab)
       {
          var Page = this.Page as PageBase;

          if (Page == null)
          {
             return;
          }

          var CurrentPage = Page.CurrentPage;
          if (!PageReference.IsNullOrEmpty(CurrentPage.PageLink))
          {
             var PageVersions = DataFactory.Instance.ListVersions(CurrentPage.PageLink);
             var PageVersionsWithUnpublishedState = PageVersions
                .Where(v => (v.Status == VersionStatus.CheckedIn || v.Status == VersionStatus.CheckedOut))
                .Where(v => (v.LanguageBranch == CurrentPage.LanguageBranch));

             int unpublishedVersionsCount = PageVersionsWithUnpublishedState.Count();
             if (unpublishedVersionsCount > 0)
             {
                tab.Text += String.Format(" ({0})", unpublishedVersionsCount);

                // && binds tighter than ||, so the tooltip names the language when the global
                // setting is on, or when the page has a value link and more than one language
                // branch.
                bool isGlobalized = Settings.Instance.UIShowGlobalizationUserInterface || PageReference.IsValue(CurrentPage.PageLink) &&
                                    DataFactory.Instance.GetLanguageBranches(CurrentPage.PageLink).Count() > 1;
                string languageName = String.Empty;
                string tooltip = String.Empty;

                if (isGlobalized)
                {
                   // Get the name for the current language in the current culture
                   languageName = LanguageBranch.Load(CurrentPage.LanguageBranch).Name;
                }

                // The resource key depends on singular versus plural and on whether the language
                // is named. For the plural globalized string, {0} is the count and {1} is the
                // language name; for the single globalized one, {0} is the language name.
                if (unpublishedVersionsCount == 1)
                {
                   if (isGlobalized)
                   {
                      tooltip = String.Format(LanguageManager.Instance.TranslateForScript("/edit/editpanel/tabversionlist/oneunpublishedversionglobalizedtooltip"), languageName);
                   }
                   else
                   {
                      tooltip = LanguageManager.Instance.TranslateForScript("/edit/editpanel/tabversionlist/oneunpublishedversiontooltip");
                   }
                }
                else
                {
                   if (isGlobalized)
                   {
                      tooltip = String.Format(
                          LanguageManager.Instance.TranslateForScript("/edit/editpanel/tabversionlist/unpublishedversionsglobalizedtooltip"), unpublishedVersionsCount, languageName);
                   }
                   else
                   {
                      tooltip = String.Format(LanguageManager.Instance.TranslateForScript("/edit/editpanel/tabversionlist/unpublishedversionstooltip"),
                                              unpublishedVersionsCount);
                   }
                }

                // The tooltip goes in parentheses after the plug-in's description, which is
                // already set as the tooltip.
                tab.ToolTip += String.Format(" ({0})", tooltip);
             }
          }
       }
		
       protected static String TranslateText(String key)
       {
			 return Globalization.TranslateText(TranslateTextPrefix + key);
       }

       /// <summary>
       /// InitializeComponent hooks Load before base.OnInit runs, and the tabs and plug-in controls
       /// are built here so they exist before Page_Load.
       /// </summary>
       protected override void OnInit(EventArgs e)
       {
          //
          // CODEGEN: This call is required by the ASP.NET Web Form Designer.
          //
          InitializeComponent();
          
          base.OnInit(e);

          BuildTabStrip();
       }

		#region Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

	}
}
