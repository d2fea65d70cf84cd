using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EPiServer.DemoSite.DynamicContents
{
    /// <summary>
    /// The edit control of the map dynamic content (the plug-in's Url): it shows the content's value
    /// and, on SaveValue, makes the editor's input the content's value.
    /// </summary>
    public class MapEdit : UserControl
    {
        protected TextBox Address;
        protected TextBox AltText;
        protected TextBox MapWidth;
        protected TextBox MapHeight;
        protected TextBox Zoom;
        protected TextBox Latitude;
        protected TextBox Longitude;
        protected DropDownList MapType;
        protected CheckBox DisplayAsStaticMap;

        /// <summary>The content being edited; the edit dialog hands it over.</summary>
        public MapDynamicContent Content { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsPostBack || Content == null || Content.Value == null)
            {
                return;
            }
            MapContentValue value = Content.Value;
            Address.Text = value.Address;
            AltText.Text = value.AltText;
            MapWidth.Text = value.Width.ToString(CultureInfo.InvariantCulture);
            MapHeight.Text = value.Height.ToString(CultureInfo.InvariantCulture);
            Zoom.Text = value.Zoom.ToString(CultureInfo.InvariantCulture);
            Latitude.Text = value.Latitude.ToString(CultureInfo.InvariantCulture);
            Longitude.Text = value.Longitude.ToString(CultureInfo.InvariantCulture);
            MapType.SelectedValue = value.MapType;
            DisplayAsStaticMap.Checked = value.DisplayAsStaticMap;
        }

        /// <summary>Stores the editor's input as the content's value; numbers that do not parse are 0.</summary>
        public void SaveValue()
        {
            Content.Value = new MapContentValue
            {
                Address = Address.Text,
                AltText = AltText.Text,
                Width = Number(MapWidth.Text),
                Height = Number(MapHeight.Text),
                Zoom = Number(Zoom.Text),
                Latitude = Coordinate(Latitude.Text),
                Longitude = Coordinate(Longitude.Text),
                MapType = MapType.SelectedValue,
                DisplayAsStaticMap = DisplayAsStaticMap.Checked
            };
        }

        private static int Number(string text)
        {
            int result;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private static double Coordinate(string text)
        {
            double result;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}
