#pragma warning disable 1591

namespace EPiServer.DemoSite.ComposerFunctions {
    
    
    /// <summary>
    /// ClubInfo class.
    /// </summary>
    /// <remarks>
    /// Auto-generated class.
    /// </remarks>
    public partial class ClubInfo {
        
        /// <summary>
        /// instantChangeImage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::EPiServer.DemoSite.UserControls.InstantChangeImage instantChangeImage;
    }
}
