/*
 * Extends SystemPageBase with a CurrentPage for ICurrentPage that only holds whatever PageData a
 * caller assigns; nothing here loads it, so it is null until set.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.UI;
using EPiServer.Web.PageExtensions;

namespace Galvinia.Extension.Core
{
	/// <summary>
	/// Headersida som Fabrikssid- och editsidorna har som basklass
	/// </summary>
	public class FactoryPageBase : SystemPageBase, ICurrentPage
	{
		private PageData _ExtensionPageData;

		#region Constructors

		public FactoryPageBase()
		{
		}

		#endregion

		#region Properties

		public PageData CurrentPage
		{
			get
			{
				return _ExtensionPageData;
			}
			set
			{
				_ExtensionPageData = value;
			}
		}

		
		#endregion

	}

}
