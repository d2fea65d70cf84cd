/*
 * A panel that marks a content area for editing. In edit and on-page edit modes it renders its own
 * tag plus an inner holder panel that carries the CSS class and a caid attribute set to the
 * control ID. In other modes it writes no tag of its own, so only its children appear. Callers add
 * content through Holder, which points at the inner panel or at the area itself depending on the
 * mode.
 */
using Galvinia.Extension.Core;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Galvinia.Extension.UI.WebControls
{
    [DefaultProperty("Text"), ToolboxData("<{0}:ContentAreaData runat=server></{0}:ContentAreaData>")]
    public class ExtensionContentArea : Panel, INamingContainer
    {
        private ExtensionGeneric.ViewMode viewMode;
        private Panel _holder;
        private bool _renderDiv;


        private string _defaultCSS = "Ext3ContentAreaBase";

        public ExtensionContentArea()
        {
            _holder = new Panel();
        }


        protected override void OnInit(EventArgs e)
        {
                // The holder becomes a child in every mode, even when Holder returns the area
                // itself.
                Controls.Add(_holder);
  
            base.OnInit(e);
        }


        public ExtensionGeneric.ViewMode ViewMode
        {
            get { return viewMode; }
            set { viewMode = value; }
        }

        private bool RenderDiv 
        {
            get { return _renderDiv; }
            set { _renderDiv = value; }
        }

        public bool IsEditMode
        {
          get {
                // Only ExtensionEditMode (4) and ExtensionEditOnPageMode (8) count, and this
                // covers their aliases such as Edit, Personalise, View and Design.
                return (ViewMode == ExtensionGeneric.ViewMode.ExtensionEditMode) ||
                       (ViewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode);
              }       
        }

        public Panel Holder
        {
            get {
                    if (IsEditMode) 
                        return _holder;
                    else
                        return this;
                 }
        }

        #region Properties

        [Category("Appearance"), DefaultValue(""), Localizable(true), Bindable(true)]
        public string Description
        {
            get { return ((string)ViewState["Description"]) ?? string.Empty; }
            set { ViewState["Description"] = value; }
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            if (IsEditMode)
            {
                // With no class set, the default Ext3ContentAreaBase is applied to both the area
                // and the holder.
                if (String.IsNullOrEmpty(CssClass))
                    CssClass = _defaultCSS;
                
                Holder.CssClass = CssClass;
                Holder.Attributes["caid"] = ID;
            }

            base.OnPreRender(e);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            if (IsEditMode) 
                base.RenderBeginTag(writer); 
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (IsEditMode) 
                base.RenderEndTag(writer);  
        }


    }
}
