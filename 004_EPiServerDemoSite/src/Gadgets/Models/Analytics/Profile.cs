/*
 * Holds an analytics profile ID and display name for profile choices.
 */
using System.Web.Management;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class Profile
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
