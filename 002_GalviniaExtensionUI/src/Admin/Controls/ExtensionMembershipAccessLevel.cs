 /*
  * Renders an access-rights grid as an ASP.NET web control and reads the edited rights back from
  * the posted form. OnPreRender creates an empty table and registers the control for postback
  * data. Render then fills that table with a header row and one row per entry of RenderAcl; each
  * row has a name cell, one checkbox per level in AccessLevelValues, and a marker cell holding
  * hidden fields. All element names in a row share a numeric identifier from GetIdentifier, which
  * ties the checkboxes, the hidden fields and the client script from CreateJavascriptGlobalVars
  * together. On postback, LoadPostData walks the form keys in order, ORs the checked levels
  * together, and stores an entry in PostedAcl for each row whose save field is "true".
  */
 using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

using EPiServer.Security;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Web control that draws the access grid from RenderAcl and, as an IPostBackDataHandler,
    /// collects the submitted grid into PostedAcl; client behaviour goes through a script object
    /// named ClientID + "_Wrapper".
    /// </summary>
    [
        DefaultProperty("Text"),
        ToolboxData("<{0}:ExtensionMembershipAccessLevel runat=server></{0}:ExtensionMembershipAccessLevel>")
    ]

    public class ExtensionMembershipAccessLevel : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Shared by all instances; LoadPostData uses it to record parse failures, which it then
        /// swallows.
        /// </summary>
        private static readonly Galvinia.Extension.Common.Logger logger = new Galvinia.Extension.Common.Logger(typeof(ExtensionMembershipAccessLevel));

        /// <summary>
        /// Adds one checkbox cell for a single access level. Its posted name is
        /// ClientID_p_{id}_{level}, for example "x_p_3_4" for identifier 3 and level 4, and its
        /// value is the level number that LoadPostData ORs back into the row's access.
        /// </summary>
        public static void AddAccessCheckBox(ExtensionMembershipAccessLevel eMAL, AccessLevel access, bool selected, string UserOrGroupName, HtmlTableRow row)
        {
            HtmlTableCell cell = CreateCell();
            string key = eMAL.GetIdentifier(UserOrGroupName);

            HtmlInputCheckBox input = new HtmlInputCheckBox();
            input.Attributes.Add("OnClick", string.Format(eMAL.ClientID + "_Wrapper.highlightRow('{0}', true, '{1}');", key, (int)access));
            // The double-click handler gets the naming container's client id, the row identifier
            // and the level.
            input.Attributes.Add("ondblclick", string.Format("return " + eMAL.ClientID + "_Wrapper.SecEnableAccess('{0}_p_{1}',{2},{1});", new object[] { eMAL.NamingContainer.ClientID, key, ((int)access).ToString() }));
            input.Value = ((int)access).ToString();
            input.Checked = selected;
            input.ID = string.Format(eMAL.ClientID + "_p_{0}_{1}", key, input.Value);
            input.Name = string.Format(eMAL.ClientID + "_p_{0}_{1}", key, (int)access);
            cell.Controls.Add(input);
            row.Controls.Add(cell);
        }

        /// <summary>
        /// Decides which levels get columns and in what order; headers, row checkboxes and the
        /// script array all iterate it, so they stay aligned.
        /// </summary>
        private AccessLevel[] _accessLevelValues = new AccessLevel[] { AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete };

        /// <summary>
        /// The entries to render, keyed by security entity; it is replaced through RenderAcl.
        /// </summary>
        private AccessControlList _aclDataSet = new AccessControlList();
        /// <summary>
        /// Next free row identifier; it is exported to script as EPiIdentityCounter, so
        /// client-added rows can continue the numbering.
        /// </summary>
        private int _identifierCounter = 0;
        /// <summary>
        /// Maps each name to its identifier; StringDictionary keys are case-insensitive, so names
        /// differing only in case share a row id.
        /// </summary>
        private StringDictionary _identifiers = new StringDictionary();
        /// <summary>
        /// Filled by LoadPostData and exposed as PostedAcl.
        /// </summary>
        private AccessControlList _loadedDataSet = new AccessControlList();
        /// <summary>
        /// When set, rows whose entity key it contains are drawn as selected.
        /// </summary>
        private AccessControlList _selectedEntries = null;
        private Dictionary<AccessLevel, string> _headerText = null;

        /// <summary>
        /// Optional column captions; when set, it must contain every level in AccessLevelValues, or
        /// AddHeaders throws on the lookup.
        /// </summary>
        public Dictionary<AccessLevel, string> HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; }
        }
        /// <summary>
        /// Builds the header row: a hidden field named after the control's UniqueID, one caption
        /// per access level in AccessLevelValues order, and a mark-all link.
        /// </summary>
        public static void AddHeaders(ExtensionMembershipAccessLevel eMAL, HtmlTable table)
        {
            HtmlTableRow row = new HtmlTableRow();

            HtmlTableCell cell = CreateCell();
            HtmlInputHidden name = new HtmlInputHidden();
            name.Name = eMAL.UniqueID;
            name.Value = "0";
            cell.Controls.Add(name);
            row.Controls.Add(cell);

            foreach (AccessLevel access in eMAL.AccessLevelValues)
            {
                cell = CreateCell();
                // Without custom captions, the header falls back to the translated name of the
                // level.
                if (eMAL._headerText == null)
                {
                    cell.InnerText = Globalization.TranslateText(AccessControlList.TranslatableString(access), false);
                }
                else
                {
                    cell.InnerText = eMAL.HeaderText[access];
                }
                row.Controls.Add(cell);
            }

            cell = CreateCell();

            HyperLink checkAll = new HyperLink();
            // Returning false keeps the link from navigating after the script runs.
            checkAll.Attributes.Add("onclick", eMAL.ClientID + "_Wrapper.highlightAll();return false;");
            checkAll.ID = eMAL.ClientID + "_markHeader";
            checkAll.ToolTip = Globalization.TranslateText("/admin/security/markall", false);
            checkAll.Text = Globalization.TranslateText("/admin/security/mark", false);
            cell.Attributes.Add("class", "epieditaccessrightheaders");
            cell.Controls.Add(checkAll);
            row.Controls.Add(cell);

            table.Controls.Add(row);
        }

        /// <summary>
        /// The public overload passes an empty entity key, so the selection checks in the private
        /// overload look up that empty key rather than ace.Name.
        /// </summary>
        public void AddRow(ExtensionMembershipAccessLevel eMAL, AccessControlEntry ace, HtmlTable table)
        {
            AddRow(eMAL, string.Empty, ace, table);
        }

        /// <summary>
        /// Builds one grid row. Ids and names come from eMAL, but the selection state and CSS come
        /// from this instance; Render passes this, so both are the same there.
        /// </summary>
        private void AddRow(ExtensionMembershipAccessLevel eMAL, string securityEntity, AccessControlEntry ace, HtmlTable table)
        {

            AccessLevel access = ace.Access;
            string name = ace.Name;
            string key = eMAL.GetIdentifier(name);

            HtmlTableRow row = new HtmlTableRow();
            row.ID = string.Format(eMAL.ClientID + "_row_{0}", key);
            // The same SelectedAcl test is repeated below for the save flag, the marker image and
            // the tooltips, so a selected row starts highlighted, marked and flagged for saving.
            if (SelectedAcl != null && SelectedAcl.Exists(securityEntity))
            {
                row.Attributes.Add("class", SelectedRowCss);
            }

            AddUserOrGroupCell(eMAL, ace.EntityType, name, row, securityEntity);
            foreach (AccessLevel al in eMAL.AccessLevelValues)
            {
                // A level's box is checked when its bit is set in the entry. For example, with
                // access Edit|Delete and columns Create, Edit, Delete, only the last two boxes are
                // ticked.
                AddAccessCheckBox(eMAL, al, ((al & access) > 0), name, row);
            }

            HtmlTableCell cell = CreateCell();

            Literal lit = new Literal();

            // Carries the entity type as an int; LoadPostData reads it back by the identifier when
            // the row is saved.
            HtmlInputHidden secType = new HtmlInputHidden();
            secType.Name = string.Format("SecurityEntryType_{0}_save", key);
            secType.Value = ((int)ace.EntityType).ToString();
            secType.ID = string.Format("SecurityEntryType_{0}_save", key);

            // The row's save flag. LoadPostData only turns a row into an entry when this posts
            // "true", and it must come after the row's checkboxes in the form, because the levels
            // gathered so far are consumed when it is met.
            HtmlInputHidden valChanged = new HtmlInputHidden();
            valChanged.Name = string.Format(eMAL.ClientID + "_p_{0}_save", key);
            valChanged.ID = string.Format(eMAL.ClientID + "_p_{0}_save", key);
            if (SelectedAcl != null && SelectedAcl.Exists(securityEntity))
            {
                valChanged.Value = "true";
            }
            else
            {
                valChanged.Value = "";
            }

            System.Web.UI.WebControls.Image check = new System.Web.UI.WebControls.Image();
            check.Attributes.Add("name", string.Format(eMAL.ClientID + "_check_{0}", key));
            check.Attributes.Add("onclick", string.Format(eMAL.ClientID + "_Wrapper.highlightRow('{0}', false);", key));
            check.ID = string.Format(eMAL.ClientID + "_check_{0}", key);
            if (SelectedAcl != null && SelectedAcl.Exists(securityEntity))
            {
                check.ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, "Tools/Check.gif");
                check.ToolTip = Globalization.TranslateText("/admin/security/selectedinfo", false);
            }
            else
            {
                check.ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, "Tools/CheckOff.gif");
                check.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo", false);
            }

            cell.Attributes.Add("class", "epieditaccessrightmark");
            cell.Controls.Add(check);
            cell.Controls.Add(lit);
            cell.Controls.Add(valChanged);
            cell.Controls.Add(secType);
            row.Controls.Add(cell);

            table.Controls.Add(row);
        }

        /// <summary>
        /// Public entry point; it passes an empty entity key, as the public AddRow does.
        /// </summary>
        public void AddUserOrGroupCell(ExtensionMembershipAccessLevel eMAL, SecurityEntityType isUserOrGroup, string UserOrGroupName, HtmlTableRow row)
        {
            AddUserOrGroupCell(eMAL, isUserOrGroup, UserOrGroupName, row, string.Empty);
        }

        /// <summary>
        /// Builds the name cell: a clickable span with the entity-type icon, the HTML-encoded name,
        /// and a hidden field carrying the raw name.
        /// </summary>
        private void AddUserOrGroupCell(ExtensionMembershipAccessLevel eMAL, SecurityEntityType isUserOrGroup, string UserOrGroupName, HtmlTableRow row, string securityEntity)
        {
            HtmlTableCell cell = CreateCell();
            string key = eMAL.GetIdentifier(UserOrGroupName);
            cell.Attributes.Add("class", "epieditaccessrightuserandgroupicon");

            HtmlGenericControl parentSpan = new HtmlGenericControl("span");
            parentSpan.Attributes.Add("onclick", string.Format(eMAL.ClientID + "_Wrapper.highlightRow('{0}', false)", key));

            System.Web.UI.WebControls.Image typeicon = new System.Web.UI.WebControls.Image();
            typeicon.Attributes.Add("name", eMAL.ClientID + "_icon_" + eMAL.GetIdentifier(UserOrGroupName));
            typeicon.ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, GetPathToPics(isUserOrGroup));

            if (SelectedAcl != null && SelectedAcl.Exists(securityEntity))
            {
                typeicon.ToolTip = Globalization.TranslateText("/admin/security/selectedinfo", false);
            }
            else
            {
                typeicon.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo", false);
            }

            typeicon.ID = string.Format(eMAL.ClientID + "_icon_{0}", key);
            typeicon.Attributes.Add("name", string.Format(eMAL.ClientID + "icon_{0}", key));

            HyperLink hyp = new HyperLink();
            hyp.ID = string.Format(eMAL.ClientID + "_name_{0}", key);

            if (SelectedAcl != null && SelectedAcl.Exists(securityEntity))
            {
                hyp.ToolTip = Globalization.TranslateText("/admin/security/selectedinfo", false);
            }
            else
            {
                hyp.ToolTip = Globalization.TranslateText("/admin/security/notselectedinfo", false);
            }

            hyp.Text = HttpUtility.HtmlEncode(UserOrGroupName);

            // LoadPostData rebuilds the entry name from this field, found through the same
            // identifier as the save flag.
            HtmlInputHidden hidden = new HtmlInputHidden();
            hidden.Value = UserOrGroupName;
            hidden.ID = string.Format("HiddenUserOrGroupName{0}", key);

            parentSpan.Controls.Add(hidden);
            parentSpan.Controls.Add(typeicon);
            parentSpan.Controls.Add(hyp);
            cell.Controls.Add(parentSpan);
            row.Controls.Add(cell);
        }

        private static HtmlTableCell CreateCell()
        {
            return new HtmlTableCell();
        }

        /// <summary>
        /// Produces the script assignments that set up the client wrapper: the unique id prefix,
        /// the level array, the per-row name collection, image URLs, translated texts, the
        /// identifier counter and the selected-row CSS.
        /// </summary>
        public static string CreateJavascriptGlobalVars(ExtensionMembershipAccessLevel eMAL, string clientID)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(clientID + "_Wrapper.uniqueID = '{0}$';\r\n", eMAL.NamingContainer.UniqueID);
            // Assigns into an EPiAccessLevelArray that is expected to exist already; this script
            // does not create it.
            sb.Append(GetAccessLevel(eMAL) + "\r\n");
            // This call also assigns identifiers to any names not yet seen, so the counter written
            // further down already counts them.
            sb.Append(SetupUserAndGroupsCollection(eMAL, clientID + "_Wrapper.") + "\r\n");
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateToolsCheck='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, "Tools/Check.gif"));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateToolsCheckOff='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, "Tools/CheckOff.gif"));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecuritySelectedInfo='{0}';\r\n", Globalization.TranslateText("/admin/security/selectedinfo", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityNotSelectedInfo='{0}';\r\n", Globalization.TranslateText("/admin/security/notselectedinfo", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityUnmark='{0}';\r\n", Globalization.TranslateText("/admin/security/unmark", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityMark='{0}';\r\n", Globalization.TranslateText("/admin/security/mark", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateEmpty='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, ""));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityMarkAll='{0}';\r\n", Globalization.TranslateText("/admin/security/markall", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityUnMarkAll='{0}';\r\n", Globalization.TranslateText("/admin/security/unmarkall", false));
            sb.AppendFormat(clientID + "_Wrapper.EPiTranslateAdminSecurityDeleteConfirm='{0}';\r\n", Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/DeleteACLConfirm"));
   
            // The index order must match the client's entity type values: 0 user, 1 role, 2
            // visitor group.
            sb.Append(clientID + "_Wrapper.EPiAccessRightsImageArray = new Array();");
            sb.AppendFormat(clientID + "_Wrapper.EPiAccessRightsImageArray[0]='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, GetPathToPics(SecurityEntityType.User)));
            sb.AppendFormat(clientID + "_Wrapper.EPiAccessRightsImageArray[1]='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, GetPathToPics(SecurityEntityType.Role)));
            sb.AppendFormat(clientID + "_Wrapper.EPiAccessRightsImageArray[2]='{0}';\r\n", EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(eMAL.Page, GetPathToPics(SecurityEntityType.VisitorGroup)));

            sb.AppendFormat(clientID + "_Wrapper.EPiIdentityCounter = {0};\r\n", eMAL._identifierCounter);
            sb.AppendFormat(clientID + "_Wrapper.EPiSelectedRowCss = '{0}';\r\n", eMAL.SelectedRowCss);

            return sb.ToString();
        }

        /// <summary>
        /// Writes one script assignment per column. For example, with columns Create, Edit, Delete
        /// the array gets indexes 0, 1 and 2, holding those levels' int values.
        /// </summary>
        public static string GetAccessLevel(ExtensionMembershipAccessLevel eMAL)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (AccessLevel access in eMAL.AccessLevelValues)
            {
                sb.AppendFormat(eMAL.ClientID + "_Wrapper.EPiAccessLevelArray[{0}] = {1};", i, (int)access);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hands out sequential ids on first sight of a name and returns the stored one afterwards.
        /// For example, "Editors" gives "0", "Admins" gives "1", and "Editors" again gives "0".
        /// </summary>
        private string GetIdentifier(string name)
        {
            string id;
            if (!_identifiers.ContainsKey(name))
            {
                _identifiers.Add(name, _identifierCounter.ToString());
                _identifierCounter++;
            }

            id = _identifiers[name];
            return id;
        }

        /// <summary>
        /// Maps an entity type to its theme icon path; any other type gets an empty path.
        /// </summary>
        private static string GetPathToPics(SecurityEntityType securityEntryType)
        {
            switch (securityEntryType)
            {
                case SecurityEntityType.User:
                    return "SecurityTypes/User.gif";
                case SecurityEntityType.Role:
                    return "SecurityTypes/Role.gif";
                case SecurityEntityType.VisitorGroup:
                    return "SecurityTypes/VisitorGroup.gif";
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the submitted entries by scanning the form keys in posted order. Checkbox keys
        /// add their level to a running mask, and each _save key closes the row; if the row is
        /// flagged "true", the mask becomes an entry. Always returns false, so
        /// RaisePostDataChangedEvent is not raised by this scan.
        /// </summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string idSeparator = IdSeparator.ToString();
            // Prefix for looking up a row's hidden fields; it is reset per key below, depending on
            // which naming form the key used.
            string postedFormName = NamingContainer.UniqueID + idSeparator;

            // Running access mask for the row being read; it is reset after every save key,
            // flagged or not.
            int access = 0;

            try
            {
                int total = postCollection.AllKeys.Length;
                for (int i = 0; i < total; i++)
                {
                    //Check for null string because Opera is interpreting an empty string as null for some reason
                    string key = postCollection.GetKey(i);
                    
                    string separator = idSeparator;
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (NamingContainer != null)
                        {
                            // Only keys under the naming container's UniqueID or this control's
                            // ClientID belong to the grid; everything else is skipped.
                            if (key.StartsWith(NamingContainer.UniqueID + separator) || key.StartsWith(this.ClientID + "_"))
                            {
                                string[] split;
                                if (key.StartsWith(NamingContainer.UniqueID + separator))
                                {
                                    //this is the odd one (instance.key_p_3572_save)
                                    split = key.Substring(NamingContainer.UniqueID.Length + 1).Split(new char[] { '_' });
                                    postedFormName = NamingContainer.UniqueID + idSeparator;
                                }
                                else
                                {
                                    //this is the even ones (key.inner_p_3570_save)
                                    split = key.Substring(this.ClientID.Length + 1).Split(new char[] { '_' });
                                    postedFormName = "";
                                }

                                // Grid keys end in p_{id}_{level} or p_{id}_save. Keys such as
                                // SecurityEntryType_{id}_save fail the "p" test and are ignored.
                                if (split.Length < 3)
                                {
                                    continue;
                                }

                                if (split[split.Length - 3] != "p")
                                {
                                    continue;
                                }
                                string suffix = split[split.Length - 1];

                                //The rest is gathering of data to be stored in a accesscontrolentry in the loadeddataset.
                                if (suffix != "save")
                                {
                                    // The posted value is the checkbox value, meaning the level
                                    // number. For example, boxes valued 4 and 8 leave the mask at
                                    // 12.
                                    access = access | Int32.Parse(postCollection[key]);
                                }
                                else
                                {
                                    string identifier = split[split.Length - 2];

                                    if (suffix == "save")
                                    {
                                        if (postCollection.Get(key) == "true")
                                        {
                                            // The entity type and the name are read from the
                                            // hidden fields that share this identifier, using the
                                            // prefix found for this key.
                                            int secType = Int32.Parse(postCollection.Get(string.Format("{0}SecurityEntryType_{1}_save", postedFormName, identifier)));
                                            string userOrGroupName = postCollection.Get(string.Format("{0}HiddenUserOrGroupName{1}", postedFormName, identifier));

                                            _loadedDataSet.Add(new AccessControlEntry(userOrGroupName, (AccessLevel)access, (SecurityEntityType)secType));
                                        }
                                        // Resetting here keeps one row's levels from carrying into
                                        // the next row.
                                        access = 0;
                                    }
                                }
                                continue;
                            }
                        }
                    }
                    //continue through all the posted elements until all have been tested.
                }
            }
            catch (Exception error)
            {
                // Any failure, such as a non-numeric value, is logged and stops the scan; entries
                // already added stay in PostedAcl.
                logger.Error("LoadPostData", error);
            }
            return false; 
        }

        /// <summary>
        /// Creates the table that Render fills later, and registers the control so LoadPostData
        /// runs on the next postback.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            table = new HtmlTable();
            table.Attributes.Add("class", "epiaccessrights");
            table.ID = this.ClientID + "Table";
            this.Controls.Add(table);

            this.Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Does nothing; LoadPostData never returns true, so this is not called through the
        /// postback-data path.
        /// </summary>
        public void RaisePostDataChangedEvent()
        {
        }

        private void RegisterUserGroupBrowserOpenerScript(Page page)
        {
        }

        public HtmlTable table;


        /// <summary>
        /// Rows are added here at render time, and only the table is written, not the control's own
        /// tag.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            AddHeaders(this, table);
            if (_aclDataSet != null)
            {
                foreach (KeyValuePair<string, AccessControlEntry> pair in _aclDataSet)
                {
                    AddRow(this, pair.Key, pair.Value, table);
                }
            }
            table.RenderControl(output);
        }

        /// <summary>
        /// Builds a script object literal keyed by row identifier, for example
        /// {'0':{name:'editors',EntityType:'1'}}. Names are lowercased and made script safe, and it
        /// returns an empty string when there is no ACL to render.
        /// </summary>
        public static string SetupUserAndGroupsCollection(ExtensionMembershipAccessLevel eMAL, string jsID)
        {
            StringBuilder sb = new StringBuilder();

            if (eMAL._aclDataSet != null)
            {
                sb.Append(jsID + "EPiAccessRightsUserNameCollection = {");
                foreach (KeyValuePair<string, AccessControlEntry> pair in eMAL._aclDataSet)
                {
                    sb.AppendFormat("'{0}':{{name:'{1}',EntityType:'{2}'}},",
                        eMAL.GetIdentifier(pair.Value.Name),
                        EPiServer.ClientScript.ClientScriptUtility.ToScriptSafeIdentifier(pair.Value.Name.ToLower()),
                        ((int)pair.Value.EntityType).ToString());
                }
                // Removes the trailing comma left by the last entry; with no entries the result is
                // "{};".
                if (eMAL._aclDataSet.Count > 0)
                {
                    sb.Length -= 1;
                }
                sb.AppendLine("};");
            }

            return sb.ToString();
        }

        public AccessLevel[] AccessLevelValues
        {
            get { return _accessLevelValues; }
            set { _accessLevelValues = value; }
        }

        /// <summary>
        /// Holds only what LoadPostData collected in the current request.
        /// </summary>
        public AccessControlList PostedAcl
        {
            get { return _loadedDataSet; }
        }

        public AccessControlList SelectedAcl
        {
            get { return _selectedEntries; }
            set { _selectedEntries = value; }
        }

        /// <summary>
        /// Write-only. It drives both Render and SetupUserAndGroupsCollection, and setting null
        /// suppresses the data rows and the name collection.
        /// </summary>
        public AccessControlList RenderAcl
        {
            set { _aclDataSet = value; }
        }

        [
            Category("text"),
            Bindable(false),
            Localizable(false),
            Description("Specifies which style class to use when a row is highlighted"),
            DefaultValue("epieditaccessrightrowdefault")
        ]
        public string SelectedRowCss
        {
            get
            {
                return (ViewState["SelectedRowCss"] as string) ?? "epieditaccessrightrowdefault";
            }
            set
            {
                ViewState["SelectedRowCss"] = value;
            }
        }

        /// <summary>
        /// Turns a bit mask into columns, highest bit first. For example, 21 becomes Publish (16),
        /// Edit (4), Read (1). It returns false and leaves the columns unchanged when the value is
        /// outside 1..63.
        /// </summary>
        public bool SetAccessLevelValues(int values)
        {
            //values shoulnd't be above 63 (1 + 2 + 4 + 8 + 16 + 32)...
            Dictionary<int, AccessLevel> dict = new Dictionary<int, AccessLevel>();
            dict.Add(1, AccessLevel.Read);
            dict.Add(2, AccessLevel.Create);
            dict.Add(4, AccessLevel.Edit);
            dict.Add(8, AccessLevel.Delete);
            dict.Add(16, AccessLevel.Publish);
            dict.Add(32, AccessLevel.Administer);

            if (values > 63 || values <= 0)
            {
                return false;
            }

            List<AccessLevel> als = new List<AccessLevel>(); ;
            //This parts looks at the number passed in values and adds the correct AccessLevels to the list
            int total = values;
            // Greedy walk: halve i until it fits in the remainder, take that level, subtract it,
            // and repeat until nothing is left.
            for (int i = 32; total > 0 && i > 0; )
            {
                while(total < i)
                {
                    i /= 2;
                }

                if(i == 0)
                {
                    break;
                }

                als.Add(dict[i]);
                total -= i;
            }

            if (total > 0)
            {
                return false;
            }


            if (als.Count == 0)
            {
                return false;
            }

            _accessLevelValues = als.ToArray();
            return true;
        }

        /// <summary>
        /// Rejects an empty array and stores the given array itself, so later changes to it change
        /// the columns.
        /// </summary>
        public bool SetAccessLevelValues(AccessLevel[] als)
        {

            if (als.Length == 0)
            {
                return false;
            }

            _accessLevelValues = als;

            return true;
        }
    }
}
