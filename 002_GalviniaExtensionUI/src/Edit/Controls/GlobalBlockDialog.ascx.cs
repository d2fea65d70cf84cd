/*
 * Saves a block chosen on the page as a named global block. OnInit sets the heading labels. OnLoad
 * rebuilds the two-tab strip and binds the category list on every request, while the title and
 * DataBind run only on the first. On save, a name already in use fails the name validator;
 * otherwise the block structure and page reference held in the hidden fields are combined with the
 * dialog's name, description, visibility and posted category and passed to GlobalFunctionManager.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.DataAbstraction;

using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.ComponentArt.Web.UI;

namespace Galvinia.Extension.UI.Edit.Controls
{
    public class GlobalBlockDialog : System.Web.UI.UserControl
    {
        private const string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/GlobalFunctionPropertyEditor/";

        protected TabStrip oTabStrip;
        protected MultiPage oMultiPage;
        protected HtmlTable Content;

        protected TextBox txtGlobalFunctionName;
        protected TextBox txtGlobalFunctionDesc;
        protected PlaceHolder ImageUrlContainer;

        protected CheckBox chkVisible;

        protected ValidationSummary ValidationSummary;
        protected CustomValidator GlobalFunctionNameExisted;
        protected HtmlInputHidden oInputPageStruct;
        protected HtmlInputHidden oInputPageReference;

        protected Label lblSubject, lblDescription;

        protected Repeater CategoryList;

        protected Dialog oDialog;

        protected HtmlGenericControl SpanTitle;


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            lblSubject.Text = TranslateText("SaveAsGlobalBlock");
            lblDescription.Text = TranslateText("SaveAsGlobalBlockDescription");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                //Load edit page
                SpanTitle.InnerHtml = TranslateText("Edit");

                this.DataBind();

            }

            // Rebuilt on every request, postbacks included, so the tabs always exist when the
            // strip renders.
            BuildTabStrip();

            Category categories = Galvinia.Extension.Controllers.CategoryManager.GetGlobalBlockRootCategory();

            // Lists only those child categories of the global block root whose Available flag is
            // false.
            CategoryList.DataSource = categories.Categories.Cast<Category>().Where(cat => !cat.Available);
            CategoryList.DataBind();
        }

        private void BuildTabStrip()
        {
            // These names are already translated, and each one is used as it is when the tab
            // is built.
            string[] tabNames = new string[] { TranslateText("Information"), TranslateText("Categories") };
            // Cleared first, so repeated builds on postbacks do not add duplicate tabs.
            oTabStrip.Tabs.Clear();

            int i = 0;
            TabStripTab tab;

            foreach (string tabName in tabNames)
            {
                tab = new TabStripTab();
                tab.Text = tabName;
                // Tab IDs follow position: "0" for Information and "1" for Categories; the first
                // tab is selected after the loop.
                tab.ID = i.ToString();

                this.oTabStrip.Tabs.Add(tab);
                i++;

            }

            this.oTabStrip.SelectedTab = oTabStrip.Tabs[0];
        }

        /// <summary>
        /// Saves the block chosen on the page (its structure as the on-page editor holds it, and the
        /// page it is on, in the hidden fields) as a global block with the dialog's values.
        /// </summary>
        protected void Save_Click(object sender, EventArgs e)
        {
            string name = txtGlobalFunctionName.Text.Trim();
            // The name is checked after trimming; a name already in use marks the validator
            // invalid and stops before anything is deserialized.
            if (GlobalFunctionManager.IsExist(name))
            {
                GlobalFunctionNameExisted.IsValid = false;
                GlobalFunctionNameExisted.ErrorMessage = TranslateText("GlobalFuncNameExisted");
                return;
            }
            // The hidden field holds the serialized block structure; its page link is then taken
            // from the second hidden field.
            ContentFunctionData block = Serializer.Deserialize<ContentFunctionData>(oInputPageStruct.Value);
            block.ExtensionPageLink = PageReference.Parse(oInputPageReference.Value);
            // The category comes from the posted form field GlobalBlockCategory and is null when
            // that field was not posted.
            GlobalFunctionManager.CreateGlobalFunction(block, name, txtGlobalFunctionDesc.Text.Trim(), chkVisible.Checked, string.Empty, Request.Form["GlobalBlockCategory"]);
        }

        #region Utilities

        /// <summary>
        /// Translate text from translate file
        /// </summary>
        protected static string TranslateText(string key)
        {
            // Keys are relative to TranslateTextPrefix; for example, "SaveAsGlobalBlock" is looked
            // up as
            // "Extension/UI/Edit/ExtensionEdit/GlobalFunctionPropertyEditor/SaveAsGlobalBlock".
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion
    }
}
