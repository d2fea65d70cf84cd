/*
 * Shows an XForm chosen in the function's settings. When statistics are enabled, it also lets the
 * visitor switch between the form and its vote statistics. OnInit resolves the form through the
 * lazy Form property. Only if a form is found does it register the form stylesheet and bind the
 * form to XFormControl with a submit handler. SwitchView toggles StatisticsPanel, keeps FormPanel
 * as its opposite and relabels SwitchButton each time. EnableStatistics returns false in this
 * class, so the switch button stays hidden and the after-submit handler changes nothing.
 */
using System;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.XForms;
using EPiServer.DemoSite.Extensions;
using System.Web.UI.WebControls;
using EPiServer.XForms.WebControls;
using EPiServer.PlugIn;
using EPiServer.Web.WebControls;
using System.Web;
using System.Web.UI;
using EPiServer.Globalization;
using EPiServer.Web;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class FormControl : BaseContentFunction
    {
        /// <summary>
        /// Name of the function setting that holds the form's Guid; it can be changed through
        /// FormProperty.
        /// </summary>
        private string _formProperty = "FormSelector";
        private XForm _form;
        private string _heading;
        private string _headingProperty;
        private bool _showStatistics;

        protected Galvinia.Extension.UI.WebControls.Property propHeading;
        protected Galvinia.Extension.UI.WebControls.Property propMainBody;
        protected System.Web.UI.WebControls.Panel FormPanel;
        protected EPiServer.XForms.WebControls.XFormControl XFormControl;
        protected System.Web.UI.WebControls.Panel StatisticsPanel;
        protected System.Web.UI.WebControls.Literal NumberOfVotes;
        protected XFormStatistics Statistics;
        protected System.Web.UI.WebControls.Button SwitchButton;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Set before the Form check, so the button follows EnableStatistics even when no form
            // is configured.
            SwitchButton.Visible = EnableStatistics;

            // With no form, neither the stylesheet nor the XFormControl setup happens, and the
            // control is left without a form definition.
            if (Form == null)
            {
                return;
            }
            Page.RegisterCSSFile("xform.css", "/Templates/DemoSite/Styles/xform.css");
            SetupForm();
        }

        /// <summary>
        /// Runs after a submitted form has been saved. When statistics are enabled, it flips to the
        /// statistics view and hides the button so the visitor cannot return to the form.
        /// </summary>
        public void XFormControl_AfterSubmitPostedData(object sender, SaveFormDataEventArgs e)
        {
            if (EnableStatistics)
            {
                // Null arguments are fine because SwitchView reads only the panels' state, not its
                // parameters.
                SwitchView(null, null);
                SwitchButton.Visible = false;
            }
        }

        protected void SwitchView(Object sender, EventArgs e)
        {
            if (StatisticsPanel.Visible)
            {
                StatisticsPanel.Visible = false;
                SwitchButton.Text = Translate("/form/showstat");
            }
            else
            {
                // The statistics are bound only when they are about to be shown, so the vote count
                // read on the next line is current.
                Statistics.DataBind();
                NumberOfVotes.Text = string.Format(Translate("/form/numberofvotes"), Statistics.NumberOfVotes);
                StatisticsPanel.Visible = true;
                SwitchButton.Text = Translate("/form/showform");
            }
            // Keeps exactly one of the two panels visible after either branch.
            FormPanel.Visible = !StatisticsPanel.Visible;
        }

        /// <summary>
        /// Called from OnInit, so the handler is attached before ASP.NET raises the postback's
        /// submit events.
        /// </summary>
        private void SetupForm()
        {
            //Initiate Form control
            XFormControl.FormDefinition = Form;

            //Attach to the postback event
            XFormControl.AfterSubmitPostedData += XFormControl_AfterSubmitPostedData;
        }

        /// <summary>
        /// Loaded lazily from the setting named by FormProperty, which must hold a Guid string; a
        /// malformed value makes the Guid constructor throw. When the setting is missing or empty,
        /// the result stays null and the lookup is repeated on the next read.
        /// </summary>
        public XForm Form
        {
            get
            {
                if (_form == null)
                {
                    string formValue = string.Empty;
                    if (ContentFunctionData.Property.ExistsLocally(FormProperty))
                    {
                        formValue = ContentFunctionData[FormProperty].ToString();
                    }

                    if (!String.IsNullOrEmpty(formValue))
                    {
                        _form = XForm.CreateInstance(new Guid(formValue));
                    }
                }
                
                return _form;
            }

            // Assigning a form skips the setting lookup entirely.
            set
            {
                _form = value;
            }
        }

        public string FormProperty
        {
            get { return _formProperty; }
            set { _formProperty = value; }
        }

        /// <summary>
        /// Read lazily from the function setting named by HeadingProperty and then cached; it stays
        /// null when HeadingProperty is not set.
        /// </summary>
        public string Heading
        {
            get
            {
                if (_heading == null && HeadingProperty != null)
                {
                    _heading = ContentFunctionData.Property[HeadingProperty].ToString();
                }

                return _heading;
            }

            set { _heading = value; }
        }

        public string HeadingProperty
        {
            get { return _headingProperty; }
            set { _headingProperty = value; }
        }

        public bool ShowStatistics
        {
            get { return _showStatistics; }
            set { _showStatistics = value; }
        }

        protected bool EnableStatistics
        {
            get { return false; }
        }
    }
}
