namespace Galvinia.Extension.Schedule
{
	using System.Collections.Generic;
	using System.Globalization;
	using Galvinia.Extension.Controllers;
	using Galvinia.Extension.UI;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.PlugIn;

	[ScheduledPlugIn(DisplayName = "Reindexing composer pages", Description = "The job will reindex the content for all current Composer pages", LanguagePath = "/Galvinia/Plugin/Extension/ScheduleJobs/Indexing")]
	public class ExtensionIndexContent
	{
		private static int _pageCount;
		internal static bool IsRunning = false;

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public static string Execute()
		{
			string result = string.Empty;
			// This static flag stops a second run from starting while one is in progress. It is
			// not locked, and it is reset when the run ends, whether or not indexing succeeds.
			if (IsRunning)
			{
				result += Globalization.TranslateText("/Galvinia/Plugin/Extension/ScheduleJobs/Indexing/running", "en");
				return result;
			}
			IsRunning = true;
			try
			{
				PageData rootPage = DataFactory.Instance.GetPage(PageReference.StartPage);
				IndexPage(rootPage);
				result = string.Format(CultureInfo.InvariantCulture, Globalization.TranslateText("/Galvinia/Plugin/Extension/ScheduleJobs/Indexing/result", "en"), _pageCount);
			}
			finally
			{
				IsRunning = false;
				// The counter is static and shared across runs, so it is reset after the result string
				// has been built.
				_pageCount = 0;
			}
			return result;
		}

		private static void IndexPage(PageData page)
		{
			// GetDescendents returns the whole subtree below the start page, so one pass covers
			// every level without recursion. The start page itself is not included.
			IList<PageReference> children = DataFactory.Instance.GetDescendents(page.PageLink);
			foreach (PageReference child in children)
			{
				if (PageDataManager.IsExtensionPage(child))
				{
					LazyIndexer.IndexPage(child.ID);
					_pageCount++;
				}
			}
		}
	}
}
