using EPiServer.PlugIn;

namespace Galvinia.Extension.PlugIns
{    /// <summary>
    /// An Extension PlugIn
    /// </summary>
    public class ExtensionGuiPlugInAttribute : GuiPlugInAttribute
    {
        /// <summary>
        /// Lets plug-ins be filtered by area in LoadExtensionPluginByArea.
        /// </summary>
        private ExtensionPlugInArea _area;

        #region Properties

        /// <summary>
        /// Gets or sets the extension plugin area.
        /// </summary>
        public ExtensionPlugInArea Area
        {
            get { return _area; }
            set { _area = value; }
        }

        #endregion
    }
}
