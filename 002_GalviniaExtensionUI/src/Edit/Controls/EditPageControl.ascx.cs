/*
 * Binds the current page's properties to an edit form and sets how language branches affect
 * editing. OnInit runs SetupForm, which gives the form the page's property collection. It disables
 * fields that are not language-specific when the page is not the master language branch. It shows
 * language markers when the globalization UI setting is on or the page is a non-master branch.
 */
using System.Web.UI;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Core;

namespace Galvinia.Extension.UI.Edit.Controls
{
    public class EditPageControl : UserControlBase
    {
        protected PropertyDataForm EditForm;

        protected override void OnInit(System.EventArgs e) 
        {
            base.OnInit(e);
            SetupForm();
        }
    
        private void SetupForm()
        {
            // Setup main editing ui
            string masterLanguage = "";
            this.EditForm.Data = this.CurrentPage.Property;
            this.EditForm.DisableNonLanguageSpecific = !this.CurrentPage.IsMasterLanguageBranch;
            this.EditForm.ShowLanguageIndication = Settings.Instance.UIShowGlobalizationUserInterface || !this.CurrentPage.IsMasterLanguageBranch;

            // setup comparison panel
            this.SetupCompareProperties(masterLanguage);
        }

        private void SetupCompareProperties(string language)
        {
            // Given a language name, this loads that branch of the same page, keeps only its
            // language-specific properties and sets them as comparison data. A null or empty name
            // clears the comparison, and SetupForm passes an empty string.
            if ((language != null) && (language != string.Empty))
            {
                PropertyDataCollection masterLanguageBranchProperties = DataFactory.Instance.GetPage(new PageReference(this.CurrentPage.PageLink.ID, true), new LanguageSelector(language)).Property.CreateWritableClone();
                this.ExtractLanguageSpecificProperties(masterLanguageBranchProperties);
                this.EditForm.CompareToData = masterLanguageBranchProperties;
            }
            else
            {
                this.EditForm.CompareToData = null;
            }
        }

        private void ExtractLanguageSpecificProperties(PropertyDataCollection properties)
        {
            // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
            for (int i = properties.Count - 1; i >= 0; i--)
            {
                PropertyData data = properties[i];
                if (!data.IsLanguageSpecific)
                {
                    // Only language-specific properties stay, so the comparison data holds only
                    // values that differ per language.
                    properties.RemoveAt(i);
                }
            }
        }

        public PropertyDataCollection Data 
        { 
            get 
            {
                return this.EditForm.Data;
            }
            set 
            {
                this.EditForm.Data = value;
            }
        }
    }
}
