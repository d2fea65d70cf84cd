// Stand-in for the CMS's forms (EPiServer.XForms): a form is a piece of markup whose named inputs
// are its fields; forms and their postings are kept in the dynamic data store. The form control
// shows a form and stores what is posted; the statistics control counts the postings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using EPiServer.Data.Dynamic;
using EPiServer.XForms;
using EPiServer.XForms.WebControls;

namespace EPiServer.XForms
{
    /// <summary>A form: its markup (inputs, selects and text areas named after its fields).</summary>
    public class XForm
    {
        public Guid Id { get; set; }
        public string FormName { get; set; }
        public string Document { get; set; }

        /// <summary>The names of the form's fields, in the order of the markup.</summary>
        public IList<string> GetFieldNames()
        {
            return Regex.Matches(Document ?? string.Empty, "<(?:input|select|textarea)[^>]*\\sname=\"([^\"]+)\"", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        /// <summary>The stored form with the id, or null.</summary>
        public static XForm CreateInstance(Guid id)
        {
            return Store(typeof(XForm)).LoadAll<XForm>().FirstOrDefault(f => f.Id == id);
        }

        /// <summary>The postings of the form, oldest first.</summary>
        public IList<XFormData> GetPostedData()
        {
            return Store(typeof(XFormData)).LoadAll<XFormData>().Where(d => d.FormId == Id).OrderBy(d => d.DatePosted).ToList();
        }

        internal static DynamicDataStore Store(Type type)
        {
            return DynamicDataStoreFactory.Instance.GetStore(type) ?? DynamicDataStoreFactory.Instance.CreateStore(type);
        }
    }

    /// <summary>One posting of a form: the values as "instance" XML, one element per field.</summary>
    public class XFormData
    {
        public Guid FormId { get; set; }
        public DateTime DatePosted { get; set; }
        public string DataXml { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XmlDocument Data
        {
            get { var document = new XmlDocument(); document.LoadXml(DataXml); return document; }
        }
    }
}

namespace EPiServer.XForms.WebControls
{
    public class SaveFormDataEventArgs : EventArgs
    {
        public SaveFormDataEventArgs(XFormData formData) { FormData = formData; }
        public XFormData FormData { get; private set; }
    }

    /// <summary>Shows the form (FormDefinition) with a send button; a sent form is stored as a posting.</summary>
    public class XFormControl : Control, INamingContainer
    {
        public XForm FormDefinition { get; set; }

        /// <summary>Raised after a posting was stored.</summary>
        public event EventHandler<SaveFormDataEventArgs> AfterSubmitPostedData;

        protected override void CreateChildControls()
        {
            if (FormDefinition == null)
            {
                return;
            }
            Controls.Add(new LiteralControl(FormDefinition.Document));
            var send = new Button { ID = "Send", Text = Core.LanguageManager.Instance.TranslateFallback("/form/send", "Send"), CausesValidation = false };
            send.Click += (sender, e) => Submit();
            Controls.Add(send);
        }

        private void Submit()
        {
            var document = new XmlDocument();
            XmlElement instance = document.CreateElement("instance");
            document.AppendChild(instance);
            foreach (string name in FormDefinition.GetFieldNames())
            {
                XmlElement field = document.CreateElement(XmlConvert.EncodeLocalName(name));
                field.InnerText = HttpContext.Current.Request.Form[name] ?? string.Empty;
                instance.AppendChild(field);
            }
            var data = new XFormData { FormId = FormDefinition.Id, DatePosted = DateTime.Now, DataXml = document.OuterXml };
            XForm.Store(typeof(XFormData)).Save(data);
            var handler = AfterSubmitPostedData;
            if (handler != null)
            {
                handler(this, new SaveFormDataEventArgs(data));
            }
        }
    }
}

namespace EPiServer.Web.WebControls
{
    /// <summary>
    /// The postings of a form counted per field and value; the form is FormDefinition, else that of
    /// the first form control beside this one.
    /// </summary>
    public class XFormStatistics : Control
    {
        public XForm FormDefinition { get; set; }

        public int NumberOfVotes { get; private set; }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            Controls.Clear();
            XForm form = FormDefinition ?? Find(NamingContainer);
            IList<XFormData> postings = form == null ? new List<XFormData>() : form.GetPostedData();
            NumberOfVotes = postings.Count;
            var list = new BulletedList();
            foreach (var value in postings.SelectMany(p => p.Data.DocumentElement.ChildNodes.Cast<XmlNode>())
                .GroupBy(n => XmlConvert.DecodeName(n.Name) + ": " + n.InnerText))
            {
                list.Items.Add(string.Format("{0} ({1})", value.Key, value.Count()));
            }
            Controls.Add(list);
        }

        private static XForm Find(Control parent)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (Control child in parent.Controls)
            {
                var form = child is XFormControl ? ((XFormControl)child).FormDefinition : Find(child);
                if (form != null)
                {
                    return form;
                }
            }
            return null;
        }
    }
}
