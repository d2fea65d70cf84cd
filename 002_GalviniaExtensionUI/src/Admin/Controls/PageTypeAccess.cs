#region Using directives
using System;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer.Security;
using EPiServer.Composer.Extensions;
#endregion

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Defines the Page Type access control
    /// </summary>
    public class PageTypeAccess : PageTypeControl
    {
        // logger
        private static readonly Logger logger = new Logger(typeof(PageTypeAccess));
        // translate text prefix
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected System.Web.UI.WebControls.Label lblSubjectAccess;
        protected ExtensionMembershipAccessLevel mal;
        protected EPiServer.UI.WebControls.ToolButton UserGroupAddButton;
        protected EPiServer.UI.WebControls.ToolButton UserAddButton;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected PageTypeAdd pageTypeAddControl;
        #region Events
        private void Page_Load(object sender, EventArgs e)
        {
                       
        }
        #endregion
        #region Overrides Events
        /// <summary>
        /// The confirm script is set every render, because ClientID depends on where the control
        /// sits in the tree.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // sets action button setting
            actionButtons.DeleteButton.OnClientClick = this.PageTypeAdd.GetDeletePageTypeConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
            
        }
        #endregion
        #region Pertected Functions
         /// <summary>
        /// Registers the client object.
        /// </summary>
        private void RegisterClientObject()
        {
            // The client globals are named after mal.ClientID. Initialize receives this control's
            // ClientID joined to mal.ClientID with "_", and the access table ID is that same value
            // plus "Table".
            StringBuilder sb = new StringBuilder();
            // set client control global id
            sb.Append(mal.ClientID + "_Wrapper = new ExtensionMembershipAccessLevel();\r\n");
            sb.AppendFormat(mal.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", this.ClientID + "_" + mal.ClientID, this.ClientID);
            sb.AppendFormat(mal.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + mal.ClientID + "Table");
            sb.Append(mal.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            sb.Append(ExtensionMembershipAccessLevel.GetAccessLevel(mal) + "\r\n");
            // set value of current global variables
            sb.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(mal, mal.ClientID) + "\r\n");
            // The script key includes this control's ClientID, so each instance registers its own
            // block and a second registration with the same key is skipped.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientObject" + this.ClientID.ToString(), sb.ToString(), true);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the current access control list.
        /// </summary>
        /// <value>The current access control list.</value>
        public AccessControlList CurrentAccessControlList
        {
            get
            {
                // When nothing is stored, a fresh empty list is returned but not saved. Changes to
                // that list are lost unless they are assigned back through the setter.
                return (AccessControlList)this.ViewState["Galvinia::ExtensionManager::CurrentAccessControlList"] ?? new AccessControlList();
            }
            set
            {
                this.ViewState["Galvinia::ExtensionManager::CurrentAccessControlList"] = value;
            }
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// Binds up data
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
        }
        /// <summary>
        /// Saves the access control
        /// </summary>
        public void SaveAccess()
        {
            // void currently
        }
        #endregion
        #region Private properties
        /// <summary>
        /// Gets the page type add.
        /// </summary>
        /// <value>The page type add control.</value>
        public PageTypeAdd PageTypeAdd
        {
            get
            {
                // The parent is found by searching the tree for the ID "pageTypeAdd" and cached in
                // a field for the rest of the request. It is null when no such control exists.
                if (pageTypeAddControl == null)
                {
                    pageTypeAddControl = EPiServer.Composer.Extensions.ControlCollectionExtensions.FindControlRecursive(this, "pageTypeAdd") as PageTypeAdd;
                    
                }
                return pageTypeAddControl;
            }
        }
        #endregion
        #region Protected functions
        /// <summary>
        /// Translates the text.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Called when [delete].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnDelete(object sender, EventArgs args)
        {
            
        }
        #endregion
        protected override void OnInit(EventArgs e)
        {
            // The action buttons are created before base.OnInit so their events are wired on every
            // postback.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            actionButtons = LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            actionButtonHolder.Controls.Add(actionButtons);
            this.Load += new System.EventHandler(this.Page_Load);
            actionButtons.Save += new EventHandler(actionButtons_Save);
            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);
        }
        /// <summary>
        /// Handles the Delete event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Delete(object sender, EventArgs e)
        {
            // Delete runs only when the confirmation prompt posted "1" into the hidden field.
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            this.PageTypeAdd.DeleteCurrentPage();
        }
        /// <summary>
        /// Handles the Cancel event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Cancel(object sender, EventArgs e)
        {
            this.PageTypeAdd.CancelCurrentPage();
        }
        /// <summary>
        /// Handles the Save event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Save(object sender, EventArgs e)
        {
            // Order matters: access is saved first, then the next tab is selected, then the parent
            // is rebound so that tab shows fresh data.
            this.SaveAccess();
            this.PageTypeAdd.SetNextCurrentLookTab();
            // refresh bind data
            this.PageTypeAdd.DataBind();
        }
    }
}
