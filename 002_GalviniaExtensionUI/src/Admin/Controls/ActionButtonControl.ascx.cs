/*
 * Groups delete, cancel and save buttons and turns their clicks into this control's own Delete,
 * Cancel and Save events, so a host page subscribes here rather than to the buttons. Each click
 * handler goes through a protected virtual On method that raises the event only when it has
 * subscribers, and a subclass can override that method. The Enabled properties pass straight
 * through to the buttons, and DeleteButton and SaveButton expose two of them for further setup.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.UI.WebControls;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class ActionButtonControl : System.Web.UI.UserControl
    {
        #region Controls
        protected ToolButton btnDelete;
        protected ToolButton btnCancel;
        protected ToolButton btnSave;
        #endregion

        #region Eventhandlers
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            OnDelete(e);
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            this.OnSave(e);
        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            this.OnCancel(e);
        }
        #endregion

        #region Events
        public event EventHandler Delete;
        public event EventHandler Cancel;
        public event EventHandler Save;

        /// <summary>
        /// Overriding this lets a subclass act before, or instead of, raising Delete; with no
        /// subscribers the click has no effect.
        /// </summary>
        protected virtual void OnDelete(EventArgs args)
        {
            if (this.Delete != null)
            {
                Delete(this, args);
            }
        }
        protected virtual void OnCancel(EventArgs args)
        {
            if (this.Cancel != null)
            {
                Cancel(this, args);
            }
        }
        protected virtual void OnSave(EventArgs args) 
        {
            if (this.Save != null)
            {
                Save(this, args);
            }
        }
        #endregion

        #region Properties

        #region Controls
        public ToolButton DeleteButton
        {
            get { return btnDelete; }
        }

        public ToolButton SaveButton
        {
            get { return btnSave; }
        }
        #endregion
        public bool DeleteEnabled
        {
            get { return btnDelete.Enabled; }
            set { btnDelete.Enabled = value; }
        }

        public bool CancelEnabled
        {
            get { return btnCancel.Enabled; }
            set { btnCancel.Enabled = value; }
        }

        public bool SaveEnabled
        {
            get { return btnSave.Enabled; }
            set { btnSave.Enabled = value; }
        }
        #endregion
    }
}
