/*
 * Response envelope for blog operations: a success flag, a message that either describes the
 * entries or explains an error, and the entries themselves.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace EPiServer.DemoSite.Services.DTO
{
    public class BlogServiceResult : IMessage, IJsonizableObject
    {
        /// <summary>
        /// Checks whether the attempt to get items was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Descriptive message to give detail on the blogs or
        /// inform of error
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Collection of blog entries
        /// </summary>
        public IEnumerable<BlogEntry> Items { get; set; }
    }
}
