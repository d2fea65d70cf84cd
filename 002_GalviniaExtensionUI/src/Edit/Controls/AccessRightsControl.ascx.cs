/*
 * Edit-mode control that shows and saves the access control list of CurrentPage through the child
 * access level control. Page_Load sets six access levels, registers a client script object, points
 * the add button at the user and group browser dialog and binds the page's ACL. The save handler
 * builds a new ACL from posted values, saves it, reloads the page and rebinds. CurrentPage must be
 * set before Load, since Page_Load reads its ACL.
 */
namespace Galvinia.Extension.UI.Edit.Controls
{
    using System;
    using System.Web.UI;

    using global::Galvinia.Extension.Controllers;
    using global::Galvinia.Extension.UI.Admin.Controls;

    using EPiServer.Core;
    using EPiServer.Security;
    using System.Text;
    using EPiServer;

    public class AccessRightsControl : UserControl
    {
        private PageData _CurrentPage;

        protected ExtensionMembershipAccessLevel mal;
        protected EPiServer.UI.WebControls.ToolButton UserGroupAddButton;
        protected EPiServer.UI.WebControls.ToolButton btnSave;

        public PageData CurrentPage
        {
            get
            {
                return this._CurrentPage;
            }

            set
            {
                this._CurrentPage = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The levels are passed in this order.
            this.mal.SetAccessLevelValues(
                new AccessLevel[] 
                        { 
                            AccessLevel.Read, 
                            AccessLevel.Create, 
                            AccessLevel.Edit, 
                            AccessLevel.Delete, 
                            AccessLevel.Publish, 
                            AccessLevel.Administer 
                        });

            this.RegisterClientObject();

            // {0} is the edit UI URL and {1} is the child control's ClientID, so the callback
            // target matches the wrapper variable that RegisterClientObject declares.
            this.UserGroupAddButton.OnClientClick = string.Format(
                "OpenDialogUserAndGroupBrowser('0', '', '{0}', true, ComposerMembershipBrowserDialogCompleted, {1}_Wrapper, null);",
                EPiServer.UriSupport.ResolveUrlFromUIBySettings("edit"),
                mal.ClientID);


            this.mal.RenderAcl = CurrentPage.ACL;
            this.mal.DataBind();
        }

        /// <summary>
        /// Builds a script declaring a global wrapper variable named after the child's ClientID.
        /// Example: own ClientID "a" and child "m" give m_Wrapper, Initialize('a_m','a') and table
        /// id 'a_mTable'.
        /// </summary>
        private void RegisterClientObject()
        {
            StringBuilder objectScript = new StringBuilder();
            objectScript.Append(this.mal.ClientID + "_Wrapper = new ExtensionMembershipAccessLevel();\r\n");
            objectScript.AppendFormat(
                    this.mal.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n",
                    this.ClientID + "_" + this.mal.ClientID, this.ClientID);

            objectScript.AppendFormat(this.mal.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + this.mal.ClientID + "Table");
            objectScript.Append(this.mal.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            objectScript.Append(ExtensionMembershipAccessLevel.GetAccessLevel(this.mal) + "\r\n");
            objectScript.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(this.mal, this.mal.ClientID) + "\r\n");

            // The key includes this control's ClientID, so each instance registers its own block;
            // true makes the framework add script tags.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientObject" + this.ClientID.ToString(),
                objectScript.ToString(), true);
        }



        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
            this.btnSave.Click += new EventHandler(btnSave_Click);

        }

        /// <summary>
        /// The page is read again through DataFactory after saving, so the control shows the saved
        /// ACL and not the one held by CurrentPage.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            
            PageAccessControlList acl = new PageAccessControlList(this.CurrentPage.PageLink, this.mal.PostedAcl);
            acl.Save();
            PageData updatedCurrentpage = EPiServer.DataFactory.Instance.GetPage(this.CurrentPage.PageLink);
            this.mal.RenderAcl = updatedCurrentpage.ACL;
            this.mal.DataBind();
        }

    }
}
