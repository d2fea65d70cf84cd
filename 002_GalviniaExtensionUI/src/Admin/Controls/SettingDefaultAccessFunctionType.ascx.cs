/*
 * Lets an administrator edit a default access list with Read, Create, Edit and Delete columns in
 * an ExtensionMembershipAccessLevel control, loading the list from ManageAccessHandler on DataBind
 * and saving posted entries back through it. Page_Load sets the columns and their translated
 * headers, points the add button at a client-side user and group browser that reports into a
 * JavaScript wrapper object, and finds the nearest ExtensionSettings ancestor. OnDelete stores
 * every posted entry as NoAccess, reloads the list and asks that ancestor to rebind. OnPreRender
 * merges posted and stored entries when the ancestor reports another control as deleting, and on
 * every render registers the script that creates the wrapper the add button calls.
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
    public class SettingDefaultAccessFunctionType : UserControl
    {
        /// <summary>
        /// Prepended to every key in TranslateText, so "FunctionTypeSettings/AccessRead" is looked
        /// up as "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/AccessRead".
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";
        protected Label lblSetDefaultAccessFunctionType;
        protected ExtensionMembershipAccessLevel malFun;
        protected ToolButton funUserGroupAddButton;
        protected ToolButton DeleteButton;
        /// <summary>
        /// Holds the merged stored-plus-posted list built in OnPreRender, which then becomes the
        /// control's RenderAcl.
        /// </summary>
        private AccessControlList _postedAccessFunctionType = null;
        /// <summary>
        /// Stays null when no ExtensionSettings ancestor exists; OnDelete then skips the rebind and
        /// OnPreRender skips the merge.
        /// </summary>
        private Control _parent = null;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The header dictionary below has one text for each of these four levels, keyed by the
            // same AccessLevel values.
            malFun.SetAccessLevelValues(new AccessLevel[] { AccessLevel.Read, AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete }); 

            Dictionary<AccessLevel, string> headerTextFucntionType = new Dictionary<AccessLevel, string>();
            headerTextFucntionType.Add(AccessLevel.Read, TranslateText("FunctionTypeSettings/AccessRead"));
            headerTextFucntionType.Add(AccessLevel.Create, TranslateText("FunctionTypeSettings/AccessCreate"));
            headerTextFucntionType.Add(AccessLevel.Edit, TranslateText("FunctionTypeSettings/AccessEdit"));
            headerTextFucntionType.Add(AccessLevel.Delete, TranslateText("FunctionTypeSettings/AccessDelete"));

            malFun.HeaderText = headerTextFucntionType;
            // The browser's callback target is the JavaScript variable malFun.ClientID +
            // "_Wrapper", which only exists once RegisterClientObject has emitted its script, so
            // that script is registered on every render.
            funUserGroupAddButton.OnClientClick = String.Format(
                        "OpenDialogUserAndGroupBrowser('0', '', '{0}', true, ComposerMembershipBrowserDialogCompleted, {1}_Wrapper, null);",
                        UriSupport.ResolveUrlFromUIBySettings("edit"),
                        malFun.ClientID);

            // Walks up the control tree until it reaches an ExtensionSettings or runs past the
            // root, leaving parent as that ancestor or null.
            Control parent = this.Parent;
            while (parent != null)
            {
                if (parent is ExtensionSettings)
                {
                    break;
                }
                parent = parent.Parent;
            }
            // The type test is false for null, so _parent is set only when the walk found an
            // ExtensionSettings.
            if (parent is ExtensionSettings)
            {
                _parent = parent;
            }            
        }

        /// <summary>
        /// Emits the script that creates and initializes the wrapper; the block key contains this
        /// control's ClientID, so two instances on one page register separate blocks.
        /// </summary>
        private void RegisterClientObject()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(malFun.ClientID + "_Wrapper = new " + "ExtensionMembershipAccessLevel();\r\n");
            // With this.ClientID "A" and malFun.ClientID "B", Initialize receives 'A_B' and 'A',
            // and the next line sets the table id to 'A_BTable'.
            sb.AppendFormat(malFun.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", this.ClientID + "_" + malFun.ClientID, this.ClientID);
            sb.AppendFormat(malFun.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + malFun.ClientID + "Table");
            sb.Append(malFun.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            // The helper output comes after the line that creates EPiAccessLevelArray, so any
            // statement in it that uses the array runs after the array exists.
            sb.Append(ExtensionMembershipAccessLevel.GetAccessLevel(malFun) + "\r\n");
            sb.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(malFun, malFun.ClientID) + "\r\n");
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientObject" + this.ClientID.ToString(), sb.ToString(), true);
        }

        /// <summary>
        /// Base DataBind is not called, so this only reloads the stored list into the control and
        /// does not bind child controls.
        /// </summary>
        public override void DataBind()
        {
            malFun.RenderAcl = ManageAccessHandler.LoadDefaultAccessFunctionType();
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
        /// A null argument means "use what was posted to malFun"; OnDelete passes its own list
        /// instead. A missing or empty list returns without touching storage, and the control is
        /// not reloaded here, so callers reset RenderAcl themselves.
        /// </summary>
        public void SaveDefaultAccessFunctionType(AccessControlList postedAcl)
        {
            if (postedAcl == null)
            {
                postedAcl = malFun.PostedAcl;
            }
            if (null == postedAcl) return;
            if (postedAcl.Count == 0) return;

            AccessControlList loadDefaultAccessFunction = ManageAccessHandler.LoadDefaultAccessFunctionType();
            ManageAccessHandler.SaveDefaultAccessFunctionType(loadDefaultAccessFunction, postedAcl);
        }


        protected void OnDelete(object sender, EventArgs args)
        {
            // Each posted entry keeps its name and entity type but gets NoAccess; a group posted
            // with Read and Edit, for example, is saved as a NoAccess entry.
            AccessControlList newAccessControlList = new AccessControlList();
            AccessControlEntry entry;
            foreach (KeyValuePair<string, AccessControlEntry> item in malFun.PostedAcl)
            {
                entry = new AccessControlEntry(item.Value.Name, AccessLevel.NoAccess, item.Value.EntityType);
                newAccessControlList.Add(entry);
            }
            SaveDefaultAccessFunctionType(newAccessControlList);
            // Reload after saving so the table shows the stored state rather than the posted one.
            malFun.RenderAcl = ManageAccessHandler.LoadDefaultAccessFunctionType();
            if (_parent != null)
            {
                ((ExtensionSettings)_parent).RebindNotPostBackControl(this);
            }
        }


        protected override void OnPreRender(EventArgs e)
        {
            // The merge runs only when the ancestor's _controlDeleting holds some other control;
            // this control's posted entries are then shown combined with the stored list, and
            // Delete is enabled if any were posted.
            if (_parent != null &&
                ((ExtensionSettings)_parent)._controlDeleting != null &&
                ((ExtensionSettings)_parent)._controlDeleting != this)
            {
                AccessControlList postedAcl = malFun.PostedAcl;
                malFun.SelectedAcl = postedAcl;
                AccessControlList oldAcl = ManageAccessHandler.LoadDefaultAccessFunctionType();
                _postedAccessFunctionType = ManageAccessHandler.CombineRenderACL_PostedACL(oldAcl, postedAcl);
                malFun.RenderAcl = _postedAccessFunctionType;
                if (malFun.SelectedAcl.Count > 0)
                    DeleteButton.Enabled = true;
            }
            // Runs on every render, whether or not the merge branch ran, because the add button's
            // client click depends on the wrapper.
            RegisterClientObject();
            base.OnPreRender(e);
        }
    }
}
