/*
 * An analytics profile: its ID and display name.
 */
using System.Web;

namespace AnalyticsGadget.Models
{
    public class Profile
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
