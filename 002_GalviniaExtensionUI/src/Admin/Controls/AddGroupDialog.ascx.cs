/*
 * Backs a dialog user control that, on every load, sets its translated title, sizes its content
 * table to fit inside the dialog, and fills two hidden inputs with all group names and all user
 * names from the user manager. OnInit attaches Page_Load to the Load event, so this work repeats
 * on postbacks as well as on the first request.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class AddGroupDialog : UserControl
    {
        /// <summary>
        /// Put in front of every key passed to TranslateText, so "Title" is looked up under this
        /// dialog's own section.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/AddGroupDialog/";
        private const double HEADER_HEIGHT = 35;
        private const double FOOTER_HEIGHT = 7;

        protected HtmlGenericControl spnTitle;
        protected HtmlTable Content;
        protected HtmlInputControl listGroups;
        protected HtmlInputControl listUsers;
        protected Button btnOK;
        protected Button btnCancel;
        protected ListBox lsbGroupLeft;
        protected ListBox lsbGroupRight;
        protected Galvinia.ComponentArt.Web.UI.Dialog oDialog;

        private string _parentId = "";

        #region Properties

        public Button OKButton { get { return btnOK; } }

        public Button CancelButton { get { return btnCancel; } }

        public string Title { get { return spnTitle.InnerHtml; } set { spnTitle.InnerHtml = value; } }

        public string ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }
        #endregion

        #region Event Handler
        protected void Page_Load(object sender, EventArgs e)
        {
            UpdateUI();
            UpdateList(Controllers.UserManager.GetAllGroups(), Controllers.UserManager.GetAllUsers());   
        }

        #endregion

        /// <summary>
        /// Updates the UI.
        /// </summary>
        void UpdateUI()
        {
            spnTitle.InnerHtml = AddGroupDialog.TranslateText("Title");
            // The content table gets whatever height is left after the header and footer; a dialog
            // 400 high gives 400 - 35 - 7 = 358.
            Content.Height = (oDialog.Height.Value - HEADER_HEIGHT - FOOTER_HEIGHT).ToString();
        }

        /// <summary>
        /// Both list boxes are emptied. Each name list is then written to its hidden input as one
        /// string with a semicolon after every entry, so groups {"A", "B"} become "A;B;", and an
        /// empty array leaves the value empty.
        /// </summary>
        private void UpdateList(string[] groups, string[] users)
        {
            lsbGroupLeft.Items.Clear();
            lsbGroupRight.Items.Clear();

            int i = 0;
            listGroups.Value = "";
            listUsers.Value = "";

            for (i = 0; i < groups.Length; i++)
            {
                listGroups.Value += groups[i];
                listGroups.Value += ";";
            }

            for (i = 0; i < users.Length; i++)
            {
                listUsers.Value += users[i];
                listUsers.Value += ";";
            }
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The Load handler is attached here, before base initialization, so that Page_Load
            // runs when the control loads.
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

    }
}
