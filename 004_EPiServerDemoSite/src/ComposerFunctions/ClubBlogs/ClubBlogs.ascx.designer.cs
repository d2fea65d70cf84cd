#pragma warning disable 1591

namespace EPiServer.DemoSite.ComposerFunctions.ClubBlogs {
    
    
    /// <summary>
    /// ClubBlogs class.
    /// </summary>
    /// <remarks>
    /// Auto-generated class.
    /// </remarks>
    public partial class ClubBlogs {
        
        /// <summary>
        /// ListBlogs control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Repeater ListBlogs;
    }
}
