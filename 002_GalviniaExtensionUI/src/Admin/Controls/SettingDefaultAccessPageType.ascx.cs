/*
 * Lets an administrator edit a default access list with Read, Create, Edit, Delete and Administer
 * columns in an ExtensionMembershipAccessLevel control, backed by ManageAccessHandler's page-type
 * load and save calls. Page_Load sets the columns, points the add button at a client-side user and
 * group browser that reports into a JavaScript wrapper, and finds the nearest ExtensionSettings
 * ancestor. Saving writes the posted entries and then reloads the control through DataBind;
 * OnDelete saves every posted entry as NoAccess and asks the ancestor to rebind. OnPreRender
 * merges posted and stored entries when another control is being deleted, and always registers the
 * wrapper script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Security;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.UI.Admin;
namespace Galvinia.Extension.UI.Admin.Controls
{
    public class SettingDefaultAccessPageType : UserControl
    {
        /// <summary>
        /// Prepended to every key passed to TranslateText.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";
        protected Label lblSetDefaultAccessPageType;
        protected ExtensionMembershipAccessLevel malPage;
        protected ToolButton pageUserGroupAddButton;
        protected ToolButton DeleteButton;
        /// <summary>
        /// Holds the merged stored-plus-posted list built in OnPreRender and assigned to
        /// malPage.RenderAcl.
        /// </summary>
        private AccessControlList _postedAccessPageType = null;
        /// <summary>
        /// Null unless an ExtensionSettings ancestor was found; both OnDelete's rebind and
        /// OnPreRender's merge depend on it.
        /// </summary>
        private Control _parent = null;
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Administer is included here, so the control shows five columns.
            malPage.SetAccessLevelValues(new AccessLevel[] { AccessLevel.Read, AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete, AccessLevel.Administer });       
            // The callback target malPage.ClientID + "_Wrapper" is the JavaScript variable created
            // by RegisterClientObject, so that script must be present whenever the button renders.
            pageUserGroupAddButton.OnClientClick = String.Format(
                        "OpenDialogUserAndGroupBrowser('0', '', '{0}', true, ComposerMembershipBrowserDialogCompleted, {1}_Wrapper, null);",
                        UriSupport.ResolveUrlFromUIBySettings("edit"),
                        malPage.ClientID);
            // Climbs parents until an ExtensionSettings is met or the root is passed; parent ends
            // as that ancestor or null.
            Control parent = this.Parent;
            while (parent != null)
            {
                if (parent is ExtensionSettings)
                {
                    break;
                }
                parent = parent.Parent;
            }
            if (parent is ExtensionSettings)
            {
                _parent = parent;
            }            
        }
        /// <summary>
        /// Script block keyed by this control's ClientID; with this.ClientID "A" and
        /// malPage.ClientID "B", the wrapper is initialized with 'A_B' and 'A' and its table id is
        /// 'A_BTable'.
        /// </summary>
        private void RegisterClientObject()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(malPage.ClientID + "_Wrapper = new " + "ExtensionMembershipAccessLevel();\r\n");
            sb.AppendFormat(malPage.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", this.ClientID + "_" + malPage.ClientID, this.ClientID);
            sb.AppendFormat(malPage.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + malPage.ClientID + "Table");
            sb.Append(malPage.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            // Appended after EPiAccessLevelArray is created, so helper statements that use that
            // array run after it exists.
            sb.Append(ExtensionMembershipAccessLevel.GetAccessLevel(malPage) + "\r\n");
            sb.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(malPage , malPage.ClientID) + "\r\n");
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientObject" + this.ClientID.ToString(), sb.ToString(), true);
        }
        /// <summary>
        /// Base DataBind is not called; this only reloads the stored default list into the control.
        /// </summary>
        public override void DataBind()
        {
            malPage.RenderAcl = ManageAccessHandler.LoadDefaultAccessPageType();
        }
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #region Web Form Designer generated code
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
        /// <summary>
        /// A null argument falls back to the list posted to malPage; a missing or empty list
        /// returns before loading or saving anything.
        /// </summary>
        public void SaveDefaultAccessPageType(AccessControlList postedAcl)
        {
            if (postedAcl == null)
            {
                postedAcl = malPage.PostedAcl;
            }
            if (null == postedAcl) return;
            if (postedAcl.Count == 0) return;
            AccessControlList loadDefaultAccessPageType = ManageAccessHandler.LoadDefaultAccessPageType();
            ManageAccessHandler.SaveDefaultAccessPageType(loadDefaultAccessPageType, postedAcl);
            // Rebinds after the save so the control shows the stored list.
            this.DataBind();
        }
        protected void OnDelete(object sender, EventArgs args)
        {
            // Every posted entry is rewritten with the same name and entity type and NoAccess.
            AccessControlList newAccessControlList = new AccessControlList();
            AccessControlEntry entry;
            foreach (KeyValuePair<string, AccessControlEntry> item in malPage.PostedAcl)
            {
                entry = new AccessControlEntry(item.Value.Name, AccessLevel.NoAccess, item.Value.EntityType);
                newAccessControlList.Add(entry);
            }
            SaveDefaultAccessPageType(newAccessControlList);
            // Reloads again after the save, then asks the ancestor to rebind its other controls.
            malPage.RenderAcl = ManageAccessHandler.LoadDefaultAccessPageType();
            if (_parent != null)
            {
                ((ExtensionSettings)_parent).RebindNotPostBackControl(this);
            }
        }
        protected override void OnPreRender(EventArgs e)
        {         
            // Only when the ancestor's _controlDeleting is set to a different control are this
            // control's posted entries combined with the stored list and kept as the selection.
            if (_parent != null &&
                ((ExtensionSettings)_parent)._controlDeleting != null && 
                ((ExtensionSettings)_parent)._controlDeleting != this)
            {
                AccessControlList postedAcl = malPage.PostedAcl;
                malPage.SelectedAcl = postedAcl;
                AccessControlList oldAcl = ManageAccessHandler.LoadDefaultAccessPageType();
                _postedAccessPageType = ManageAccessHandler.CombineRenderACL_PostedACL(oldAcl, postedAcl);
                malPage.RenderAcl = _postedAccessPageType;
                if (malPage.SelectedAcl.Count > 0)
                    DeleteButton.Enabled = true;
            }            
            // Registered on every request, since the add button's client click needs the wrapper.
            RegisterClientObject();
            base.OnPreRender(e);
        }
    }
}
