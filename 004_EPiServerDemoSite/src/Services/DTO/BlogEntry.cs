/*
 * Serializable blog-entry record that carries the posted date both as display text and as a
 * DateTime, plus the report status and the author's full name.
 */
using System;
using System.ServiceModel;

namespace EPiServer.DemoSite.Services.DTO
{
    public class BlogEntry : IJsonizableObject
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string PostedDate { get; set; }
        public DateTime PostedDateObject { get; set; }
        public bool IsReported { get; set; }
        public string ReportTitle { get; set; }
        public string AuthorFullName { get; set; }
        public string HtmlContent { get; set; }
    }
}
