#pragma warning disable 1591

namespace EPiServer.DemoSite.ComposerFunctions {
    
    
    /// <summary>
    /// InterestBasedLayoutFunction class.
    /// </summary>
    /// <remarks>
    /// Auto-generated class.
    /// </remarks>
    public partial class InterestBasedLayoutFunction {
        
        /// <summary>
        /// InserestBasedLayoutMainArea control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Galvinia.Extension.UI.WebControls.ExtensionContentArea InserestBasedLayoutMainArea;
    }
}
