/*
 * Registers an EPiServer page property type, shown as "Extension Content Area Property", that
 * marks a content area; it adds nothing to BaseProperty.
 */
using EPiServer.PlugIn;

using Galvinia.Extension.Core;

namespace Galvinia.Extension.SpecializedProperties
{
    [PageDefinitionTypePlugIn(DisplayName = "Extension Content Area Property", 
        Description="For indicating extension content area", 
        LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/ContentAreaProperty")]
    public class ExtensionContentAreaProperty : BaseProperty
    {
        public ExtensionContentAreaProperty()
        {
        }
    }
}
