using System.Web.UI;

namespace EPiServer.DemoSite.DynamicContents
{
    /// <summary>
    /// The view of the map dynamic content; Map.ascx renders the map that Value describes.
    /// </summary>
    public class Map : UserControl
    {
        public MapContentValue Value { get; set; }
    }
}
