using EPiServer.Core;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// A link to the page that holds a content function (block). It is a page reference, so it
    /// can be used wherever one is expected.
    /// </summary>
    public class ContentFunctionReference : PageReference
    {
        public ContentFunctionReference()
        {
        }

        public ContentFunctionReference(PageReference pageLink)
            : base(pageLink.ID, pageLink.WorkID, pageLink.RemoteSite)
        {
        }

        public ContentFunctionReference(int pageId)
            : base(pageId)
        {
        }

        public ContentFunctionReference(int pageId, int workId)
            : base(pageId, workId)
        {
        }

        /// <summary>
        /// Parses the same text as a page reference: "ID", "ID_WorkID" or "ID_WorkID_RemoteSite".
        /// </summary>
        public ContentFunctionReference(string complexReference)
            : this(PageReference.Parse(complexReference))
        {
        }
    }
}
