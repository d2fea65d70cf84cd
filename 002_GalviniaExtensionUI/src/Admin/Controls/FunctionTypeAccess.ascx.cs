/*
 * Drives the access step of the function type editor. An action button bar is loaded at init, and
 * its Save, Cancel and Delete events are passed to the owning FunctionTypeAdd, which is reached
 * through FunctionTypeControlRef. Before each render the delete button gets a client confirm
 * script built around a hidden input. The delete handler later reads that input from the posted
 * form and goes ahead only when it holds "1".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using EPiServer.Web.WebControls;
using EPiServer.Security;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class FunctionTypeAccess : FunctionTypeControl
    {
        private static readonly Logger logger = new Logger(typeof(FunctionTypeAccess));
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";
        private AccessLevel[] accessLevels = new AccessLevel[] { 
            AccessLevel.Read, 
            AccessLevel.Create,
            AccessLevel.Edit, 
            AccessLevel.Delete
        };

        protected ExtensionMembershipAccessLevel mal;
        protected EPiServer.UI.WebControls.ToolButton UserGroupAddButton;
        protected EPiServer.UI.WebControls.ToolButton UserAddButton;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;

        protected override void OnLoad(EventArgs e) { }

        /// <summary>
        /// The confirm script is attached on every render, so each response carries it. It is built
        /// from the hidden input's client ID, the same input that actionButtons_Delete reads back
        /// by its unique ID.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            this.actionButtons.DeleteButton.OnClientClick=this.FunctionTypeAdd.GetDeleteFunctionConfirmMessage(this.inputHiddenDelete.ClientID);
            base.OnPreRender(e);
        }

        private AccessControlList CurrentACL
        {
            get { return (AccessControlList)(ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] ?? new AccessControlList()); }
            set
            {
                if(value != null) 
                    ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] = value;
                else
                    ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] = new AccessControlList();
            }
        }

        public void SaveAccess()
        {

        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        #region Web Form Designer generated code
        protected override void OnInit(System.EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// The action bar is loaded from its .ascx during Init and added to the placeholder before
        /// its handlers are attached. This way it exists again on every postback in time for its
        /// Save, Cancel and Delete events to be raised.
        /// </summary>
        private void InitializeComponent()
        {
            this.actionButtons = this.LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            this.actionButtonHolder.Controls.Add(this.actionButtons);
            this.actionButtons.Save += new EventHandler(actionButtons_Save);
            this.actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            this.actionButtons.Delete += new EventHandler(actionButtons_Delete);
        }      

        private void actionButtons_Delete(object sender, EventArgs e)
        {
            // Deletion goes ahead only when the posted hidden field is exactly "1". Any other
            // value, including an absent field that reads as null, returns without touching the
            // function.
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
                return;
            this.FunctionTypeAdd.DeleteCurrentFunction();
        }

        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            this.FunctionTypeAdd.CancelCurrentFunction();
        }

        private void actionButtons_Save(object sender, EventArgs e)
        {
            // Saving on this step moves the owner to its following tab and rebinds it, so the new
            // tab's content is shown.
            this.FunctionTypeAdd.SetNextCurrentLookTab();
            this.FunctionTypeAdd.DataBind();
        }
        #endregion

        protected void OnSave(object sender, EventArgs args)
        {
           
        }

        /// <summary>
        /// Resolves the owning editor from FunctionTypeControlRef with as, so it is null when that
        /// reference is not a FunctionTypeAdd. The handlers and OnPreRender need it to be a
        /// FunctionTypeAdd.
        /// </summary>
        public FunctionTypeAdd FunctionTypeAdd
        {
            get
            {
                return this.FunctionTypeControlRef as FunctionTypeAdd;

            }
        }
    }
}
