/*
 * Defines a page property type, based on an XHTML string property, that is registered as a plug-in
 * for defining an extension page. The edit control is found by reflection, by type name from a
 * separate UI assembly, and the base property control is used when that lookup fails. GetRoles
 * walks every inner content function of the page, including global ones. From their long-string
 * properties it gathers role names, either through IPersonalizedRoles or by parsing a
 * personalization container's JSON value into visitor group IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using Galvinia.Extension.Core.Personalization;
using Galvinia.Extension.Common;
using EPiServer.Core;
using EPiServer.Personalization;
using EPiServer.SpecializedProperties;
using EPiServer.Web.PropertyControls;

namespace Galvinia.Extension.SpecializedProperties
{
    [Serializable]
    [EPiServer.PlugIn.PageDefinitionTypePlugInAttribute(DisplayName = "Extension Page Property", Description = "For defining an extension page", LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/PageProperty")]
    public class ExtensionPageProperty : PropertyXhtmlString
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionPageProperty));

        public override IPropertyControl CreatePropertyControl()
        {
            string controlName = "Galvinia.Extension.UI.ExtensionPagePropertyControl, Galvinia.Extension.UI";

            // Any failure to resolve or construct the control falls back to the base control.
            try
            {
                // Type.GetType returns null when the type or assembly cannot be resolved, so the
                // next line then throws and the catch below falls back to the base control.
                Type ctrlType = System.Type.GetType(controlName);
                // Only a parameterless instance constructor is accepted, whether public or not.
                var ctrlConst = ctrlType.GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Type.EmptyTypes, null);
                return (IPropertyControl)ctrlConst.Invoke(new object[0]);
            }
            catch (Exception ex)
            {
                logger.Warn("while trying to load " + controlName, ex);
                return base.CreatePropertyControl();
            }
        }

        public override string ParseToXhtmlString(string unparsedString)
        {
            // Any string that PropertyData treats as a null value is stored as null; all others
            // are kept exactly as given, without any parsing.
            if (!PropertyData.QualifyAsNullString(unparsedString))
                return unparsedString;
            else
                return null;
        }

        public override IEnumerable<string> GetRoles()
        {
            List<string> roles = new List<string>();

            // With no page link, the method returns an empty sequence without reading any content
            // functions.
            if (this.PageLink != null && !PageReference.IsNullOrEmpty(this.PageLink))
            {
                var structInfos = Global.GetAllInnerContentFunctions(this.PageLink, true);

                if (structInfos == null)
                    return roles;

                foreach (var item in structInfos)
                {
                    if (item.Property == null)
                        continue;

                    // Only long-string properties are inspected; properties of every other type
                    // are ignored for role collection.
                    foreach (var prop in item.Property.Where(p => p.Type == PropertyDataType.LongString))
                    {
                        IPersonalizedRoles pr = prop as IPersonalizedRoles;

                        if (pr != null)
                        {
                            var rs = pr.GetRoles();

                            if (rs != null && rs.Count() > 0)
                            {
                                // Union drops duplicates, so roles {A, B} merged with {B, C} gives
                                // {A, B, C}.
                                roles = roles.Union(rs).ToList();
                            }
                        }
                        else if (prop.GetType().FullName.Equals("Galvinia.Extension.UI.Edit.Controls.Personalization.PersonalizationContainerProperty"))
                        {
                            // The container property is recognised by its full type name rather
                            // than by a type reference, and its value is expected to be a JSON
                            // array of PersonalizationContainer.
                            string personalizationContainer = prop.Value as string;

                            if (!string.IsNullOrEmpty(personalizationContainer))
                            {
                                var ser = new JavaScriptSerializer();
                                var values = ser.Deserialize<List<PersonalizationContainer>>(personalizationContainer);

                                // Containers whose VisitorGroupList is null or empty are skipped,
                                // and the visitor group IDs from the rest are flattened into one
                                // sequence.
                                var visitorGroups = values
                                    .Where(pc => pc.VisitorGroupList != null && pc.VisitorGroupList.Count > 0)
                                    .SelectMany(pc => pc.VisitorGroupList)
                                    .Select(vg => vg.VisitorGroupID);

                                roles = roles.Union(visitorGroups).ToList();
                            }
                        }
                    }
                }
            }

            // Returns an empty sequence when no matching property yields a role.
            return roles.Distinct();
        }
    }

    /// <summary>
    /// Base of the UI assembly's ExtensionPagePropertyControl, the edit control that
    /// ExtensionPageProperty names.
    /// </summary>
    public class BaseExtensionPagePropertyControl : PropertyDataControl
    {
    }
}
