/*
 * Forwards IFunctionTypeControl to an inner control held in FunctionTypeControlRef, so a host can
 * work with that control through this wrapper.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using EPiServer.Core;
using EPiServer;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// interface control for FunctionType object
    /// 
    /// </summary>
    public class FunctionTypeControl : System.Web.UI.UserControl, IFunctionTypeControl
    {
        #region Controls

        protected IFunctionTypeControl control;

        #endregion

        #region Properties

        public IFunctionTypeControl FunctionTypeControlRef
        {
            get { return control; }
            // A null assignment is ignored, so once an inner control is set it can't be cleared
            // through this property.
            set { if (value == null) { return; } else { control = value; }}
        }

        //IFunctionTypeControl interface implement
        public int CurrentFunctionPageTypeID
        {
            get
            {
                // Without an inner control, the ID reads as 0 and writes are dropped.
                return control != null ? control.CurrentFunctionPageTypeID : 0;
            }
            set
            {
                if (control != null) 
                {
                    control.CurrentFunctionPageTypeID = value;
                }
            }
        }
        #endregion

    }
}
