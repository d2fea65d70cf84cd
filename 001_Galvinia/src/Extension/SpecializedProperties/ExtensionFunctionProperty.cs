/*
 * A page property type whose stored value is the LongString form of a FunctionPropertyStruct. The
 * struct is built lazily from LongString on first read and then cached in a field. Writing it back
 * goes through SaveSettings, which turns the struct into a string and hands it to
 * SetPropertyValue.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.Web.PropertyControls;
using EPiServer.PlugIn;

using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.WebControls;



namespace Galvinia.Extension.SpecializedProperties
{	
    [PageDefinitionTypePlugIn(DisplayName = "Extension Function Property",
        Description = "For defining the extension content function",
        LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/FunctionProperty")]

	public class ExtensionFunctionProperty : BaseProperty
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionFunctionProperty));
        FunctionPropertyStruct _contentFunctionSettings;

        /// <summary>
        /// Represents stored property data as a <see cref="FunctionPropertyStruct"/> instance.
        /// <para>Data is Serialized/Deserialized using <see cref="Serializer"/>.
        /// </para>
        /// </summary>
        [XmlIgnore]
        public FunctionPropertyStruct ContentFunctionSettings
        {
            get
            {
                // Deserialization happens only on the first read; an empty or null LongString
                // yields a new default struct instead of being parsed.
                if (_contentFunctionSettings == null)
                {
                    if (!string.IsNullOrEmpty(LongString))
                        _contentFunctionSettings = Serializer.Deserialize<FunctionPropertyStruct>(LongString);
                    else
                        _contentFunctionSettings = new FunctionPropertyStruct();
                }
                return _contentFunctionSettings;
            }
            
#pragma warning disable 612,618
            internal set
            {
                _contentFunctionSettings = value;
                // Saving right after the assignment keeps LongString in step with the cached
                // struct.
                SaveSettings();
            }
#pragma warning restore 612,618
        }

        /// <summary>
        /// Saves property data using <see cref="BaseProperty.SetPropertyValue(object,EPiServer.Core.SetPropertyValueDelegate)"/> method.
        /// </summary>
        internal void SaveSettings()
        {
            string xml = ContentFunctionSettings.ToString();
            // The delegate assigns the string to LongString. Because the getter is read first,
            // calling this on a never-read property saves the deserialized or default settings.
            SetPropertyValue(xml, () => LongString = xml);
        }

   }
}
