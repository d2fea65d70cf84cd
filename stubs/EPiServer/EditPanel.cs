// Stand-in for the CMS's edit panel (Settings.UIUrl + "Edit/EditPanel.aspx?id=", registered in
// web.config): a plain form of a page's properties with their edit controls, saved on post, and
// the edit panel's plug-in controls (areas EditPanel and PageEditGenericTab) below it as tabs; with
// ?dynamic=true the dynamic properties dialog (the page's own values of the dynamic properties);
// with ?parent=N&type=T a new page of the type under the parent.
// A text (XHTML) property offers the dynamic content plug-ins, each item edited through its plug-in's Url control.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DynamicContent;
using EPiServer.PlugIn;
using EPiServer.Security;

namespace EPiServer.UI.Edit
{
    public partial class EditPanel
    {
        private HtmlForm _form;
        private readonly System.Collections.Generic.List<Action> _dynamicContentSaves = new System.Collections.Generic.List<Action>();

        /// <summary>Builds the form when served as the panel itself: each property the page's type defines, then the plug-in tabs.</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (GetType() != typeof(EditPanel))
            {
                return;
            }
            // With ?parent=N&type=T (the new page dialog's links) a new page of the type under the parent, saved as a page of its own.
            PageReference parent;
            bool create = PageReference.TryParse(Request.QueryString["parent"], out parent);
            CurrentPage = create ? DataFactory.Instance.GetDefaultPageData(parent, int.Parse(Request.QueryString["type"])) : CurrentPage.CreateWritableClone();
            if (!CurrentPage.GetSecurityDescriptor().HasAccess(PrincipalInfo.CurrentPrincipal, create ? AccessLevel.Create : AccessLevel.Edit))
            {
                throw new HttpException(403, "No edit access to page " + CurrentPageLink);
            }
            _form = new HtmlForm { ID = "aspnetForm" };
            Controls.Add(new LiteralControl("<html><head><title>" + HttpUtility.HtmlEncode(CurrentPage.PageName) + "</title></head><body>"));
            Controls.Add(_form);
            Controls.Add(new LiteralControl("</body></html>"));
            // With ?dynamic=true it is the host's dynamic properties dialog: the page's own values of the dynamic properties.
            bool dynamic = Request.QueryString["dynamic"] == "true";
            var dynamics = PageDefinition.ListDynamic().Select(d => DynamicProperty.Load(CurrentPageLink, d.Name)).ToList();
            dynamics.ForEach(d => { if (d.Status != DynamicPropertyStatus.Defined) d.PropertyValue.Value = null; });
            foreach (PropertyData property in dynamic ? dynamics.Select(d => d.PropertyValue).ToList() : CurrentPage.Property.Cast<PropertyData>().Where(p => (p.PageDefinitionID > 0 || p.Name == "PageName") && p.DisplayEditUI && !p.IsDynamicProperty).ToList())
            {
                IPropertyControl control = property.CreatePropertyControl();
                if (control == null)
                {
                    continue;
                }
                control.PropertyData = property;
                control.Properties = CurrentPage.Property;
                control.RenderType = RenderType.Edit;
                ((Control)control).ID = property.Name;
                _form.Controls.Add(new LiteralControl("<div class=\"property\"><label>" + HttpUtility.HtmlEncode(property.EditCaption ?? property.Name) + "</label> "));
                _form.Controls.Add((Control)control);
                _form.Controls.Add(new LiteralControl("</div>"));
                if (control is EPiServer.Web.PropertyControls.PropertyXhtmlStringControl)
                {
                    AddDynamicContent(property);
                }
            }
            var save = new Button { ID = "Save", Text = "Save" };
            save.Click += delegate
            {
                PrepareForSave();
                if (!IsValid)
                {
                    return;
                }
                _dynamicContentSaves.ForEach(s => s());
                if (dynamic)
                {
                    dynamics.ForEach(d => d.Save());
                    return;
                }
                SavePageHandler.RequestedSaveAction = EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceNewVersion;
                SavePage();
                if (create)
                {
                    Response.Redirect("EditPanel.aspx?id=" + CurrentPage.PageLink.ID);
                }
            };
            _form.Controls.Add(new ValidationSummary());
            _form.Controls.Add(save);
            AddPlugIns();
        }

        /// <summary>Each user control plug-in of the panel's areas, as a tab; a plug-in that lists itself shows only when its list names it.</summary>
        private void AddPlugIns()
        {
            foreach (Type type in PlugInLocator.FindTypes(t => t.IsDefined(typeof(GuiPlugInAttribute), false)).OrderBy(t => t.FullName))
            {
                var attribute = (GuiPlugInAttribute)type.GetCustomAttributes(typeof(GuiPlugInAttribute), false)[0];
                if (attribute.RequireLicenseForLoad || (attribute.Area & (PlugInArea.EditPanel | PlugInArea.PageEditGenericTab)) == 0
                    || attribute.Url == null || !attribute.Url.EndsWith(".ascx", StringComparison.OrdinalIgnoreCase)
                    || !CurrentPage.GetSecurityDescriptor().HasAccess(PrincipalInfo.CurrentPrincipal, attribute.RequiredAccess))
                {
                    continue;
                }
                var heading = new LiteralControl("<h2 class=\"tab\">" + HttpUtility.HtmlEncode(attribute.DisplayName) + "</h2>");
                Control plugIn = LoadControl(Cased(attribute.Url));
                plugIn.ID = type.Name;
                _form.Controls.Add(heading);
                _form.Controls.Add(plugIn);
                var loader = plugIn as ICustomPlugInLoader;
                if (loader != null && !loader.List().Any(d => d.PlugInType == type))
                {
                    _form.Controls.Remove(heading);
                    _form.Controls.Remove(plugIn);
                }
            }
        }

        /// <summary>
        /// A text property's dynamic content: the DynamicContent plug-ins to choose from, and the Url control of each
        /// item in the text and of the one chosen, given the item as Content. On Save each control stores its input
        /// (SaveValue) and the item's State goes back in its place in the text, a new item at its end.
        /// </summary>
        private void AddDynamicContent(PropertyData property)
        {
            Func<Type, GuiPlugInAttribute> plugIn = t => (GuiPlugInAttribute)t.GetCustomAttributes(typeof(GuiPlugInAttribute), false)[0];
            var choose = new DropDownList { ID = property.Name + "_DynamicContent", AutoPostBack = true };
            choose.Items.Add(string.Empty);
            var plugIns = PlugInLocator.FindTypes(t => t.IsDefined(typeof(GuiPlugInAttribute), false) && (plugIn(t).Area & PlugInArea.DynamicContent) != 0).OrderBy(t => t.FullName).ToList();
            plugIns.ForEach(t => choose.Items.Add(new ListItem(plugIn(t).DisplayName ?? t.Name, t.FullName + ", " + t.Assembly.GetName().Name)));
            _form.Controls.Add(choose);
            var items = DynamicContentMarkup.Item.Matches(property.ToString()).Cast<System.Text.RegularExpressions.Match>().Select(DynamicContentMarkup.Create).ToList();
            Type chosen = plugIns.FirstOrDefault(t => t.FullName + ", " + t.Assembly.GetName().Name == Request.Form[choose.UniqueID]);
            if (chosen != null)
            {
                items.Add((IDynamicContent)Activator.CreateInstance(chosen));
            }
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                IDynamicContent content = items[i];
                Control edit = LoadControl(Cased(plugIn(content.GetType()).Url));
                edit.ID = choose.ID + i;
                edit.GetType().GetProperty("Content").SetValue(edit, content);
                _form.Controls.Add(edit);
                _dynamicContentSaves.Add(delegate
                {
                    edit.GetType().GetMethod("SaveValue").Invoke(edit, null);
                    string text = property.ToString();
                    var found = DynamicContentMarkup.Item.Matches(text);
                    property.Value = index < found.Count ? text.Remove(found[index].Index, found[index].Length).Insert(found[index].Index, DynamicContentMarkup.Markup(content)) : text + DynamicContentMarkup.Markup(content);
                    choose.SelectedIndex = 0;
                });
            }
        }

        /// <summary>The address with each folder and file named as on disk (plug-in addresses are written in any case).</summary>
        private string Cased(string url)
        {
            string path = Server.MapPath("~/"), cased = "~";
            foreach (string part in url.TrimStart('~', '/').Split('/'))
            {
                string found = System.IO.Directory.EnumerateFileSystemEntries(path).Select(System.IO.Path.GetFileName)
                    .FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase)) ?? part;
                path = System.IO.Path.Combine(path, found);
                cased += "/" + found;
            }
            return cased;
        }
    }
}
