using System.Collections.Specialized;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using Galvinia.Providers;

namespace Galvinia.Extension.Common
{
	/// <summary>
	/// IExtensionStorage implementation for loading/inserting data from the EPiServer page database
	/// 
	/// Designed to easily add alternative methods of storing data from the extension at runtime without recompilation.
	/// </summary>
	public class PageDataStorage : ProviderBase, IExtensionStorage
	{
	    #region Fields

        /// <summary>
        /// A single logger is shared by every provider instance.
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(PageDataStorage));
        private string name = "PageDataStorage";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PageDataStorage() : base()
        {
        }

        #endregion

        #region ProviderBase members
        /// <summary>
        /// Provider initialization method
        /// </summary>
        /// <param name="name">Provider name</param>
        /// <param name="configValue">Declared but unused at the moment</param>
        public override void Initialize(string name, NameValueCollection configValue)
        {
            // The configured provider name replaces the default "PageDataStorage". The
            // configuration values are ignored.
            this.name = name;
            //NOP
        }

        /// <summary>
        /// Gets the name of the current provider
        /// </summary>
        public override string ProviderName
        {
            get { return this.name; }
        }

        #endregion

        #region IExtensionStorage Members
        /// <summary>
        /// Loads the extension page data from a pagereference
        /// </summary>
        /// <param name="pageReference">Pagereference that holds the extension data</param>
        /// <returns></returns>
        public SpecializedExtensionPageData Load(PageReference pageReference)
		{
			// Concatenating a null reference with a string does not throw, so logging here is fine
			// before the null check below.
			logger.Debug("Loading SpecializedExtensionPageData from page id=" + pageReference);

			PageData pageData = null;

			//Get the page for reference
            if (PageReference.IsNullOrEmpty(pageReference))
			{
                // A null or empty reference gives a new instance rather than the shared Empty
                // object. Callers comparing against Empty will not treat the two the same way.
                return new SpecializedExtensionPageData();
			}

			try
			{
				// Only PageNotFoundException is caught. Any other failure from GetPage goes up to
				// the caller.
				pageData = DataFactory.Instance.GetPage(pageReference);
			}
			catch (PageNotFoundException)
			{
				logger.Error("Could not load SpecializedExtensionPageData from page id=" + pageReference);
				return SpecializedExtensionPageData.Empty;
			}

			SpecializedExtensionPageData specializedPageData = null;

			// Get the extension page property from the page
            if (pageData != null && pageData.Property["ExtensionPageProperty"] != null && pageData.Property["ExtensionPageProperty"].Value != null)
            {
                // If the stored value is not a string, the cast gives null and that null is passed
                // to the deserializer.
                string dataFromPage = pageData["ExtensionPageProperty"] as string;
                logger.Debug("Value loaded SpecializedExtensionPageData" + dataFromPage);

                specializedPageData = Serializer.Deserialize<SpecializedExtensionPageData>(dataFromPage);
            }

			// Both a missing property and a failed deserialization end here. The caller receives
			// Empty, never null.
			if (specializedPageData == null)
			{
				logger.Warn("Could not load SpecializedExtensionPageData from page id=" + pageReference);
				return SpecializedExtensionPageData.Empty;
			}
			else
			{
				return specializedPageData;
			}
		}

        /// <summary>
        /// Saves a extension pagedata
        /// </summary>
        /// <param name="pageReference">Pagereference of where the data will be saved</param>
        /// <param name="data">The extension page data</param>
        /// <param name="saveAction">The EPiserver save action</param>
        /// <returns>A new saved page version or previously saved page version</returns>
		public PageReference Save(PageReference pageReference, SpecializedExtensionPageData data, SaveAction saveAction)
		{
			//Save the configuration to the page
			PageData pageData = DataFactory.Instance.GetPage(pageReference);

			// When GetPage returns null, no clone is made and null is passed on to
			// GetExtensionPageProperty.
			if (pageData != null)
			{
				//Work on a writable clone of the page
				pageData = (PageData)pageData.CreateWritableClone();
			}

			// The property is looked up on the clone so that setting its value changes the page
			// being saved.
			ExtensionPageProperty extensionPageProperty = PageDataManager.GetExtensionPageProperty(pageData);

            if (extensionPageProperty != null)
            {
                extensionPageProperty.Value = data.Serialize();
                // AccessLevel.NoAccess is passed as the required access level, so the save does
                // not check the current user's rights on the page. The reference returned points
                // to the version that was saved.
                return DataFactory.Instance.Save(pageData, saveAction, AccessLevel.NoAccess);
            }
            // If the page has no extension property, nothing is saved and the reference passed in
            // is returned unchanged.
            return pageReference;
		}


	    #endregion 
	}
}
