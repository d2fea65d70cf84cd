/*
 * Renders an editable grid of access rights and reads the edited grid back from the posted form.
 * There is one row per entry of the AccessControlList given through RenderAcl, and one checkbox
 * column per level in AccessLevelValues. OnPreRender creates the empty table, registers the
 * control for postback data and emits client script variables. Building that script gives each
 * user or group name a numeric identifier, and Render reuses the same identifiers when it adds the
 * header and rows, so script and markup agree. Every form field name embeds that identifier, such
 * as p_0_4 for a checkbox or p_0_save for a row's save flag. LoadPostData splits posted names on
 * underscores to rebuild entries into PostedAcl.
 */
using Galvinia.Extension.Common;
using EPiServer;
using EPiServer.ClientScript;
using EPiServer.UI;
using EPiServer.Security;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Collections.Specialized;
using log4net;
using EPiServer.Web.PageExtensions;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// This class is a modified EPiServer.Web.WebControls.MembershipAccessLevel.
    /// </summary>
    [ToolboxData("<{0}:MembershipAccessLevel runat=server></{0}:MembershipAccessLevel>"), DefaultProperty("Text")]
    public class MembershipAccessLevel : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Column set for both the header cells and each row's checkboxes. AddHeaders and AddRow
        /// walk it in the same order, so titles and checkboxes line up.
        /// </summary>
        private AccessLevel[] _accessLevelValues = { AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete };
        /// <summary>
        /// ACL to display, set only through RenderAcl. When it is null, no rows are rendered and no
        /// name collection script is emitted.
        /// </summary>
        private AccessControlList _aclDataSet;
        /// <summary>
        /// Maps a user or group name to its identifier as a string. StringDictionary compares keys
        /// case-insensitively, so names that differ only in case share one identifier.
        /// </summary>
        private readonly StringDictionary _identifiers = new StringDictionary();
        /// <summary>
        /// Next identifier to hand out. It is also sent to the client as EPiIdentityCounter.
        /// </summary>
        private int _identifierCounter;
        /// <summary>
        /// Filled by LoadPostData and exposed read-only as PostedAcl.
        /// </summary>
        private AccessControlList _loadedDataSet = new AccessControlList();
        public HtmlTable table;
        private static readonly Logger logger = new Logger(typeof(MembershipAccessLevel));
        private void AddAccessCheckBox(AccessLevel access, bool selected, string UserOrGroupName, HtmlTableRow row)
        {
            // Adds one cell holding a checkbox for a single level of one row. Its value is the
            // level number, so LoadPostData can OR the values of checked boxes into the row's
            // rights.
            var cell = CreateCell();

            var identifier = GetIdentifier(UserOrGroupName);
            var checkbox = new HtmlInputCheckBox();
            // A single click highlights the row through the client object named after this
            // control's ClientID.
            checkbox.Attributes.Add("OnClick",
                                    string.Format(
                                        ClientID + "_Wrapper.highlightRow('{0}', true);",
                                        identifier));
            var value = (int)access;
            // A double-click passes the client function the row's element prefix, the identifier
            // and the level number.
            checkbox.Attributes.Add("ondblclick",
                                    string.Format(
                                        "return " + ClientID +
                                        "_Wrapper.SecEnableAccess('{0}_p_{1}',{2},{1});",
                                        NamingContainer.ClientID, identifier,
                                        value.ToString()));
            checkbox.Value = ((int)access).ToString();
            checkbox.Checked = selected;
            checkbox.ID = string.Format("p_{0}_{1}", identifier, checkbox.Value);
            checkbox.Name = string.Format("p_{0}_{1}", identifier, (int)access);
            cell.Controls.Add(checkbox);
            row.Controls.Add(cell);
        }

        /// <summary>
        /// Adds the headers.
        /// </summary>
        /// <param name="table">The table.</param>
        private void AddHeaders(HtmlTable table)
        {
            // The first header cell sits above the name column and holds a hidden input instead of
            // a title.
            var row = new HtmlTableRow();
            var headCell = CreateCell();
            var hiddenUserOrGroupNames = new HtmlInputHidden { Name = UniqueID, Value = "0" };
            headCell.Controls.Add(hiddenUserOrGroupNames);
            row.Controls.Add(headCell);

            //Headers
            foreach (AccessLevel access in AccessLevelValues)
            {
                headCell = CreateCell();
                headCell.InnerText = Globalization.TranslateText(AccessControlList.TranslatableString(access),false);
                row.Controls.Add(headCell);
            }

            // The last header cell holds the mark-all link above each row's mark cell. Returning
            // false from its onclick keeps the link from navigating.
            headCell = CreateCell();
            var markHeaderImg = new HyperLink();
            markHeaderImg.Attributes.Add("onclick", ClientID + "_Wrapper.highlightAll();return false;");
            markHeaderImg.ID = "markHeader";
            markHeaderImg.ToolTip = Globalization.TranslateText("/admin/security/markall",false);
            markHeaderImg.Text = Globalization.TranslateText("/admin/security/mark",false);
            headCell.Attributes.Add("class", "epieditaccessrightheaders");
            headCell.Controls.Add(markHeaderImg);

            row.Controls.Add(headCell);

            table.Controls.Add(row);
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="ace">The ace.</param>
        /// <param name="table">The table.</param>
        private void AddRow(AccessControlEntry ace, HtmlTable table)
        {
            AccessLevel accessRights = ace.Access;
            string userOrGroupName = ace.Name;
            // Returns the identifier already assigned while the script was built in OnPreRender,
            // so row IDs, field names and script keys match.
            var identifier = GetIdentifier(userOrGroupName);
            var row = new HtmlTableRow();
            row.ID = string.Format("row_{0}", identifier);

            // Namn
            AddUserOrGroupCell(ace.EntityType, userOrGroupName, row);

            // Form checckboxes
            foreach (AccessLevel access in AccessLevelValues)
            {
                // A box is checked when the entry holds that level's bit. For example, with rights
                // Edit|Delete (12), the Edit box (4) is checked since 4 & 12 = 4, while the Create
                // box (2) is not since 2 & 12 = 0.
                AddAccessCheckBox(access, ((access & accessRights) > 0), userOrGroupName, row);
            }

            HtmlTableCell cell = CreateCell();
            var literal = new Literal();
            // Form hidden fields
            var HiddenSecurityEntryType = new HtmlInputHidden();
            HiddenSecurityEntryType.Name = string.Format("SecurityEntryType_{0}_save", identifier);
            HiddenSecurityEntryType.Value = ((int)ace.EntityType).ToString();
            HiddenSecurityEntryType.ID = string.Format("SecurityEntryType_{0}_save", identifier);

            // Row save flag, posted as p_{identifier}_save and starting empty. LoadPostData keeps
            // the row only if this posts as "true". Because it comes after the row's checkboxes in
            // the markup, it also follows them in the post.
            var HiddenP = new HtmlInputHidden();
            HiddenP.Name = string.Format("p_{0}_save", identifier);
            HiddenP.ID = string.Format("p_{0}_save", identifier);
            HiddenP.Value = "";

            var ImgMark = new Image();
            ImgMark.Attributes.Add("name", string.Format("check_{0}", identifier));
            ImgMark.Attributes.Add("onclick", string.Format(ClientID + "_Wrapper.highlightRow('{0}', false);", identifier));
            ImgMark.ID = string.Format("check_{0}", identifier);
            ImgMark.ImageUrl = ThemeUtility.GetImageThemeUrl(Page, "Tools/CheckOff.gif");
            ImgMark.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo",false);

            cell.Attributes.Add("class", "epieditaccessrightmark");
            cell.Controls.Add(ImgMark);
            cell.Controls.Add(literal);
            cell.Controls.Add(HiddenP);
            cell.Controls.Add(HiddenSecurityEntryType);
            row.Controls.Add(cell);

            table.Controls.Add(row);
        }

        /// <summary>
        /// Adds the user or group cell.
        /// </summary>
        /// <param name="isUserOrGroup">if set to <c>true</c> [is user or group].</param>
        /// <param name="UserOrGroupName">Name of the user or group.</param>
        /// <param name="row">The row.</param>
        private void AddUserOrGroupCell(SecurityEntityType isUserOrGroup, string UserOrGroupName, HtmlTableRow row)
        {
            HtmlTableCell cell = CreateCell();
            var identifier = GetIdentifier(UserOrGroupName);
            cell.Attributes.Add("class", "epieditaccessrightuserandgroupicon");

            var span = new HtmlGenericControl("span");
            span.Attributes.Add("onclick", string.Format(ClientID + "_Wrapper.highlightRow('{0}', false)", identifier));
            Image userOrGroupImage = new Image();
            userOrGroupImage.Attributes.Add("name", "icon_" + GetIdentifier(UserOrGroupName));
            // The icon depends on the entity type; an unknown type gives an empty theme path.
            userOrGroupImage.ImageUrl = ThemeUtility.GetImageThemeUrl(Page, GetPathToPics(isUserOrGroup));
            userOrGroupImage.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo",false);
            userOrGroupImage.ID = string.Format("icon_{0}", identifier);
            userOrGroupImage.Attributes.Add("name", string.Format("icon_{0}", identifier));

            var userOrGroup = new HyperLink();
            userOrGroup.ID = string.Format("name_{0}", identifier);
            userOrGroup.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo",false);
            // The visible name is HTML-encoded, while the hidden input below carries the raw name
            // that LoadPostData reads back as the entry name.
            userOrGroup.Text = System.Web.HttpUtility.HtmlEncode(UserOrGroupName);
            var HiddenUserOrGroupName = new HtmlInputHidden();
            HiddenUserOrGroupName.Value = UserOrGroupName;
            HiddenUserOrGroupName.ID = string.Format("HiddenUserOrGroupName{0}", identifier);

            span.Controls.Add(HiddenUserOrGroupName);
            span.Controls.Add(userOrGroupImage);
            span.Controls.Add(userOrGroup);
            cell.Controls.Add(span);
            row.Controls.Add(cell);
        }

        /// <summary>
        /// Creates the cell.
        /// </summary>
        /// <returns></returns>
        private static HtmlTableCell CreateCell()
        {
            return new HtmlTableCell();
        }

        /// <summary>
        /// Creates the javascript global vars.
        /// </summary>
        /// <returns></returns>
        public string CreateJavascriptGlobalVars()
        {
            // Emits client globals: the table and naming container IDs, the name collection, theme
            // image URLs, translated labels, the next free identifier and the highlight class. The
            // name collection step is where each ACL name first gets its identifier.
            var sb = new StringBuilder();
            sb.AppendFormat("var EPiTableAccessRights = '{0}';\r\n", table.ClientID);
            // Assigned without var, so it sets a global clientID instead of declaring one.
            sb.AppendFormat("clientID = '{0}';\r\n", NamingContainer.ClientID);
            sb.AppendFormat("var uniqueID = '{0}$';\r\n", NamingContainer.UniqueID);
            sb.Append(SetupUserAndGroupsCollection() + "\r\n");

            sb.AppendFormat("var EPiTranslateToolsCheck='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, "Tools/Check.gif"));
            sb.AppendFormat("var EPiTranslateToolsCheckOff='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, "Tools/CheckOff.gif"));
            sb.AppendFormat("var EPiTranslateAdminSecuritySelectedInfo='{0}';\r\n", Globalization.TranslateText("/admin/security/selectedinfo",false));
            sb.AppendFormat("var EPiTranslateAdminSecurityNotSelectedInfo='{0}';\r\n", Globalization.TranslateText("/admin/security/notselectedinfo",false));
            sb.AppendFormat("var EPiTranslateAdminSecurityUnmark='{0}';\r\n", Globalization.TranslateText("/admin/security/unmark",false));
            sb.AppendFormat("var EPiTranslateAdminSecurityMark='{0}';\r\n", Globalization.TranslateText("/admin/security/mark",false));
            sb.AppendFormat("var EPiTranslateEmpty='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, ""));
            sb.AppendFormat("var EPiTranslateAdminSecurityMarkAll='{0}';\r\n", Globalization.TranslateText("/admin/security/markall",false));
            sb.AppendFormat("var EPiTranslateAdminSecurityUnMarkAll='{0}';\r\n", Globalization.TranslateText("/admin/security/unmarkall",false));
            // Entries are indexed by entity kind as written below: 0 user, 1 role, 2 visitor
            // group.
            sb.Append("var EPiAccessRightsImageArray = new Array();");
            sb.AppendFormat("EPiAccessRightsImageArray[0]='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, GetPathToPics(SecurityEntityType.User)));
            sb.AppendFormat("EPiAccessRightsImageArray[1]='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, GetPathToPics(SecurityEntityType.Role)));
            sb.AppendFormat("EPiAccessRightsImageArray[2]='{0}';\r\n", ThemeUtility.GetImageThemeUrl(Page, GetPathToPics(SecurityEntityType.VisitorGroup)));

            // Written after SetupUserAndGroupsCollection, so it counts every identifier assigned
            // to the ACL rows.
            sb.AppendFormat("var EPiIdentityCounter = {0};\r\n", _identifierCounter);
            sb.AppendFormat("var EPiSelectedRowCss = '{0}';\r\n", SelectedRowCss);
            return sb.ToString();
        }
        
        /// <summary>
        /// Gets the access level.
        /// </summary>
        /// <param name="mal">The mal.</param>
        /// <returns></returns>
        public static string GetAccessLevel(MembershipAccessLevel mal) 
        {
            // Emits one script assignment per column, mapping its index to the level number. With
            // the default columns and EPiServer's level values, indexes 0, 1 and 2 get 2, 4 and 8.
            var accessLevels = new StringBuilder();
            var currentEntry = 0;
            foreach (AccessLevel access in mal.AccessLevelValues)
            {
                accessLevels.AppendFormat(mal.ClientID + "_Wrapper.EPiAccessLevelArray[{0}] = {1};", currentEntry, (int)access);
                currentEntry++;
            }

            return accessLevels.ToString();
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private string GetIdentifier(string name)
        {
            // The first lookup of a name assigns the next counter value, and later lookups return
            // it unchanged. For example, names A, B, A give 0, 1, 0.
            if (!_identifiers.ContainsKey(name))
            {
                _identifiers.Add(name, _identifierCounter.ToString());
                _identifierCounter++;
            }
            return _identifiers[name];
        }

        /// <summary>
        /// Gets the path to pics.
        /// </summary>
        /// <param name="securityEntryType">Type of the security entry.</param>
        /// <returns></returns>
        private static string GetPathToPics(SecurityEntityType securityEntryType)
        {
            switch (securityEntryType)
            {
                case SecurityEntityType.User:
                    return("SecurityTypes/User.gif");
                case SecurityEntityType.Role:
                    return("SecurityTypes/Role.gif");
                case SecurityEntityType.VisitorGroup:
                    return ("SecurityTypes/VisitorGroup.gif");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Loads the post data.
        /// </summary>
        /// <param name="postDataKey">The post data key.</param>
        /// <param name="postCollection">The post collection.</param>
        /// <returns></returns>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // Bits of checked boxes accumulate here until the row's save field is reached, then
            // reset for the next row. This relies on a row's checkboxes being posted before its
            // save field, which follows from AddRow's order.
            var accessLevel = 0;

            // Any exception ends parsing. It is logged, and entries added before it stay in
            // PostedAcl.
            try
            {
                for (var currentKeyID = 0; currentKeyID < postCollection.AllKeys.Length; currentKeyID++)
                {
                    string[] nameValue;
                    string keyName = postCollection.GetKey(currentKeyID);
                    string delimiter = "$";

                    // Field names carry the naming container's UniqueID and '$' as a prefix.
                    // Stripping it leaves a name such as p_0_4, which splits into p, 0 and 4.
                    if (!string.IsNullOrEmpty(keyName) && NamingContainer != null && keyName.StartsWith(NamingContainer.UniqueID + delimiter))
                    {
                        nameValue = keyName.Substring(NamingContainer.UniqueID.Length + 1).Split('_');
                    }
                    else
                    {
                        //UniqueID of parent, for example Page.UniqueID or EPiFormsUniqueID
                        nameValue = keyName.Split('_');
                    }

                    // Only three-part names that start with p count. SecurityEntryType_0_save has
                    // three parts but fails the p test, and the name hidden fields have no
                    // underscore at all.
                    if (nameValue.Length == 3)
                    {
                        if (nameValue[0] == "p")
                        {
                            string id = nameValue[2];

                            if (id != "save")
                            {
                                // Unchecked boxes are not posted, so only checked levels reach
                                // this OR. int.Parse throws on a non-numeric value, which ends
                                // parsing through the catch below.
                                accessLevel |= int.Parse(postCollection[keyName]);
                            }
                            else
                            {
                                var userOrGroupQueryId = nameValue[1];
                                // id = "save"
                                if (id == "save" && postCollection.Get(currentKeyID) == "true")
                                {
                                    var type = int.Parse(postCollection.Get(string.Format("{0}{1}SecurityEntryType_{2}_save", NamingContainer.UniqueID, IdSeparator, userOrGroupQueryId)));
                                    var userOrGroupName = postCollection.Get(string.Format("{0}{1}HiddenUserOrGroupName{2}", NamingContainer.UniqueID, IdSeparator, userOrGroupQueryId));
                                    PostedAcl.Add(new AccessControlEntry(userOrGroupName, (AccessLevel)accessLevel, (SecurityEntityType)type));
                                }
                                // Reset whether or not the row was saved, so a skipped row's bits
                                // never carry into the next row.
                                accessLevel = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { logger.Error(ex.Message, ex); }

            // Returning false reports no change, so the page does not call
            // RaisePostDataChangedEvent for this control.
            return false;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // The table is recreated on each request and only filled in Render.
            table = new HtmlTable();
            table.Attributes.Add("class", "epiaccessrights");
            table.ID = "Table";
            Controls.Add(table);

            // Makes the page call LoadPostData on postback even when no posted key matches this
            // control's UniqueID.
            Page.RegisterRequiresPostBack(this);
            RegisterUserGroupBrowserOpenerScript(Page);
            //register the script that inits this control in the client
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("JavascriptGlobalVarsScript" + this.ClientID.ToString()))
            {
                // Keyed by ClientID, so each instance on a page emits its own globals once.
                // Building them also assigns the identifiers that Render reuses.
                Page.ClientScript.RegisterClientScriptBlock(
                    GetType(),
                    "JavascriptGlobalVarsScript" + this.ClientID.ToString(),
                    CreateJavascriptGlobalVars(), true);
            }
        }
     
        /// <summary>
        /// When implemented by a class, signals the server control to notify the ASP.NET application that the state of the control has changed.
        /// </summary>
        public void RaisePostDataChangedEvent()
        {

        }

        /// <summary>
        /// Registers the user group browser opener script.
        /// </summary>
        /// <param name="page">The page.</param>
        private void RegisterUserGroupBrowserOpenerScript(Page page)
        {
            // A fixed key, unlike the globals, so the opener function is registered once per page
            // however many instances exist.
            string key = "EPiServer:UserGroupBrowser";
            if (!page.ClientScript.IsClientScriptBlockRegistered(key))
            {
                // Doubled braces are literal braces for string.Format, and {0} becomes the edit UI
                // URL resolved from settings.
                string script = string.Format("  function OpenUserGroupBrowser(type, searchText) {{\r\n" +
                                "                                            if (!searchText) {{\r\n" +
                                "                                                searchText = '';\r\n" +
                                "                                            }}\r\n" +
                                "                                            OpenDialogUserAndGroupBrowser(type, searchText, '{0}', true, BrowserDialogCompleted, null, null);\r\n" +
                                "                                        }}", UriSupport.ResolveUrlFromUIBySettings("edit"));
                page.ClientScript.RegisterClientScriptBlock(GetType(), key, script, true);
            }
        }

        /// <summary>
        /// Renders the specified output.
        /// </summary>
        /// <param name="output">The output.</param>
        protected override void Render(HtmlTextWriter output)
        {
            // RenderAcl has to be set before OnPreRender so that the script's name collection and
            // these rows come from the same ACL.
            AddHeaders(table);

            if (_aclDataSet != null)
            {
                foreach (KeyValuePair<string, AccessControlEntry> item in _aclDataSet)
                {
                    AddRow(item.Value, table);
                }
            }

            table.RenderControl(output);
        }

        /// <summary>
        /// Setups the user and groups collection.
        /// </summary>
        /// <returns></returns>
        private string SetupUserAndGroupsCollection()
        {
            // Builds an object literal keyed by identifier; each value holds the lowercased,
            // script-escaped name and the entity type number.
            var script = new StringBuilder();
            if (_aclDataSet != null)
            {
                script.Append("var EPiAccessRightsUserNameCollection = {");
                foreach (KeyValuePair<string, AccessControlEntry> pair in _aclDataSet)
                {
                    script.AppendFormat("'{0}':{{name:'{1}',EntityType:'{2}'}},", GetIdentifier(pair.Value.Name),
                                        ClientScriptUtility.ToScriptSafeIdentifier(pair.Value.Name.ToLower()),
                                        ((int)pair.Value.EntityType).ToString());
                }
                // Every entry ends with a comma, and the last one is dropped. An empty ACL yields
                // {} with nothing to drop.
                if (_aclDataSet.Count > 0)
                {
                    script.Length -= 1; //Remove the trailing comma
                }
                script.AppendLine("};");
            }
            return script.ToString();
        }

        /// <summary>
        /// Gets or sets the access level values.
        /// </summary>
        /// <value>The access level values.</value>
        public AccessLevel[] AccessLevelValues
        {
            get { return _accessLevelValues; }
            set { _accessLevelValues = value; }
        }

        /// <summary>
        /// Gets the posted acl.
        /// </summary>
        /// <value>The posted acl.</value>
        public AccessControlList PostedAcl
        {
            get { return _loadedDataSet; }
        }

        /// <summary>
        /// Sets the render acl.
        /// </summary>
        /// <value>The render acl.</value>
        public AccessControlList RenderAcl
        {
            set { _aclDataSet = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating which <see cref="SelectedRowCss"/> to use when row is highlighted. The default
        /// css class is epieditaccessrightrowdefault.
        /// </summary>
        /// <remarks>
        /// Gets or sets a value indicating which <see cref="SelectedRowCss"/> to use when row is highlighted. The default
        /// css class is epieditaccessrightrowdefault.
        /// </remarks>
        /// <value>The selected row CSS.</value>
        [Category("text")]
        [DefaultValue("epieditaccessrightrowdefault")]
        [Localizable(false)]
        [Bindable(false)]
        [Description("Specifies which style class to use when a row is highlighted")]
        public string SelectedRowCss
        {
            get
            {
                // Falls back to the default class when nothing has been stored in view state.
                return (ViewState["SelectedRowCss"] ?? "epieditaccessrightrowdefault").ToString();
            }
            set { ViewState["SelectedRowCss"] = value; }
        }

        /// <summary>
        /// Sets the access level values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public bool SetAccessLevelValues(int values)
        {
            // Maps each single-bit value to its level, so the loop below can look bits up by
            // number.
            var av = new Dictionary<int, AccessLevel>
            {
                {(int) AccessLevel.Read, AccessLevel.Read},
                {(int) AccessLevel.Create, AccessLevel.Create},
                {(int) AccessLevel.Edit, AccessLevel.Edit},
                {(int) AccessLevel.Delete, AccessLevel.Delete},
                {(int) AccessLevel.Publish, AccessLevel.Publish},
                {(int) AccessLevel.Administer, AccessLevel.Administer}
            };

            // The mask must lie in 1..63, the range covered by the six levels above.
            if (values > 63 || values <= 0)
            {
                return false;
            }

            var temp = new List<AccessLevel>();

            // Greedy decomposition from the highest bit down. For example, 14 skips 32 and 16,
            // takes Delete (8) leaving 6, then Edit (4) leaving 2, then Create (2) leaving 0. The
            // columns become Delete, Edit, Create, highest first.
            for (
                var i = (int) AccessLevel.Administer;
                values > 0 && i > 0;
                i /= 2)
            {
                if (values < i)
                {
                    continue;
                }
                temp.Add(av[i]);
                values -= i;
            }

            if (values > 0)
            {
                return false;
            }
            if (temp.Count == 0)
            {
                return false;
            }

            _accessLevelValues = temp.ToArray();

            return true;
        }

        /// <summary>
        /// Sets the access level values.
        /// </summary>
        /// <param name="als">The als.</param>
        /// <returns></returns>
        public bool SetAccessLevelValues(AccessLevel[] als)
        {
            // An empty array is refused and the current columns are kept. Otherwise the array
            // itself is stored, so later changes to it change the columns.
            if (als.Length == 0)
            {
                return false;
            }
            _accessLevelValues = als;
            return true;
        }
    }
}
