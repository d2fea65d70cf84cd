/*
 * Describes an image for JSON output: its ID, image and view URLs, title, description, author,
 * owner ID and report state.
 */
namespace EPiServer.DemoSite.Services
{
    public class Image
    {
        public int ID { get; set; }
        public string Url { get; set; }
        public string ViewUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsReported { get; set; }
        public string ReportTitle { get; set; }
        public string AuthorName { get; set; }
        public int OwnerID { get; set; }
    }
}
