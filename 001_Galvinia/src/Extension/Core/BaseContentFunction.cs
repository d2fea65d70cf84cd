using System;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using EPiServer.Core;
using EPiServer;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Content function with no content of its own. The message overload shows a friendly error in
    /// its place.
    /// </summary>
    /// <summary>
    /// The base of every block's user control. The extension hands it the block's data, the page
    /// it is shown on and the view mode before it renders; its ExtensionContentArea controls are
    /// the content areas that can hold other blocks.
    /// </summary>
    public class BaseContentFunction : UserControl, IFunctionSource, IPageSource
    {
        private static readonly Logger logger = new Logger(typeof(BaseContentFunction));
        private string _message;
        private ExtensionGeneric.MessageType _messageType;
        private bool _messageOnly;

        public ContentFunctionData ContentFunctionData { get; set; }

        public ContentFunctionReference ContentFunctionLink
        {
            get { return ContentFunctionData == null ? null : ContentFunctionData.ContentFunctionLink; }
            set { ContentFunctionData.ContentFunctionLink = value; }
        }

        /// <summary>
        /// The page that the block is shown on.
        /// </summary>
        public PageData CurrentPage { get; set; }

        /// <summary>
        /// The host's controls inside the block (a form, whose postings are kept under the page
        /// that holds it) see the block's own page.
        /// </summary>
        PageData IPageSource.CurrentPage
        {
            get { return ContentFunctionData == null ? CurrentPage : ContentFunctionData.FunctionPageData; }
        }

        PageDataCollection IPageSource.GetChildren(PageReference pageLink) { return DataFactory.Instance.GetChildren(pageLink); }

        PageData IPageSource.GetPage(PageReference pageLink) { return DataFactory.Instance.GetPage(pageLink); }

        public ExtensionGeneric.ViewMode ViewMode { get; set; }

        public bool IsEditMode
        {
            get { return ViewMode == ExtensionGeneric.ViewMode.ExtensionEditMode || ViewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode; }
        }

        /// <summary>
        /// The position of the block in its content area.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The content areas of this block, not those of the blocks inside them.
        /// </summary>
        public ContentAreaCollection GetAvailableContentAreas()
        {
            var areas = new ContentAreaCollection();
            AddContentAreas(this, areas);
            return areas;
        }

        private static void AddContentAreas(Control parent, ContentAreaCollection areas)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is Galvinia.Extension.UI.WebControls.ExtensionContentArea)
                {
                    areas.Add((Galvinia.Extension.UI.WebControls.ExtensionContentArea)child);
                }
                else if (!(child is BaseContentFunction))
                {
                    AddContentAreas(child, areas);
                }
            }
        }

        /// <summary>
        /// Shows the message in place of the block's content.
        /// </summary>
        public void ShowFriendlyErrorMessage(string message)
        {
            SetMessage(message, ExtensionGeneric.MessageType.Error);
            _messageOnly = true;
        }

        /// <summary>
        /// Shows the message above the block's content.
        /// </summary>
        public void SetMessage(string message, ExtensionGeneric.MessageType messageType)
        {
            _message = message;
            _messageType = messageType;
        }

        public string Translate(string key)
        {
            return EPiServer.Core.LanguageManager.Instance.Translate(key);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(_message))
            {
                writer.Write("<div class=\"extension-message extension-{0}\">{1}</div>", _messageType.ToString().ToLowerInvariant(), HttpUtility.HtmlEncode(_message));
            }
            if (!_messageOnly)
            {
                base.Render(writer);
            }
        }

        /// <summary>
        /// Logs the error; true when the error handling level lets it be handled here, false when
        /// the caller is to throw it on.
        /// </summary>
        public static bool CommonErrorHandler(Type sender, string friendlyErrorMessage, Exception ex)
        {
            new Logger(sender ?? typeof(BaseContentFunction)).Error(friendlyErrorMessage, ex);
            return Galvinia.Extension.Common.GlobalSettings.ErrorHandlingLevelSetting != ExtensionGeneric.ErrorHandlingLevel.AlwaysShow;
        }

        /// <summary>
        /// As CommonErrorHandler; a block that handles the error shows the friendly message in
        /// place of its content, or nothing when the level is to write the log only.
        /// </summary>
        public static bool CommonFunctionErrorHandler(Control sender, string friendlyErrorMessage, Exception ex)
        {
            bool handled = CommonErrorHandler(sender == null ? typeof(BaseContentFunction) : sender.GetType(), friendlyErrorMessage, ex);
            var function = sender as BaseContentFunction;
            if (handled && function != null)
            {
                function.ShowFriendlyErrorMessage(Galvinia.Extension.Common.GlobalSettings.ErrorHandlingLevelSetting == ExtensionGeneric.ErrorHandlingLevel.ShowFriendly ? friendlyErrorMessage : null);
            }
            return handled;
        }
    }

    public class EmptyContentFunction : BaseContentFunction
    {
        public EmptyContentFunction() { }
        public EmptyContentFunction(string message)
        {
            ShowFriendlyErrorMessage(message);
        }
    }

    /// <summary>
    /// The purpose of this class is to avoid attempts to story complex types and lazy data. 
    /// It merely holds references to pages so that the object can be rehydrated.
    /// </summary>
    [Serializable()]
    [XmlRoot(ElementName = "PageLink")]
    public class ContainerPageLink
    {
        private static readonly Logger logger = new Logger(typeof(ContainerPageLink));

        public ContainerPageLink()
        {

        }

        /// <summary>
        /// Takes only the ID, work ID and remote site from the reference, so the result serializes
        /// as plain XML attributes and can later be turned back into a PageReference.
        /// </summary>
        public ContainerPageLink(PageReference pageLink,Guid guid)
        {
            _pageId = pageLink.ID;
            _workPageId = pageLink.WorkID;
            _guid = guid;
            // A null remote site is stored as an empty string, so a null from the reference never
            // reaches the remoteSite attribute.
            _removeSite = string.IsNullOrEmpty(pageLink.RemoteSite) ? string.Empty : pageLink.RemoteSite;
        }

        private int _pageId;
        private int _workPageId;
        private Guid _guid;
        private string _removeSite;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute(AttributeName = "guid")]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Gets or sets the page ID.
        /// </summary>
        /// <value>The page ID.</value>
        [XmlAttribute(AttributeName = "pid")]
        public int PageID
        {
            get { return _pageId; }
            set { _pageId = value; }
        }

        /// <summary>
        /// Gets or sets the work page ID.
        /// </summary>
        /// <value>The work page ID.</value>
        [XmlAttribute(AttributeName = "wid")]
        public int WorkPageID
        {
            get { return _workPageId; }
            set { _workPageId = value; }
        }

        /// <summary>
        /// Gets or sets the remote site.
        /// </summary>
        /// <value>The remote site.</value>
        [XmlAttribute(AttributeName = "remoteSite")]
        public string RemoteSite
        {
            get { return _removeSite; }
            set { _removeSite = value; }
        }
    }
}
