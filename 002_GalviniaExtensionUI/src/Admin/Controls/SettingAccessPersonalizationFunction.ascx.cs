/*
 * Edits one set of access rights for every content function type whose page type has a
 * PersonalizationContainerProperty definition. An ExtensionMembershipAccessLevel control offers
 * Read, Create, Edit and Delete columns. It shows the access list of the first matching function
 * type, and a save writes the posted list to every matching type. On load the control finds its
 * nearest ExtensionSettings ancestor, which it asks to rebind after a delete and checks during
 * prerender. Prerender registers a JavaScript wrapper object named after malFun's client id, which
 * the add-user button passes to the user and group browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.UI.Edit.Controls.Personalization;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer;
using EPiServer.UI.WebControls;
using System.IO;
using Galvinia.Extension.UI.Admin;
using EPiServer.Security;
using EPiServer.DataAbstraction;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class SettingAccessPersonalizationFunction : System.Web.UI.UserControl
    {
        /// <summary>
        /// Prefix joined to every key passed to TranslateText.
        /// </summary>
        private const string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected ToolButton DeleteButton;
        private Control _parent;
        /// <summary>
        /// Holds the merged access list built in OnPreRender.
        /// </summary>
        private AccessControlList _postedAccessFunctionType;
        protected ToolButton funUserGroupAddButton;
        protected Label lblSetDefaultAccessFunctionType;
        protected ExtensionMembershipAccessLevel malFun;

        private void Page_Load(object sender, EventArgs e)
        {
            // These four levels define the columns, and the header dictionary below uses the same
            // levels as keys.
            malFun.SetAccessLevelValues(new EPiServer.Security.AccessLevel[] { 
                AccessLevel.Read, 
                AccessLevel.Create, 
                AccessLevel.Edit, 
                AccessLevel.Delete });

            var headerText = new Dictionary<EPiServer.Security.AccessLevel, string>
            {
                {AccessLevel.Read, TranslateText("FunctionTypeSettings/AccessRead")},
                {AccessLevel.Create, TranslateText("FunctionTypeSettings/AccessCreate")},
                {AccessLevel.Edit, TranslateText("FunctionTypeSettings/AccessEdit")},
                {AccessLevel.Delete, TranslateText("FunctionTypeSettings/AccessDelete")}
            };
            malFun.HeaderText = headerText;

            // The "{1}_Wrapper" name must match the object created in RegisterClientObject.
            funUserGroupAddButton.OnClientClick = string.Format("OpenDialogUserAndGroupBrowser('0', '', '{0}', true, ComposerMembershipBrowserDialogCompleted, {1}_Wrapper, null);"
                                                                , EPiServer.UriSupport.ResolveUrlFromUIBySettings("edit"), malFun.ClientID);

            // Walks up the ancestors to the nearest ExtensionSettings; _parent stays null when
            // there is none, and parent-related steps are then skipped.
            Control control = this.Parent;
            while (control != null && !(control is ExtensionSettings))
            {
                if (control != null)
                    control = control.Parent;
            }

            _parent = control;
        }

        private IEnumerable<ContentFunctionType> PersonalizationFunctionTypes
        {
            get
            {
                // Where is deferred, so each use of this property runs the query against
                // ContentFunctionTypeManager.List() again, including the Count and FirstOrDefault
                // calls.
                var viewComponents =
                    ContentFunctionTypeManager.List().Where(
                        cf =>
                        cf.PageType.Definitions.Any(
                            pageDef => pageDef.Type.DefinitionType.Equals(typeof(PersonalizationContainerProperty))));
                return viewComponents;
            }
        }

        private void RegisterClientObject()
        {
            StringBuilder clientJavaScript = new StringBuilder();
            // The wrapper is a page-global JavaScript variable named from malFun.ClientID, and it
            // is initialised with ids built from this control's client id.
            clientJavaScript.Append(malFun.ClientID + "_Wrapper = new ExtensionMembershipAccessLevel();\r\n");
            clientJavaScript.AppendFormat(malFun.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", this.ClientID + "_" + malFun.ClientID, this.ClientID);
            clientJavaScript.AppendFormat(malFun.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + malFun.ClientID + "Table");
            clientJavaScript.Append(malFun.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            clientJavaScript.Append(ExtensionMembershipAccessLevel.GetAccessLevel(malFun) + "\r\n");
            clientJavaScript.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(malFun, malFun.ClientID) + "\r\n");
            // The key includes ClientID, so each instance on the page registers its own block.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientObject" + this.ClientID, clientJavaScript.ToString(), true);
        }

        public override void DataBind()
        {
            // Only the first matching type's list is shown, because a save writes the same posted
            // list to all matching types.
            if (this.PersonalizationFunctionTypes != null &&
                this.PersonalizationFunctionTypes.Count() > 0)
                malFun.RenderAcl =
                    ManageAccessHandler.GetACLOfFunctionType(this.PersonalizationFunctionTypes.FirstOrDefault().
                                                                                               FunctionTypeID);
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        public void SaveAccessFunctionType(AccessControlList postedAcl)
        {
            // A null argument means the list posted through malFun is used, and an empty or
            // missing list saves nothing.
            if (postedAcl == null)
            {
                postedAcl = malFun.PostedAcl;
            }

            if (postedAcl == null || postedAcl.Count == 0)
            {
                return;
            }
            if (this.PersonalizationFunctionTypes != null &&
                this.PersonalizationFunctionTypes.Count() > 0)
            {
                // The first type's current list is passed as the existing state for each matching
                // type, together with that type's id.
                AccessControlList renderAcl =
                    ManageAccessHandler.GetACLOfFunctionType(this.PersonalizationFunctionTypes.FirstOrDefault().
                                                                                               FunctionTypeID);
                foreach (var functionType in this.PersonalizationFunctionTypes)
                {
                    ManageAccessHandler.SaveAccessFunctionType(renderAcl, postedAcl, functionType.FunctionTypeID);
                }
            }
        }
        
        /// <summary>
        /// Delete all Permission
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnDelete(object sender, EventArgs args)
        {
            // Builds one entry per posted entry, with the same name and entity type but NoAccess.
            // Saving that list clears every listed permission on all matching types.
            AccessControlList accessControlListDeleteAllDeleteAll = new AccessControlList();
            foreach (
                var item in
                    malFun.PostedAcl.Select(
                        pair =>
                        new AccessControlEntry(pair.Value.Name, AccessLevel.NoAccess, pair.Value.EntityType)))
            {
                accessControlListDeleteAllDeleteAll.Add(item);
            }

            SaveAccessFunctionType(accessControlListDeleteAllDeleteAll);
            // Re-reads the stored list after the delete, then asks the ExtensionSettings ancestor
            // to rebind this control.
            if (this.PersonalizationFunctionTypes.Count() > 0)
                malFun.RenderAcl =
                       ManageAccessHandler.GetACLOfFunctionType(this.PersonalizationFunctionTypes.FirstOrDefault().
                                                                                                  FunctionTypeID);
            if (_parent != null)
            {
                ((ExtensionSettings)_parent).RebindNotPostBackControl(this);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs only when the ancestor has some other control marked as being deleted. The
            // posted entries are merged with the stored list and rendered, so this control keeps
            // what was posted.
            if (_parent != null && ((ExtensionSettings)_parent)._controlDeleting != null && ((ExtensionSettings)_parent)._controlDeleting != this)
            {
                AccessControlList postedAcl = malFun.PostedAcl;
                malFun.SelectedAcl = postedAcl;
                AccessControlList renderAcl = new AccessControlList();
                if (this.PersonalizationFunctionTypes != null &&
                    this.PersonalizationFunctionTypes.Count() > 0)
                    renderAcl =
                        ManageAccessHandler.GetACLOfFunctionType(this.PersonalizationFunctionTypes.FirstOrDefault().
                                                                                                   FunctionTypeID);
                _postedAccessFunctionType = ManageAccessHandler.CombineRenderACL_PostedACL(renderAcl, postedAcl);
                malFun.RenderAcl = _postedAccessFunctionType;
                // The delete button is enabled only when something is selected; otherwise its
                // state is left unchanged.
                if (malFun.SelectedAcl.Count > 0)
                {
                    DeleteButton.Enabled = true;
                }
            }

            // Runs on every request, so the client wrapper always exists for the add button's
            // script.
            RegisterClientObject();

            base.OnPreRender(e);
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent attaches Page_Load before base.OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
