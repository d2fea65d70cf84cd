/*
 * Reads and writes the extension category collection kept in the specialized common data of the
 * start page, using PageDataManager for both load and save.
 */
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer.Core;

namespace Galvinia.Extension.Common
{
    class CategoryStorage : ICategoryStorage
    {
        private static readonly Logger logger = new Logger(typeof(CategoryStorage));

        #region ICategoryStorage Members

        public ExtensionCategoryCollection Load()
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                foreach (var category in data.ExtensionCategoryCollection.Categories)
                {
                    // Load is called on every category before the collection is returned, so the
                    // caller gets the same collection instance that is held by the common data.
                    category.Load();
                }

                return data.ExtensionCategoryCollection;
            }
            else
            {
                logger.Error("Error when loading Extension Category");

                // When no common data exists, the failure is only logged and this branch returns
                // an empty collection instead of null.
                return new ExtensionCategoryCollection();
            }
        }

        public void Save(ExtensionCategoryCollection categories)
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                // The whole stored collection is replaced, not merged; when no common data exists,
                // nothing is saved and only an error is logged.
                data.ExtensionCategoryCollection = categories;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);
            }
            else
            {
                logger.Error("Error when saving Extension Category");
            }
        }

        #endregion
    }
}
