/*
 * Registers a string property type with the CMS whose editor is YouTubePickerPropertyControl; the
 * chosen video link itself is stored as a plain string.
 */
using System;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.DataAbstraction;

namespace EPiServer.DemoSite.ComposerFunctions.YouTubePicker
{
    [Serializable]
    [PageDefinitionTypePlugIn(DisplayName = "YouTubePickerProperty",
                Description = "YouTube Picker Property, allow search and preview",
                LanguagePath = "/customproperty/youtubepickerproperty",
                RequireLicenseForLoad = false)]
    public class YouTubePickerProperty : PropertyString
    {
        public override IPropertyControl CreatePropertyControl()
        {
            return new YouTubePickerPropertyControl();
        }
    }
}
