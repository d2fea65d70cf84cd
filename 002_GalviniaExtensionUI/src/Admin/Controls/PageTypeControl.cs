#region Using directives
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using EPiServer;
using EPiServer.Configuration;
using Galvinia.Extension.Common;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.Security;
using System.Web.UI.WebControls;
using EPiServer.UI.WebControls;
using EPiServer.DataAbstraction;
#endregion

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Base class of PageTypeControl, using interface reference to access each page type control
    /// </summary>
    public class PageTypeControl : UserControl, IPageTypeControl
    {
        // control
        protected IPageTypeControl control;

        /// <summary>
        /// Gets or sets the reference of PageTypeControl
        /// </summary>
        /// <value>The control.</value>
        public IPageTypeControl PageTypeControlRef
        {
            get
            {
                return control;
            }
            set
            {
                // Null is ignored, so once a reference is set it can only be replaced, never
                // cleared.
                if (value == null)
                {
                    return;
                }

                control = value;
            }
        }

        /// <summary>
        /// Gets or sets the current page type ID.
        /// </summary>
        /// <value>The current page type ID.</value>
        public int CurrentPageTypeID
        {
            // Returns 0 while no reference is set. The page type controls treat 0 as "no page type
            // chosen yet", which is the create path.
            get
            {
                if (control != null)
                {
                    return control.CurrentPageTypeID;
                }

                return 0;
            }
            set
            {
                // Without a reference the assignment is dropped with no error.
                if (control != null)
                {
                    control.CurrentPageTypeID = value;
                }
            }
        }
    }
}
