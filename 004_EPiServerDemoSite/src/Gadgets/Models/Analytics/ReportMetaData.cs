/*
 * Lists the profiles and timespan names offered alongside a report.
 */
using System.Collections.Generic;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class ReportMetaData
    {
        public List<Profile> Profiles { get; set; }
        public string[] Timespans { get; set; }
    }
}
