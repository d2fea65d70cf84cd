/*
 * Provides a map as dynamic content. The host page loads Map.ascx and hands it the current
 * MapContentValue, and Render returns null because RendersWithControl is true. The value persists
 * through State, which binary-serializes it to Base64 and, on set, decodes it with a binder that
 * admits only MapContentValue. Properties is a fresh empty collection on each read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EPiServer.DynamicContent;
using EPiServer.Core;
using EPiServer.PlugIn;
using System.Web.UI;

namespace EPiServer.DemoSite.DynamicContents
{
    [GuiPlugIn(Area = PlugInArea.DynamicContent, Url = "~/Templates/DemoSite/DynamicContents/MapEdit.ascx")]
    public class MapDynamicContent : IDynamicContent
    {
        public string Render(PageBase hostPage)
        {
            // Renders as control
            return null;
        }

        public Control GetControl(PageBase hostPage)
        {
            // Without a host page, no control is created.
            if (hostPage == null)
                return null;

            // The cast throws if the loaded control is not a Map.
            var ctrl = (Map)hostPage.LoadControl("~/Templates/DemoSite/DynamicContents/Map.ascx");
            ctrl.Value = Value;
            return ctrl;
        }

        public PropertyDataCollection Properties
        {
            get
            {
                // A new instance is created on each read, so changes made to it are not kept.
                return new PropertyDataCollection();
            }
        }


        public string State
        {
            get
            {
                // A null Value gives a null state.
                if (Value == null)
                    return null;

                var base64String = string.Empty;
                using (var stream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, Value);
                    base64String = Convert.ToBase64String(stream.ToArray());
                }
                return base64String;
            }
            set
            {
                // A null state leaves the current Value as it is.
                if (value == null)
                    return;

                using (var stream = new MemoryStream(Convert.FromBase64String(value)))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Any type other than MapContentValue makes the binder throw, so the whole
                    // deserialization fails with a SerializationException.
                    formatter.Binder = new MapContentValueBinder();
                    stream.Position = 0;
                    Value = formatter.Deserialize(stream) as MapContentValue;
                }
            }
        }

        public MapContentValue Value { get; set; }

        public bool RendersWithControl
        {
            get
            {
                return true;
            }
        }

        private sealed class MapContentValueBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared and the assembly name is ignored, so data
                // written from another assembly version still binds.
                if (typeName == typeof(MapContentValue).FullName)
                {
                    return typeof(MapContentValue);
                }
                throw new SerializationException("Unexpected type in map state: " + typeName);
            }
        }
    }
}
