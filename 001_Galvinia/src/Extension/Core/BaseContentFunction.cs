using System;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using Galvinia.Extension.Common.Base;
using EPiServer.Core;
using EPiServer;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Content function with no content of its own. The message overload shows a friendly error in
    /// its place.
    /// </summary>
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
