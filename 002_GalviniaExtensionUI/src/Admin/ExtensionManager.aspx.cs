/*
 * Admin menu page that shows one tab per extension admin plug-in implemented as a user control.
 * OnInit sets the help file URL and throws an ExtensionException when no extension data page is
 * found. OnLoad then loads each plug-in's control from its attribute Url into a panel, adds a
 * matching tab to tabStrip and adds the panel to tabPanel.
 */
using System;
using EPiServer.UI;
using EPiServer.UI.WebControls;
using System.Web.UI.WebControls;
using EPiServer.PlugIn;
using Galvinia.Extension.PlugIns;
using Galvinia.Extension.Core;
using Galvinia.Extension.Common;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.UI.Admin;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;
using Galvinia.Extension.Controllers;
using EPiServer.Globalization;
using EPiServer.Personalization;

namespace Galvinia.Extension.UI.Admin
{
    [GuiPlugIn(
        DisplayName = "EPiServer Composer",
        Description = "Manage EPiServer Composer page types and content functions",
        Area = PlugInArea.AdminMenu,
        Url = "~/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager.aspx",
        LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager")
    ]
    public class ExtensionManager : EditPageBase
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionManager));

        protected HtmlGenericControl oCallBackOutput;
        protected TabStrip tabStrip;
        protected Panel tabPanel;

        public ExtensionManager()
            : base(0, LoadCurrentPage.OptionFlag | CultureSupport.OptionFlag)
        {
        }

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamically created tabs, panels and
        /// controls exist again each time.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            LoadDefaultControls();
        }

        protected override void OnInit(EventArgs e)
        {
            // The check runs before base.OnInit, so a missing data container fails the request
            // early.
            SystemMessageContainer.HelpFile = EPiServer.Composer.Configuration.ComposerSection.Instance.GetWebHelpUrl();
            this.SystemCheck();

            base.OnInit(e);
        }


        /// <summary>
        /// This method check whether the extension installation process has been performed correctly.
        /// </summary>
        private bool SystemCheck()
        {
            //Extension data container check
            PageReference pageRef = ContainerManager.GetExtensionDataPage();
            // The method either returns true or throws.
            if (PageReference.IsNullOrEmpty(pageRef))
            {
                string exceptionInfo = "No Extension data container found. The Extension data container may not been imported or the plug-in setting for Extensions is not correct.";
                logger.Error(exceptionInfo);
                throw new ExtensionException(exceptionInfo);
            }

            return true;
        }



        /// <summary>
        /// Loads the default controls.
        /// </summary>
        protected void LoadDefaultControls()
        {
            Type GuiAttribute = typeof(ExtensionGuiPlugInAttribute);

            PlugInDescriptor[] plugins = PlugInManager.LoadExtensionPluginByArea(ExtensionPlugInArea.AdminMenu);

            int tabIndex = 0;

            foreach (PlugInDescriptor plugin in plugins)
            {
                // Plug-ins that are not user controls cannot be loaded with LoadControl, so they
                // are skipped without consuming a tab index.
                if (!plugin.PlugInType.IsSubclassOf(typeof(System.Web.UI.UserControl)))
                {
                    continue;
                }
                // Counts only accepted plug-ins, so the first gets 1. The shared suffix ties each
                // tab to its panel and control and keeps their IDs distinct.
                tabIndex++;
                ExtensionGuiPlugInAttribute attribute = plugin.GetAttribute(GuiAttribute) as ExtensionGuiPlugInAttribute;

                // Add tab item
                Tab tab = new Tab
                    {
                        Text = attribute.DisplayName,
                        ToolTip = attribute.Description,
                        Sticky = true,
                        PlugInID = plugin.ID,
                        ID = ("PT_" + plugin.ID + "_" + tabIndex.ToString())
                    };
                tab.RequiredAccess = attribute.RequiredAccess;
                this.tabStrip.Controls.Add(tab);

                // Create panel with all contents
                Panel panel = new Panel
                {
                    ID = "PV_" + plugin.ID + "_" + tabIndex.ToString()
                };

                // The control is loaded from the attribute's Url, not from the plug-in type
                // checked above.
                System.Web.UI.Control control = Page.LoadControl(attribute.Url);
                control.ID = "PC_" + plugin.ID + "_" + tabIndex.ToString();

                panel.Controls.Add(control);
                // Init panel
                panel.Enabled = true;
                panel.Visible = true;

                // Place the panel within the placeholders
                this.tabPanel.Controls.Add(panel);
            }
        }

    }
}
