// Stand-in for the CMS's edit panel (Settings.UIUrl + "Edit/EditPanel.aspx?id=", registered in
// web.config): a plain form of a page's properties with their edit controls, saved on post, and
// the edit panel's plug-in controls (areas EditPanel and PageEditGenericTab) below it as tabs; with
// ?dynamic=true the dynamic properties dialog (the page's own values of the dynamic properties);
// with ?parent=N&type=T a new page of the type under the parent.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.Security;

namespace EPiServer.UI.Edit
{
    public partial class EditPanel
    {
        private HtmlForm _form;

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
            }
            var save = new Button { ID = "Save", Text = "Save" };
            save.Click += delegate
            {
                PrepareForSave();
                if (!IsValid)
                {
                    return;
                }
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
