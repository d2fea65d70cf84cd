/*
 * A serializable holder for one map's settings: address, alt text, size, zoom, coordinates, map
 * type and a static-map flag. MapDynamicContent binary-serializes it into its state string.
 */
using System;
using EPiServer.PlugIn;

namespace EPiServer.DemoSite.DynamicContents
{
    [Serializable]
    public class MapContentValue
    {
        public string Address { get; set; }

        public string AltText { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public int Zoom { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string MapType { get; set; }

        public bool DisplayAsStaticMap { get; set; }
    }
}
