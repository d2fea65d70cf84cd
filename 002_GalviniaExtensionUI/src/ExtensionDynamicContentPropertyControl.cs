/*
 * An EPiServer property control that edits an ExtensionDynamicContentProperty by hosting
 * ExtensionDynamicContentControl. CreateEditControls loads that user control, adds it and binds it
 * to the property's DynaContentInfo. ApplyEditChanges stores the control's struct as a string, or
 * null when the struct is empty, and then clears the local dynamic property cache.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Web.PropertyControls;
using Galvinia.Extension.SpecializedProperties;
using EPiServer;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Cache;

namespace Galvinia.Extension.UI
{
    public class ExtensionDynamicContentPropertyControl : PropertyDataControl
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionDynamicContentPropertyControl));
        private ExtensionDynamicContentControl control;
        protected ExtensionDynamicContentProperty DynamicContentProperty
        {
            get
            {
                return PropertyData as ExtensionDynamicContentProperty;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        public override void ApplyEditChanges()
        {
            if (control == null)
            {
                logger.Warn("No ExtensionDynamicContentControl found.");
                return;
            }
            // A null or empty struct clears the property value instead of storing the struct's
            // string form.
            if (control.DynamicContentStruct != null && !control.DynamicContentStruct.IsEmpty)
            {
                this.SetValue(control.DynamicContentStruct.ToString());
            }
            else
            {
                this.SetValue(null);
            }

            // The local cache is cleared after every apply that reaches this point, whether a
            // value or null was stored.
            ExtensionCacheManager.Instance.DynamicPropertyCache.ClearLocal();
        }

        /// <summary>
        /// Failures are logged and swallowed. If loading the control fails, control stays null and
        /// a later ApplyEditChanges only logs a warning.
        /// </summary>
        public override void CreateEditControls()
        {
            try
            {
                control = (ExtensionDynamicContentControl)Page.LoadControl("~/Galvinia/Plugin/Extension/UI/ExtensionDynamicContentControl.ascx");
                Controls.Add(control);
                control.DataBind(DynamicContentProperty.DynaContentInfo);

            }
            catch (Exception ex)
            {
                logger.Error("while creating edit controls", ex);
            }
        }
    }
}
