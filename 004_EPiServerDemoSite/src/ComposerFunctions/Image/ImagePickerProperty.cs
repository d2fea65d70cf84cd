/*
 * Stores an image choice as serialized text in a long-string property and decodes it on demand
 * with Serializer into a SimpleImage, returning its Url or Name. Each getter deserializes the
 * whole value again. A null value or a null decode result gives an empty string.
 */
using System;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace EPiServer.DemoSite.ComposerFunctions.Image
{
    [Serializable]
    [PageDefinitionTypePlugIn(DisplayName = "ImagePickerProperty", Description = "Image Picker Property", LanguagePath = "/customproperty/imagepickerproperty")]
    public class ImagePickerProperty : PropertyLongString
    {
        public string GetImageUrl()
        {
            if (Value == null)
                return string.Empty;
            var savedValue = Serializer.Deserialize<SimpleImage>(Value.ToString());
            if (savedValue == null)
                return string.Empty;
            return savedValue.Url;
        }

        public string GetImageName()
        {
            if (Value == null)
                return string.Empty;
            var savedValue = Serializer.Deserialize<SimpleImage>(Value.ToString());
            if (savedValue == null)
                return string.Empty;
            return savedValue.Name;
        }

        /// <summary>
        /// Supplies ImagePickerPropertyControl as the edit control for this property type in place
        /// of the default long-string control.
        /// </summary>
        public override EPiServer.Core.IPropertyControl CreatePropertyControl()
        {
            return new ImagePickerPropertyControl();
        }
    }
}
