// Stand-in for the CMS's forms (EPiServer.XForms): a form is a piece of markup whose named inputs
// are its fields; forms and their postings are kept in the dynamic data store. The form control
// shows a form and stores what is posted; the statistics control counts the postings and the
// postings control lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections.Specialized;
using System.Data;
using EPiServer.Core;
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

        [System.Xml.Serialization.XmlIgnore]
        public string Name { get { return FormName; } }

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

        /// <summary>The postings made between the dates on the page with the GUID (Guid.Empty: on any page).</summary>
        public IList<XFormData> GetPostedData(DateTime begin, DateTime end, Guid pageGuid)
        {
            return GetPostedData().Where(d => d.DatePosted >= begin && d.DatePosted <= end && (pageGuid == Guid.Empty || d.PageGuid == pageGuid)).ToList();
        }

        internal static DynamicDataStore Store(Type type)
        {
            return DynamicDataStoreFactory.Instance.GetStore(type) ?? DynamicDataStoreFactory.Instance.CreateStore(type);
        }
    }

    /// <summary>One posting of a form: the values as "instance" XML, one element per field.</summary>
    public class XFormData
    {
        public Guid Id { get; set; }
        public Guid FormId { get; set; }
        public Guid PageGuid { get; set; }
        public string UserName { get; set; }
        public DateTime DatePosted { get; set; }
        public string DataXml { get; set; }

        /// <summary>The stored posting of the form with the id, or null.</summary>
        public static XFormData CreateInstance(Guid postingId, Guid formId)
        {
            return XForm.Store(typeof(XFormData)).LoadAll<XFormData>().FirstOrDefault(d => d.Id == postingId && d.FormId == formId);
        }

        public void Delete()
        {
            XForm.Store(typeof(XFormData)).Delete(this);
        }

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
            var source = (Control)this;
            while (source != null && !(source is IPageSource))
            {
                source = source.Parent;
            }
            PageData page = source == null ? null : ((IPageSource)source).CurrentPage;
            var data = new XFormData
            {
                Id = Guid.NewGuid(), FormId = FormDefinition.Id, PageGuid = page == null ? Guid.Empty : page.PageGuid,
                UserName = HttpContext.Current.User == null ? null : HttpContext.Current.User.Identity.Name,
                DatePosted = DateTime.Now, DataXml = document.OuterXml
            };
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

namespace EPiServer.XForms
{
    /// <summary>The values given to one field of a form, each with the number of postings that gave it.</summary>
    public class FormFieldStatistic
    {
        public FormFieldStatistic(string fieldName)
        {
            FieldName = fieldName;
            Votes = new NameValueCollection();
        }

        public string FieldName { get; private set; }

        /// <summary>The number of postings per value.</summary>
        public NameValueCollection Votes { get; private set; }

        /// <summary>Makes the value known, with no posting yet.</summary>
        public void AddEmptyVote(string value)
        {
            if (Votes[value] == null)
            {
                Votes[value] = "0";
            }
        }

        public void AddVote(string value)
        {
            Votes[value] = (int.Parse(Votes[value] ?? "0") + 1).ToString();
        }
    }
}

namespace EPiServer.Core
{
    /// <summary>A form chosen for a page: the form's id.</summary>
    [Serializable]
    [EPiServer.PlugIn.PageDefinitionTypePlugIn]
    public class PropertyXForm : PropertyString
    {
        /// <summary>The stored form, or null.</summary>
        public XForm Form
        {
            get { Guid id; return Guid.TryParse(String, out id) ? XForm.CreateInstance(id) : null; }
        }
    }
}

namespace EPiServer.Web.WebControls
{
    /// <summary>
    /// The postings of the form that the property PropertyName of the page PageLink holds, made
    /// between BeginDate and EndDate on that page (AllPages: on any page), as a table: ID (the
    /// posting's number in the list), PostingID, DatePosted, User and a column per field.
    /// </summary>
    public class XFormPostings : Control
    {
        private DataTable _posts;

        public string PropertyName { get; set; }
        public PageReference PageLink { get; set; }
        public bool AllPages { get; set; }
        public DateTime BeginDate { get; set; } = DateTime.MinValue;
        public DateTime EndDate { get; set; } = DateTime.MaxValue;

        private PageData SourcePage
        {
            get
            {
                if (!PageReference.IsNullOrEmpty(PageLink))
                {
                    return DataFactory.Instance.GetPage(PageLink);
                }
                var current = Page as PageExtensions.ICurrentPage;
                return current == null ? null : current.CurrentPage;
            }
        }

        public Guid FormDefinitionID
        {
            get
            {
                PageData page = SourcePage;
                PropertyData property = page == null || PropertyName == null ? null : page.Property[PropertyName];
                Guid id;
                return property != null && Guid.TryParse(Convert.ToString(property.Value), out id) ? id : Guid.Empty;
            }
        }

        /// <summary>Forgets the postings read, so that Posts reads them again.</summary>
        public void Clear() { _posts = null; }

        public DataTable Posts
        {
            get
            {
                if (_posts != null)
                {
                    return _posts;
                }
                _posts = new DataTable("Posts");
                _posts.Columns.Add("ID", typeof(int));
                _posts.Columns.Add("PostingID");
                _posts.Columns.Add("DatePosted", typeof(DateTime));
                _posts.Columns.Add("User");
                XForm form = XForm.CreateInstance(FormDefinitionID);
                if (form == null)
                {
                    return _posts;
                }
                foreach (string name in form.GetFieldNames())
                {
                    _posts.Columns.Add(XmlConvert.EncodeLocalName(name)).Caption = name;
                }
                PageData page = SourcePage;
                foreach (XFormData posting in form.GetPostedData(BeginDate, EndDate, AllPages || page == null ? Guid.Empty : page.PageGuid))
                {
                    DataRow row = _posts.NewRow();
                    row["ID"] = _posts.Rows.Count + 1;
                    row["PostingID"] = posting.Id.ToString();
                    row["DatePosted"] = posting.DatePosted;
                    row["User"] = posting.UserName;
                    foreach (XmlNode node in posting.Data.DocumentElement.ChildNodes)
                    {
                        if (_posts.Columns.Contains(node.Name))
                        {
                            row[node.Name] = node.InnerText;
                        }
                    }
                    _posts.Rows.Add(row);
                }
                return _posts;
            }
        }
    }
}
