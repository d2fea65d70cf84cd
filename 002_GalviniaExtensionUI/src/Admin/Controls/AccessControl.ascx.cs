/*
 * Wraps an ExtensionMembershipAccessLevel editor (mal) so that a host can show an access control
 * list, let the user change it, and read the result back. The host calls SetACL to push a list
 * into the editor and calls GetPostedACL after postback to get what was submitted. On load,
 * ShowReadLevelOnly decides which access-level columns the editor offers and their translated
 * headings. On pre-render, a client-side wrapper object is emitted and the add-user button is
 * wired to open the user and group browser against it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using EPiServer.Security;
using EPiServer.Core;
using EPiServer.UI.WebControls;
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.UI;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class AccessControl : System.Web.UI.UserControl 
    {
        #region Controls

        /// <summary>
        /// Editor for the access entries; its ClientID names the client wrapper object built in
        /// RegisterClientObject.
        /// </summary>
        protected ExtensionMembershipAccessLevel mal;
        protected ToolButton UserGroupAddButton;

        #endregion

        #region Logger

        private static readonly Logger logger = new Logger(typeof (AccessControl));

        #endregion

        #region Localization
        /// <summary>
        /// Prepended to every key given to TranslateText, so "AccessRead" is looked up under the
        /// FunctionTypeSettings path.
        /// </summary>
        static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";
        #endregion

        #region Eventhandlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Maps each offered level to its column heading; the keys match the levels passed to
            // SetAccessLevelValues so every column gets a heading.
            Dictionary<AccessLevel, string> AccessLevels = new Dictionary<AccessLevel, string>();

            if (ShowReadLevelOnly)
            {
                mal.SetAccessLevelValues(new AccessLevel[]
			    {
				    AccessLevel.Read, 
			    });

                AccessLevels.Add(AccessLevel.Read, TranslateText("AccessRead"));

            }
            else
            {
                mal.SetAccessLevelValues(new AccessLevel[]
			    {
				    AccessLevel.Read, 
				    AccessLevel.Create, 
				    AccessLevel.Edit, 
				    AccessLevel.Delete, 
			    });

                AccessLevels.Add(AccessLevel.Read, TranslateText("AccessRead"));
                AccessLevels.Add(AccessLevel.Create, TranslateText("AccessCreate"));
                AccessLevels.Add(AccessLevel.Edit, TranslateText("AccessEdit"));
                AccessLevels.Add(AccessLevel.Delete, TranslateText("AccessDelete"));
            }

            mal.HeaderText = AccessLevels;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Kept in ViewState so the choice survives postbacks; an unset value reads as false, which
        /// gives Read, Create, Edit and Delete. It is read in OnLoad, so it must be set before this
        /// control loads to affect the current request.
        /// </summary>
        public bool ShowReadLevelOnly
        {
            get
            {
                return (bool)(this.ViewState["showreadlevelonly"] ?? false);
            }
            set
            {
                this.ViewState["showreadlevelonly"] = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a script that creates the global "&lt;mal ClientID&gt;_Wrapper" object,
        /// initializes it with the combined ids of this control and the editor, points it at the
        /// editor's rights table, and fills its access-level array and globals. The registration
        /// key includes this control's ClientID, so several instances on one page each get their
        /// own block.
        /// </summary>
        private void RegisterClientObject()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.mal.ClientID + "_Wrapper = new ExtensionMembershipAccessLevel();\r\n");
            sb.AppendFormat(this.mal.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", this.ClientID + "_" + this.mal.ClientID, this.ClientID);
            sb.AppendFormat(this.mal.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", this.ClientID + "_" + this.mal.ClientID + "Table");
            sb.Append(this.mal.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            sb.Append(ExtensionMembershipAccessLevel.GetAccessLevel(this.mal) + "\r\n");
            sb.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(this.mal, this.mal.ClientID) + "\r\n");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientObject" + this.ClientID.ToString(), sb.ToString(), true);
        }

        public AccessControlList GetPostedACL()
        {
            return this.mal.PostedAcl;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs on every render, postbacks included, because registered script blocks are not
            // kept between requests; the add button's click passes the same <mal ClientID>_Wrapper
            // object to the browser dialog, so the click depends on this script being emitted.
            RegisterClientObject();

            //add member
            UserGroupAddButton.OnClientClick = string.Format("OpenDialogUserAndGroupBrowser('0', '', '{0}', true, ComposerMembershipBrowserDialogCompleted, {1}_Wrapper, null);",
                                                                UriSupport.ResolveUrlFromUIBySettings("edit"),
                                                                this.mal.ClientID);

            base.OnPreRender(e);
        }

        /// <summary>
        /// A null list is replaced by an empty one, so the editor renders no entries instead of
        /// receiving null.
        /// </summary>
        public void SetACL(AccessControlList acl)
        {
            if (acl == null)
            {
                acl = new AccessControlList();
            }

            mal.RenderAcl = acl;
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion


    }
}
