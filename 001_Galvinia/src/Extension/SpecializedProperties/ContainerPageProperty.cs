/*
 * Keeps ContainerPageSettings as XML in the property's long string. The XML is deserialized on the
 * first read and reserialized on every assignment.
 */
namespace Galvinia.Extension.SpecializedProperties
{
    using Galvinia.Extension.Core;
    using EPiServer.Core;
    using EPiServer.PlugIn;
    using System.Xml.Serialization;

    [PageDefinitionTypePlugIn(DisplayName = "ExtensionContainerProperty", Description = "For storing settings of the container page in Extension", LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/ContainerPageProperty")]
	public class ContainerPageProperty : BaseProperty
	{

		private ContainerPageSettings _containerPageSettings;

		public ContainerPageProperty()
		{
		}

		[XmlIgnore]
		public ContainerPageSettings ContainerPageSettings
		{
			get
			{
				// The result is cached. A null or empty string, or a null deserialization result,
				// yields a new empty settings object rather than null.
				if (_containerPageSettings == null && !string.IsNullOrEmpty(LongString))
				{
					_containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(LongString);
				}
				
				// create an empty one
				if (_containerPageSettings == null)
					_containerPageSettings = new  ContainerPageSettings();
				
				return _containerPageSettings;
			}

			set
			{
				// Null assignments are ignored, so this setter never clears the stored value.
				if (value == null)
					return;

				_containerPageSettings = value;
				SaveContainerPageSettings();
			}
		}

		internal void SaveContainerPageSettings()
		{
			
			var ser = Serializer.Serialize<ContainerPageSettings>(_containerPageSettings);
			SetPropertyValue(ser, () => {LongString = ser;} );
		}
	}
}
