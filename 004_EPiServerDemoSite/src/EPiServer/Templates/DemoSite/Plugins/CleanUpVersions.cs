/*
 * Scheduled job that deletes every version not in Published status, first for the start page and
 * then recursively for all its descendants through CleanUpChildren; the returned string is the
 * job's status text.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace EPiServer.Templates.DemoSite.Plugins
{
    [ScheduledPlugIn(DisplayName = "Clean Up Older versions")]
    public class CleanUpVersions
    {
		public static string Execute()
        {
			foreach (PageVersion version in EPiServer.DataAbstraction.PageVersion.List(PageReference.StartPage))
			 {
				 if (version.Status != VersionStatus.Published)
				{
                     EPiServer.DataFactory.Instance.DeleteVersion(version.ID);
				 }
			 }

			CleanUpChildren(PageReference.StartPage);

            return "Success";
        }

		public static void CleanUpChildren(PageReference pf)
		{
			foreach (PageData pageData in DataFactory.Instance.GetChildren(pf))
			{
				// The recursion runs before this child's own versions are handled, so each subtree
				// is cleaned bottom-up.
				CleanUpChildren(pageData.PageLink);
				foreach (PageVersion version in EPiServer.DataAbstraction.PageVersion.List(pageData.PageLink))
				{
					if (version.Status != VersionStatus.Published)
					{
						EPiServer.DataFactory.Instance.DeleteVersion(version.ID);
					}
				}
			}
		}
    }
}
