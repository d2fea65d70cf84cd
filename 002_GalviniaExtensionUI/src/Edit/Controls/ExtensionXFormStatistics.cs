/*
 * Loads the postings of one XForm and renders, for each form field, a heading plus a table of the
 * values with image bar graphs, in percentage mode or raw-count mode. The form is found through a
 * property collection that comes from a content function when a function link is known, either set
 * directly or taken in OnInit from the nearest IFunctionSource ancestor, and from the hosting page
 * otherwise. Statistics queries the postings for the date range and page on its first read.
 * CreateChildControls groups each posting's instance elements by element name and counts their
 * values. Setting PageLink, FunctionLink or PropertyName calls Clear, so the next render rebuilds
 * from the new source.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Xml;

using EPiServer.Core;
using EPiServer.XForms;

using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;

using EPiServer.Web.WebControls;

namespace Galvinia.Extension.UI.Edit.Controls
{
    /// <summary>
    /// Faithful copy of the build in FormStatistics control but extended to support @ContentFunctions stored on @ContentPages
    /// </summary>
    [ToolboxData("<{0}:ExtensionXFormStatistics runat=server></{0}:ExtensionXFormStatistics>")]
    [ToolboxItem(false)]
    public class ExtensionXFormStatistics : WebControl, INamingContainer
    {
        /// <summary>
        /// ViewState key under which StatisticsType is stored.
        /// </summary>
        private static readonly string _statisticsType = "StatisticsType";
        private bool _allFunctions;
        /// <summary>
        /// Maps each field name to its FormFieldStatistic. ListDictionary keeps insertion order, so
        /// fields render in the order they are first seen.
        /// </summary>
        private ListDictionary _formFields;
        /// <summary>
        /// Counts processed postings. Zero also tells NumberOfVotes that the child controls may not
        /// have been built yet.
        /// </summary>
        private int _numberOfVotes;
        private PageReference _pageLink;
        private IPageSource _pageSource;
        
        // Extended
        private IFunctionSource _functionSource;

        /// <summary>
        /// Cached by the Property getter and never reset, not even by Clear.
        /// </summary>
        private PropertyDataCollection _properties;
        private string _propertyName;
        private IList<XFormData> _statistics;
        private ContentFunctionReference _functionLink;

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            // Finding the function source during init makes FunctionLink known before Property or
            // Statistics is first read.
            SetupFunctionSource();
        }

        /// <summary>
        /// Resetting ChildControlsCreated makes the next EnsureChildControls call run
        /// CreateChildControls again, which rebuilds from fresh postings.
        /// </summary>
        public virtual void Clear()
        {
            _statistics = null;
            _numberOfVotes = 0;
            Controls.Clear();
            ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            _formFields = new ListDictionary();
            FormFieldStatistic stats = null;

            foreach (XFormData data in Statistics)
            {
                String currentNodeContent, currentNodeName;
                // Each posting's data is read as an XmlDocument, and the children of its first
                // instance element are the submitted fields. If a posting has no instance element,
                // the indexer yields null.
                foreach (XmlNode instanceNode in ((XmlDocument)data.Data).GetElementsByTagName("instance")[0].ChildNodes)
                {
                    currentNodeName = instanceNode.LocalName;
                    // Values are HTML-encoded because they later go into cell Text, which renders
                    // as markup.
                    currentNodeContent = HttpContext.Current.Server.HtmlEncode(instanceNode.InnerText);
                    if (!_formFields.Contains(currentNodeName))
                    {
                        // A field seen for the first time gets a new statistic and an AddEmptyVote
                        // call with the current value before the normal AddVote.
                        stats = new FormFieldStatistic(currentNodeName);
                        _formFields.Add(instanceNode.LocalName, stats);
                        stats.AddEmptyVote(currentNodeContent);
                    }
                    ((FormFieldStatistic)_formFields[currentNodeName]).AddVote(currentNodeContent);
                }
                // The vote count goes up once per posting, not once per field.
                _numberOfVotes++;
            }

            Literal formFieldName;
            foreach (FormFieldStatistic stat in _formFields.Values)
            {
                // Create and add literal for FormField name
                formFieldName = new Literal();
                formFieldName.Text = "<br /><br /><b>" + stat.FieldName + "</b><br />";
                Controls.Add(formFieldName);

                // StatisticsType defaults to Percentage, and its setter accepts only the two codes
                // handled here.
                switch (StatisticsType)
                {
                    case StatisticsTypes.Percentage:
                        GenerateOutputForPercentage(stat.Votes);
                        break;
                    case StatisticsTypes.Numbers:
                        GenerateOutputForNumbers(stat.Votes);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws one image per vote. For example, a value with 3 votes shows three images and the
        /// number 3. Vote counts are parsed with int.Parse.
        /// </summary>
        private void GenerateOutputForNumbers(NameValueCollection votes)
        {
            Table tbl = new Table();
            TableRow row;
            TableCell cellInfo, cellGraph, cellNumber;

            int voteAmount;
            Image img;

            foreach (String key in votes.Keys)
            {
                row = new TableRow();
                cellInfo = new TableCell();
                cellGraph = new TableCell();
                cellNumber = new TableCell();

                cellInfo.Text = key.ToString();
                voteAmount = int.Parse(votes[key]);
                for (int i = 0; i < voteAmount; i++)
                {
                    img = new Image();
                    img.ImageUrl = ImageUrl;
                    cellGraph.Controls.Add(img);
                }
                cellNumber.Text = string.Format("{0}", voteAmount);

                row.Cells.Add(cellInfo);
                row.Cells.Add(cellGraph);
                row.Cells.Add(cellNumber);

                tbl.Rows.Add(row);
            }

            Controls.Add(tbl);
        }

        private void GenerateOutputForPercentage(NameValueCollection votes)
        {
            Table tbl = new Table();
            int voteSum = 0;

            foreach (String key in votes.Keys)
            {
                voteSum += int.Parse(votes[key]);
            }

            // A zero total is replaced by 1 to avoid dividing by zero; every percentage is then 0.
            voteSum = voteSum == 0 ? 1 : voteSum;

            TableRow row;
            TableCell cellInfo, cellGraph, cellPercent;

            double votePercentage;
            int imageCount;

            Image img;

            foreach (String key in votes.Keys)
            {
                row = new TableRow();
                cellInfo = new TableCell();
                cellGraph = new TableCell();
                cellPercent = new TableCell();

                cellInfo.Text = key.ToString();
                // With votes red 3 and blue 1, the total is 4. Red gets 0.75, so 30 images and 75
                // percent, and blue gets 0.25, so 10 images.
                votePercentage = double.Parse(votes[key]) / voteSum;

                imageCount = (int)(votePercentage * 40);
                // One vote in 50 gives 0.02 × 40 = 0.8, which truncates to 0, so it is raised to a
                // single image.
                if (imageCount == 0 && votePercentage > 0) imageCount = 1; //show at least one tiny graph cell
                for (int i = 0; i < imageCount; i++)
                {
                    img = new Image();
                    img.ImageUrl = ImageUrl;
                    cellGraph.Controls.Add(img);
                }
                cellPercent.Text = string.Format("{0:P}", votePercentage);

                row.Cells.Add(cellInfo);
                row.Cells.Add(cellGraph);
                row.Cells.Add(cellPercent);

                tbl.Rows.Add(row);
            }

            Controls.Add(tbl);
        }

        protected void SetNumberOfVotes(int newValue)
        {
            _numberOfVotes = newValue;
        }

        /// <summary>
        /// Gets/sets whether to look at all XForms
        /// </summary>
        public bool AllFunctions
        {
            get
            {
                return _allFunctions;
            }
            set
            {
                _allFunctions = value;
            }
        }

        /// <summary>
        /// Gets/sets the start date for the postings to look at
        /// </summary>
        public DateTime BeginDate
        {
            get 
            {
                if (ViewState["BeginDate"] != null)
                {
                    return (DateTime)ViewState["BeginDate"];
                }
                // MinValue as the start date means there is no lower bound.
                return DateTime.MinValue; 
            }
            set { ViewState["BeginDate"] = value; }
        }

        /// <summary>
        /// Gets/sets the end date for the postings to look at
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (ViewState["EndDate"] != null)
                {
                    return (DateTime)ViewState["EndDate"];
                }

                // MaxValue as the end date means there is no upper bound.
                return DateTime.MaxValue;
            }
            set { ViewState["EndDate"] = value; }
        }

        public string ImageUrl
        {
            // A default image path is used when none has been set.
            get { return (string)ViewState["ImageUrl"] ?? "~/images/ten.gif"; }
            set { ViewState["ImageUrl"] = value; }
        }

        /// <summary>
        /// Gets the number of votes (unique postings) in the graph(s)
        /// </summary>
        public int NumberOfVotes
        {
            get
            {
                // A zero count makes EnsureChildControls build the graphs, which counts the
                // postings. Once built, later calls return at once even if the count stays zero.
                if (_numberOfVotes == 0)
                {
                    EnsureChildControls();
                }

                return _numberOfVotes;
            }
        }

        public Guid FormDefinitionID
        {
            get
            {
                try
                {
                    // Any failure, such as a missing property, a null value or a value that is not
                    // a GUID, yields Guid.Empty, which Statistics treats as no form.
                    return new Guid((string)Property[PropertyName].Value);
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
        }

        public int PageDefinitionID
        {
            get
            {
                return Property[PropertyName].PageDefinitionID;
            }
        }

        /// <summary>
        /// Gets the collection of properties that the specified PageLink is derived from
        /// </summary>
        private PropertyDataCollection Property
        {
            get
            {
                // The function's properties take precedence over the page's. If neither source
                // exists, the field stays null and is looked up again on each read.
                if (_properties == null)
                {
                    // Only get the properties for one time when not declared
                    if (FunctionSource != null)
                    {
                        _properties = ContentFunctionDataManager.GetContentFunctionOriginalProperties(FunctionSource.ContentFunctionData);
                    }
                    else if (PageSource != null)
                    {
                        _properties = PageSource.CurrentPage.Property;
                    }
                }

                return _properties;
            }
        }

        public PageReference PageLink
        {
            get
            {
                // An unset link falls back to the hosting page's own link.
                if (!PageReference.IsValue(_pageLink))
                {
                    _pageLink = this.PageSource.CurrentPage.PageLink;
                }

                return _pageLink;
            }
            set
            {
                _pageLink = value;
                Clear();
            }
        }

        public ContentFunctionReference FunctionLink
        {
            get
            {
                // When neither _functionLink nor ViewState holds a link, the getter returns an
                // empty reference; otherwise a missing field is restored from ViewState.
                if (ViewState["FunctionLink"] == null && PageReference.IsNullOrEmpty(_functionLink))
                {
                    _functionLink = new ContentFunctionReference(PageReference.EmptyReference);

                    return _functionLink;
                }
                else if (PageReference.IsNullOrEmpty(_functionLink))
                {
                    _functionLink = new ContentFunctionReference((string)ViewState["FunctionLink"]);
                }

                return _functionLink;
            }
            set
            {
                // The link is stored in ViewState as a string so it survives postbacks. A null
                // value throws here.
                ViewState["FunctionLink"] = value.ToString();
                _functionLink = value;
                Clear();
            }
        }

        /// <summary>
        /// Gets the current page source, ie. the page that this control is placed on
        /// </summary>
        private IPageSource PageSource
        {
            get
            {
                if (_pageSource == null)
                {
                    // The hosting page must implement IPageSource, or reading this property
                    // throws.
                    _pageSource = this.Page as IPageSource;
                    if (_pageSource == null)
                    {
                        throw new EPiServerException("This control must be placed on a page that implements IPageSource");
                    }
                }

                return _pageSource;
            }
        }

        private IFunctionSource FunctionSource
        {
            get
            {
                // The function data is loaded once a function link is known, using PageLink, which
                // defaults to the current page.
                if (_functionSource == null && !PageReference.IsNullOrEmpty(FunctionLink))
                {
                    _functionSource = ContentFunctionData.Load(PageLink, FunctionLink);
                }

                return _functionSource;
            }
        }

        private void SetupFunctionSource()
        {
            if (_functionSource != null)
            {
                return;
            }

            // Walks up from this control to the nearest ancestor that implements IFunctionSource.
            // Assigning FunctionLink also records it in ViewState and calls Clear.
            Control parent = this;

            while(parent.Parent != null)
            {
                parent = parent.Parent;
                _functionSource = parent as IFunctionSource;

                if (_functionSource != null)
                {
                    FunctionLink = _functionSource.ContentFunctionLink;

                    return;
                }
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
                Clear();
            }
        }

        public IList<XFormData> Statistics
        {
            get
            {
                // Postings are queried only when a page, a property name and a parsable form ID
                // are all available, filtered by the date range and the page's GUID.
                if (_statistics == null && !PageReference.IsNullOrEmpty(PageLink)
                    && PropertyName != null && FormDefinitionID != Guid.Empty)
                {
                    _statistics = XForm.CreateInstance(FormDefinitionID)
                        .GetPostedData(BeginDate, EndDate, PageLink.GetGuid());
                }

                if (_statistics == null)
                {
                    // An empty list is returned without being cached, so a later read tries the
                    // query again.
                    return new List<XFormData>();
                }

                return _statistics;
            }
        }

        /// <summary>
        /// Gets or sets the statistics type to display
        /// </summary>
        /// <value>The type of the statistics.</value>
        [Category("Information"), Bindable(true), DefaultValue("")]
        public string StatisticsType
        {
            get
            {
                if (ViewState[_statisticsType] != null)
                {
                    return (string)ViewState[_statisticsType];
                }

                // When nothing is stored, the display defaults to percentages.
                return StatisticsTypes.Percentage;
            }
            set
            {
                // Only the codes P and N are accepted; anything else throws.
                if (!StatisticsTypes.IsValid(value))
                {
                    throw new System.MemberAccessException("Invalid StatisticsType: " + value.ToString());
                }

                ViewState[_statisticsType] = value;
            }
        }

        /// <summary>
        /// A struct used only to hold the two statistics codes and to check a given value against
        /// them.
        /// </summary>
        private struct StatisticsTypes
        {
            public const string Percentage = "P";
            public const string Numbers = "N";

            /// <summary>
            /// Validates the input string against the constant strings
            /// </summary>
            /// <param name="type">The type to validate.</param>
            /// <returns></returns>
            public static bool IsValid(string type)
            {
                switch (type)
                {
                    case StatisticsTypes.Percentage:
                    case StatisticsTypes.Numbers:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
