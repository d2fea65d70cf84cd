/*
 * Defines a long-string page property that stores a JSON list of personalization containers, and
 * the edit control that writes it. On read, the property looks up each container's visitor group
 * IDs in the visitor group store, so the names shown to editors are current. Those names change
 * only in the returned copy, and the stored text stays the same. The edit control loads a user
 * control whose input named PersonalizationContainerHolder carries the JSON. On save, it drops
 * containers that would have no effect before storing the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI.HtmlControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core.Personalization;
using EPiServer;
using EPiServer.BaseLibrary;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.PlugIn;
using EPiServer.UI.WebControls;
using EPiServer.Web;
using EPiServer.Web.PropertyControls;

namespace Galvinia.Extension.UI.Edit.Controls.Personalization
{
    /// <summary>
    /// PersonalizationContainerProperty who save custom data for a content
    /// </summary>
    [PageDefinitionTypePlugIn(
        DisplayName = "Composer Personalization Container Property",
        Description = "Personalization Container Property, allow add/remove/config Personalization Container",
        LanguagePath = "/customproperty/personalizationcontainerproperty",
        RequireLicenseForLoad=false)]
    [Serializable]
    public class PersonalizationContainerProperty : PropertyLongString
    {
        public override IPropertyControl CreatePropertyControl()
        {
            return new PersonalizationContainerPropertyControl();
        }

        public override Object Value
        {
            get
            {
                if (base.Value == null)
                {
                    return base.Value;
                }

                // If store content from content transfer
                if (Context.Current["CurrentITransferContext"] != null)
                {
                    return base.Value;
                }

                JavaScriptSerializer ser = new JavaScriptSerializer();
                List<PersonalizationContainer> containers = ser.Deserialize<List<PersonalizationContainer>>(base.Value.ToString());

                IVisitorGroupRepository store = new VisitorGroupStore(DynamicDataStoreFactory.Instance);
                EPiServer.Personalization.VisitorGroups.VisitorGroup vg;
                foreach (PersonalizationContainer container in containers)
                {
                    if (container.VisitorGroupList != null && container.VisitorGroupList.Count > 0)
                    {
                        foreach (Galvinia.Extension.Core.Personalization.VisitorGroup visitorGroup in container.VisitorGroupList)
                        {
                            // Each non-empty ID must be a GUID string, because new Guid throws a
                            // FormatException otherwise. A group missing from the store gets the
                            // translated deleted label and an empty ID, so the returned JSON no
                            // longer points at it.
                            if (!string.IsNullOrEmpty(visitorGroup.VisitorGroupID))
                            {
                                vg = store.Load(new Guid(visitorGroup.VisitorGroupID));
                                //if we didn't find it then it must hav been deleted
                                if (vg == null)
                                {
                                    visitorGroup.VisitorGroupName = Globalization.TranslateText("/customproperty/personalizationcontainerproperty/DeletedVisitorGroup", false);
                                    visitorGroup.VisitorGroupID = string.Empty;
                                }
                                else
                                {
                                    visitorGroup.VisitorGroupName = vg.Name;
                                }
                            }
                        }
                    }
                }

                return ser.Serialize(containers);
            }
        }
    }

    public class PersonalizationContainerPropertyControl : PropertyLongStringControl
    { 
        private System.Web.UI.Control _propertyLayoutControl;

        public override void CreateEditControls()
        {
            // Both paths are resolved through site settings, and the stylesheet path is passed
            // through MinifiedHelper before it is registered.
            this._propertyLayoutControl = Page.LoadControl(UriSupport.ResolveUrlBySettings("/Galvinia/Plugin/Extension/UI/Edit/Controls/Personalization/PersonalizationContainerPropertyControl.ascx"));
            this.Page.RegisterCSSFile("PersonalizationCustomProperty.css", MinifiedHelper.GetFilePath(UriSupport.ResolveUrlBySettings("/Galvinia/Plugin/Extension/UI/Styles/PersonalizationCustomProperty.css")));
            this.Controls.Add(this._propertyLayoutControl);
        }

        public override void ApplyChanges()
        {
            HtmlInputText holder = this._propertyLayoutControl.FindControl("PersonalizationContainerHolder") as HtmlInputText;

            // Without the holder field nothing is saved, and the property keeps its previous
            // value.
            if (holder == null)
            {
                return;
            }
            // holder.Value is a JSON Object
            JavaScriptSerializer ser = new JavaScriptSerializer();
            List<PersonalizationContainer> containers = ser.Deserialize<List<PersonalizationContainer>>(holder.Value);
            // Keeps a container only if it is the default content or has at least one visitor
            // group. For example, a list of three where one container has an empty group list is
            // saved with two.
            IEnumerable<PersonalizationContainer> customContainerList = containers.Where(c => c.IsDefaultContent || (c.VisitorGroupList != null && c.VisitorGroupList.Count > 0));
            
            // The filtered JSON is written back into the field as well, so the page shows exactly
            // what was stored.
            holder.Value = ser.Serialize(customContainerList);

            this.SetValue(holder.Value);
        }
    }
}
