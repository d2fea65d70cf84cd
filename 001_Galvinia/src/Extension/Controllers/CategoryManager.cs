/*
 * Keeps a cached collection of extension category entries alongside three root category IDs. Each
 * entry is tied to an EPiServer category by ID and holds the function type and global function IDs
 * filed under that category. Reads go through the ExtensionCategories property, which serves the
 * collection from the EPiServer cache and falls back to the storage manager or an empty
 * collection. Methods that change the collection change that instance and then write it back
 * through SaveExtensionCategoryCollection. On the EPiServer side the categories form a tree of
 * hidden categories under a bracket-named template root, which private helpers find by name or
 * create. Moving or upgrading a subtree copies each category to a new node, points its entry at
 * the new ID and then deletes the originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.DataAbstraction;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.Controllers
{
    public class CategoryManager
    {
        public const string EXTENSION_ROOT_CATEGORY = "Extension Root Category";
        /// <summary>
        /// Names of the two hidden group categories under the template root. They are looked up by
        /// name; they are the only children moved when the extension root moves, and the only
        /// children the upgrade leaves in place.
        /// </summary>
        public const string EXTENSION_FUNCTION_CATEGORY = "[Composer Layout and Content Block Categories]";
        public const string EXTENSION_GLOBAL_CATEGORY = "[Composer Global Block Categories]";
        public const string CACHEKEY_EXTENSIONCATEGORY = "CategoryManager::ExtensionCategoryCollection";
        /// <summary>
        /// Name of the hidden category created directly under the EPiServer root; it parents the
        /// two group categories and is the default extension root.
        /// </summary>
        public const string EXTENSION_CATEGORY_NAME = "[Extension Category]";
        private static readonly Logger logger = new Logger(typeof(CategoryManager));

        /// <summary>
        /// Cache key that both the getter and the setter of ExtensionCategories use.
        /// </summary>
        private static string CACHE_KEY = "Extension:GlobalFunction:ExtensionCategories";
        /// <summary>
        /// Rebuilds the collection so it holds one entry per category returned by the stored root's
        /// GetList: existing entries are kept, unknown categories get empty entries, and entries
        /// whose categories are not in that list are dropped. For example, stored entries 5 and 9,
        /// with GetList yielding 5 and 7, leave entries 5 and 7. If the stored root no longer
        /// exists, an empty collection replaces the stored one, which loses every entry and root
        /// ID.
        /// </summary>
        public static void Initialize()
        {
            // Clearing the cache makes the next read load from storage, so the rebuild starts from
            // the saved state.
            CategoryManager.ExtensionCategories = null;
            var rootID = CategoryManager.ExtensionCategories.RootCategoryID;
            var rootCat = Category.Find(rootID);
            if (rootCat == null)
            {
                CategoryManager.ExtensionCategories = new ExtensionCategoryCollection();
                CategoryManager.SaveExtensionCategoryCollection();
                return;
            }
            var cats = rootCat.GetList() as CategoryCollection;
            var extCats = new ExtensionCategoryCollection();
            // The three root IDs carry over unchanged; only the entries are rebuilt.
            extCats.RootCategoryID = CategoryManager.ExtensionCategories.RootCategoryID;
            extCats.LayoutContentBlockRootCategoryID = CategoryManager.ExtensionCategories.LayoutContentBlockRootCategoryID;
            extCats.GlobalBlockRootCategoryID = CategoryManager.ExtensionCategories.GlobalBlockRootCategoryID;
            foreach (Category cat in cats)
            {
                var extCat = CategoryManager.ExtensionCategories.GetExtCategoryByID(cat.ID);
                if (extCat != null)
                {
                    extCats.Add(extCat);
                }
                else
                {
                    // A new entry starts with an empty description and no function type IDs, and
                    // carries its category's name, as entries loaded from storage do (an import
                    // finds the categories of its global blocks by name).
                    extCats.Add(new ExtensionCategory(cat.ID, string.Empty, new List<int>()) { Name = cat.Name });
                }
            }
            // The new instance must be cached before saving, because
            // SaveExtensionCategoryCollection writes whatever the getter returns.
            CategoryManager.ExtensionCategories = extCats;
            CategoryManager.SaveExtensionCategoryCollection();
            
        }

        /// <summary>
        /// Reads straight from storage without the cache; the getter calls it on a cache miss.
        /// </summary>
        public static ExtensionCategoryCollection LoadExtensionCategoryCollection()
        {
            return Common.GlobalSettings.CategoryStorageManager.Load();
        }

        /// <summary>
        /// The getter returns the cached collection. On a miss it loads from storage, substitutes
        /// an empty collection when storage has none, and caches the result, so it never returns
        /// null. The setter drops the cache entry and caches the new value unless that value is
        /// null; assigning null is how callers make the next read reload from storage.
        /// </summary>
        public static ExtensionCategoryCollection ExtensionCategories
        {
            get
            {
                var cats = EPiServer.CacheManager.Get(CACHE_KEY) as ExtensionCategoryCollection;
                if (cats == null)
                {
                    cats = LoadExtensionCategoryCollection();
                    if (cats == null)
                    {
                        cats = new ExtensionCategoryCollection();
                    }
                    EPiServer.CacheManager.Add(CACHE_KEY, cats);

                }
                return cats;
            }
            internal set {
                EPiServer.CacheManager.Remove(CACHE_KEY);
                if (value != null)
                    EPiServer.CacheManager.Add(CACHE_KEY, value);
            }
        }

        /// <summary>
        /// Finds the template root by name, or creates it as a hidden child of the EPiServer root
        /// and saves it so that it has an ID.
        /// </summary>
        private static Category GetTemplateRoot()
        {
            var templateRootCat = Category.Find(EXTENSION_CATEGORY_NAME);
            if (templateRootCat == null)
            {
                var templateRoot = new Category(EXTENSION_CATEGORY_NAME, "Extension Category")
                {
                    Parent = Category.GetRoot(),
                    Available = false
                };
                templateRoot.Save();
                templateRootCat = templateRoot;
            }
            return templateRootCat;
        }

        /// <summary>
        /// Same find-or-create for the layout and content block group, parented under the template
        /// root, which is itself created if needed.
        /// </summary>
        private static Category GetFunctionCategoryRoot()
        {
            var cat = Category.Find(EXTENSION_FUNCTION_CATEGORY);
            if (cat == null)
            {
                var templateRoot = GetTemplateRoot();
                var catRoot = new Category(EXTENSION_FUNCTION_CATEGORY, "Composer Layout and Content Block Categories")
                {
                    Parent = templateRoot,
                    Available = false
                };
                catRoot.Save();
                cat = catRoot;
            }
            return cat;
        }

        /// <summary>
        /// Global block counterpart of GetFunctionCategoryRoot.
        /// </summary>
        private static Category GetGlobalCategoryRoot()
        {
            var cat = Category.Find(EXTENSION_GLOBAL_CATEGORY);
            if (cat == null)
            {
                var templateRoot = GetTemplateRoot();
                var catRoot = new Category(EXTENSION_GLOBAL_CATEGORY, "Composer Global Block Categories")
                {
                    Parent = templateRoot,
                    Available = false
                };
                catRoot.Save();
                cat = catRoot;
            }
            return cat;

        }

        /// <summary>
        /// Writes the instance the getter returns, so a change is persisted only if it was made to
        /// that cached instance.
        /// </summary>
        public static void SaveExtensionCategoryCollection()
        {
            Common.GlobalSettings.CategoryStorageManager.Save(CategoryManager.ExtensionCategories);
        }

        /// <summary>
        /// Saves the EPiServer category first because the new entry is keyed by the ID that saving
        /// assigns. The description goes only to the EPiServer category; the entry's own
        /// description is empty.
        /// </summary>
        public static ExtensionCategory CreateExtensionCategory(string name, string description, Category epiParent)
        {
            var rootCat = new Category(name, description);
            rootCat.Parent = epiParent;
            rootCat.Available = false;
            rootCat.Save();

            var rootExtCat = new ExtensionCategory(rootCat.ID, string.Empty, new List<int>())
            {
                Name = name
            };

            ExtensionCategories.Add(rootExtCat);
            CategoryManager.SaveExtensionCategoryCollection();
            return rootExtCat;
        }

        /// <summary>
        /// Sets RootCategoryID to parent, or to the template root when parent is null. The cache is
        /// cleared first so the change lands on freshly loaded stored state, which is then saved.
        /// </summary>
        public static void CreateExtensionCategoryRoot(Category parent)
        {
            if (parent == null)
            {
                parent = GetTemplateRoot();
            }

            CategoryManager.ExtensionCategories = null;
            CategoryManager.ExtensionCategories.RootCategoryID = parent.ID;
            CategoryManager.SaveExtensionCategoryCollection();
        }

        /// <summary>
        /// Same pattern for the layout and content block root; a null parent means the named group
        /// category.
        /// </summary>
        public static void CreateFunctionCategoryRoot(Category parent)
        {
            if (parent == null)
            {
                parent = GetFunctionCategoryRoot();
            }
            CategoryManager.ExtensionCategories = null;
            CategoryManager.ExtensionCategories.LayoutContentBlockRootCategoryID = parent.ID;
            CategoryManager.SaveExtensionCategoryCollection();

        }

        /// <summary>
        /// Same pattern for the global block root.
        /// </summary>
        public static void CreateGlobalCategoryRoot(Category parent)
        {
            if (parent == null)
            {
                parent = GetGlobalCategoryRoot();
            }

            CategoryManager.ExtensionCategories = null;
            CategoryManager.ExtensionCategories.GlobalBlockRootCategoryID = parent.ID;
            CategoryManager.SaveExtensionCategoryCollection();
        }

        public static ExtensionCategory GetExtensionCategoryByID(int categoryID)
        {
            return CategoryManager.ExtensionCategories.GetExtCategoryByID(categoryID);
        }

        /// <summary>
        /// Copies the children of sourceCat, recursively, into new hidden categories under descCat.
        /// The originals are deleted only after the loop, because deleting them inside the foreach
        /// would change the collection being enumerated.
        /// </summary>
        private static void MoveCategoryRecursive(Category sourceCat, Category descCat)
        {
            var deleteNodes = new List<Category>();
            foreach (Category cat in sourceCat.Categories)
            {
                // At the extension root only the two group categories move, and the root's other
                // children stay. Deeper levels move everything, since their sourceCat is no longer
                // the root.
                if (sourceCat.ID == ExtensionCategories.RootCategoryID && cat.Name != CategoryManager.EXTENSION_FUNCTION_CATEGORY && cat.Name != CategoryManager.EXTENSION_GLOBAL_CATEGORY)
                    continue;

                var node = new Category(cat.Name, cat.Description);
                node.Available = false;
                node.Parent = descCat;
                node.Save();
                var extCat = CategoryManager.ExtensionCategories.GetExtCategoryByID(cat.ID)
                                            ?? new ExtensionCategory(node.ID, string.Empty, new List<int>());
                // Changing the entry's ID in place keeps its function type and global function IDs
                // attached to the copy.
                extCat.ID = node.ID;

                deleteNodes.Add(cat);

                // Recursing before the deletes means each child's own children are copied and
                // deleted first; this call's loop then deletes the child itself.
                MoveCategoryRecursive(cat, node);
            }
            deleteNodes.ForEach(c => c.Delete());
        }

        /// <summary>
        /// Mirrors MoveCategoryRecursive with two differences: the two group categories are skipped
        /// at every level, and each copy keeps its original Available flag instead of being hidden.
        /// </summary>
        private static void UpgradeCategoryRecursive(Category sourceCat, Category descCat)
        {
            var deleteNodes = new List<Category>();
            foreach (Category cat in sourceCat.Categories)
            {
                if (cat.Name == CategoryManager.EXTENSION_FUNCTION_CATEGORY
                    || cat.Name == CategoryManager.EXTENSION_GLOBAL_CATEGORY)
                    continue;

                var node = new Category(cat.Name, cat.Description)
                {
                    Available = cat.Available,
                    Parent = descCat
                };
                node.Save();

                var extCat = CategoryManager.ExtensionCategories.GetExtCategoryByID(cat.ID)
                                            ?? new ExtensionCategory(node.ID, string.Empty, new List<int>());

                extCat.ID = node.ID;

                deleteNodes.Add(cat);

                UpgradeCategoryRecursive(cat, node);
            }
            deleteNodes.ForEach(c => c.Delete());
        }

        /// <summary>
        /// Moves the extension root's other children under the layout and content block root, and
        /// saves the entry IDs that were changed along the way. Both getters may create missing
        /// roots first. Nothing happens if either root is missing or both are the same category,
        /// which would otherwise copy the root's children back under itself.
        /// </summary>
        internal static void UpgradeCategorySection()
        {
            var rootCat = CategoryManager.GetRootExtensionCategory();
            var functionRoot = CategoryManager.GetFunctionBlockRootCategory();
            if (rootCat == null || functionRoot == null || rootCat.ID == functionRoot.ID)
                return;
            UpgradeCategoryRecursive(rootCat,functionRoot);
            CategoryManager.SaveExtensionCategoryCollection();
        }

        /// <summary>
        /// Moves the group categories under newRoot and records newRoot as the extension root. A
        /// null newRoot, or one equal to the current root, changes nothing.
        /// </summary>
        public static void MoveRootExtension(Category newRoot)
        {
            if (newRoot == null)
                return;
            // When the stored root ID no longer exists there is nothing to move, and the new
            // root is simply stored.
            var currentRoot = Category.Find(CategoryManager.ExtensionCategories.RootCategoryID);

            if (currentRoot != null && currentRoot.ID == newRoot.ID)
                return;

            if (currentRoot != null)
                MoveCategoryRecursive(currentRoot, newRoot);
            CategoryManager.ExtensionCategories.RootCategoryID = newRoot.ID;
            CategoryManager.SaveExtensionCategoryCollection();
        }

        /// <summary>
        /// Returns the function types filed under the category, sorted by SortOrder, and removes
        /// IDs whose page type no longer loads. The loop runs backwards so that a removal doesn't
        /// shift unvisited IDs. With IDs [3, 8, 12] where 8 fails to load, 12 and 3 are returned, 8
        /// is removed, and one save follows. An unknown category ID yields an empty list and no
        /// save.
        /// </summary>
        public static IList<ContentFunctionType> ListContentFunctionTypesInCategory(int categoryID)
        {
            var domainTypes = new List<ContentFunctionType>();
            var category = CategoryManager.ExtensionCategories.GetExtCategoryByID(categoryID);
            bool removed = false;
            if (category != null)
            {
                for (int i = category.FunctionTypeIDs.Count - 1; i >= 0; i--)
                {
                    var pageType = PageType.Load(category.FunctionTypeIDs[i]);
                    if (pageType != null)
                    {
                        var domainType = new ContentFunctionType(pageType);
                        domainTypes.Add(domainType);
                    }
                    else
                    {
                        category.Remove(category.FunctionTypeIDs[i]);
                        removed = true;
                    }
                }
                if (removed)
                {
                    CategoryManager.SaveExtensionCategoryCollection();
                }
            }

            return domainTypes.OrderBy(type => type.SortOrder).ToList();
        }

        /// <summary>
        /// Works like ListContentFunctionTypesInCategory, for global functions. An ID is kept only
        /// if it matches the positive link ID of a currently available global function; any other
        /// ID is removed from the category and saved. Results are sorted by global function name.
        /// </summary>
        public static IList<ContentFunctionData> ListGlobalFunctionInCategory(int categoryID)
        {
            var globalFunctions = GlobalFunctionManager.ListAvailableGlobalFunctions();
            var globalFunctionsFinal = new List<ContentFunctionData>();
            var cat = CategoryManager.ExtensionCategories.GetExtCategoryByID(categoryID);
            bool removed = false;
            if (cat != null)
            {
                for (int i = cat.GlobalFunctionIDs.Count - 1; i >= 0; i--)
                {
                    var globalFunction = globalFunctions.FirstOrDefault(gf => gf.ContentFunctionLink.ID == cat.GlobalFunctionIDs[i]);
                    if (globalFunction != null && globalFunction.ContentFunctionLink.ID > 0)
                    {
                        globalFunctionsFinal.Add(globalFunction);
                    }
                    else
                    {
                        cat.Remove(cat.GlobalFunctionIDs[i]);
                        removed = true;
                    }
                }
                if (removed)
                {
                    CategoryManager.SaveExtensionCategoryCollection();
                }
            }
            return globalFunctionsFinal.OrderBy(gf => gf.GlobalFunction.Name).ToList();
        }

        /// <summary>
        /// Returns the content function types that no entry lists.
        /// </summary>
        public static IList<ContentFunctionType> ListUncategorizedContentFunctionTypes()
        {
            var domainTypes = ContentFunctionTypeManager.List();
            return domainTypes.Where(cfType => !CategoryManager.ExtensionCategories.IsFunctionCategorized(cfType.FunctionTypeID)).ToList();
        }

        /// <summary>
        /// Returns the available global functions that no entry lists, matched on their content
        /// function link ID.
        /// </summary>
        public static IList<ContentFunctionData> ListUncategorizedGlobalFunctions()
        {
            var globalFunctions = GlobalFunctionManager.ListAvailableGlobalFunctions();
            return globalFunctions.Where(gf => !CategoryManager.ExtensionCategories.IsGlobalFunctionCategorized(gf.ContentFunctionLink.ID)).ToList();
        }

        public static List<int> ListCategoriesContainsFunctionType(int functionTypeID)
        {
            return CategoryManager.ExtensionCategories.ListCategoriesContainsFunctionType(functionTypeID);
        }

        public static List<int> ListCategoriesContainsGlobalFunction(int globalFunctionID)
        {
            return CategoryManager.ExtensionCategories.ListCategoriesContainsGlobalFunction(globalFunctionID);
        }

        /// <summary>
        /// Repairs a missing extension root before returning it. The template root becomes the
        /// extension root, and the function and global root IDs are reset to the named group
        /// categories, each created if missing. Each Create call reloads from storage and saves, so
        /// the repair saves three times.
        /// </summary>
        public static Category GetRootExtensionCategory()
        {
            var rootCat = Category.Find(CategoryManager.ExtensionCategories.RootCategoryID);
            if (rootCat == null)
            {
                var templateRoot = GetTemplateRoot();
                CategoryManager.CreateExtensionCategoryRoot(templateRoot);
                CategoryManager.CreateFunctionCategoryRoot(GetFunctionCategoryRoot());
                CategoryManager.CreateGlobalCategoryRoot(GetGlobalCategoryRoot());
            }
            return Category.Find(CategoryManager.ExtensionCategories.RootCategoryID);
        }

        /// <summary>
        /// When the stored global block root ID no longer resolves, it is reset to the named global
        /// group category; the second Find then looks up the updated ID.
        /// </summary>
        public static Category GetGlobalBlockRootCategory()
        {
            var cat = Category.Find(CategoryManager.ExtensionCategories.GlobalBlockRootCategoryID);
            if(cat == null)
            {
                CategoryManager.CreateGlobalCategoryRoot(GetGlobalCategoryRoot());
            }
            return Category.Find(CategoryManager.ExtensionCategories.GlobalBlockRootCategoryID);
        }

        /// <summary>
        /// Same repair as GetGlobalBlockRootCategory, for the layout and content block root.
        /// </summary>
        public static Category GetFunctionBlockRootCategory()
        {
            var cat = Category.Find(CategoryManager.ExtensionCategories.LayoutContentBlockRootCategoryID);
            if(cat == null)
            {
                CategoryManager.CreateFunctionCategoryRoot(GetFunctionCategoryRoot());
            }
            return Category.Find(CategoryManager.ExtensionCategories.LayoutContentBlockRootCategoryID);
        }

        /// <summary>
        /// Both removals delegate to the collection and save at once.
        /// </summary>
        public static void RemoveFunctionType(int functionTypeID)
        {
            CategoryManager.ExtensionCategories.RemoveAll(functionTypeID);
            CategoryManager.SaveExtensionCategoryCollection();
        }

        public static void RemoveGlobalFunction(int globalFunctionID)
        {
            CategoryManager.ExtensionCategories.RemoveAllFromGlobalFunction(globalFunctionID);
            CategoryManager.SaveExtensionCategoryCollection();
        }        

        /// <summary>
        /// Both adds pass the category ID first, the reverse of this method's parameter order, and
        /// then save.
        /// </summary>
        public static void AddFunctionTypeToCategory(int functionTypeID, int categoryID)
        {
            CategoryManager.ExtensionCategories.Add(categoryID, functionTypeID);
            CategoryManager.SaveExtensionCategoryCollection();
        }

        public static void AddGlobalFunctionToCategory(int globalFunctionID, int categoryID)
        {
            CategoryManager.ExtensionCategories.AddGlobalFunction(categoryID, globalFunctionID);
            CategoryManager.SaveExtensionCategoryCollection();
        }

        /// <summary>
        /// Membership checks read the cached collection and never save.
        /// </summary>
        public static bool ContainsFunctionTypeInCategory(int functionTypeID, int categoryID)
        {
            return CategoryManager.ExtensionCategories.Contains(categoryID, functionTypeID);
        }

        public static bool ContainsGlobalFunctionInCategory(int globalFunctionID, int categoryID)
        {
            return CategoryManager.ExtensionCategories.ContainsGlobalFunction(categoryID, globalFunctionID);
        }

        /// <summary>
        /// Returns the layout and content block root's GetList with every Available category
        /// removed, which leaves only hidden ones; a missing root gives an empty collection. The
        /// loop runs backwards so that RemoveAt doesn't skip the item after each removed one.
        /// </summary>
        public static CategoryCollection GetListExtensionCategory()
        {
            var functionBlockCategory = GetFunctionBlockRootCategory();
            if(functionBlockCategory == null) return new CategoryCollection();
            var cats = (CategoryCollection)functionBlockCategory.GetList();
            for (int i = cats.Count - 1; i >= 0; i--)
            {
                if (cats[i].Available)
                    cats.RemoveAt(i);
            }

            return cats;
        }

        /// <summary>
        /// Global block counterpart of GetListExtensionCategory, with the same filter.
        /// </summary>
        public static CategoryCollection GetListGlobalFunctionCategory()
        {
            var globalBlockCategory = GetGlobalBlockRootCategory();
            if(globalBlockCategory == null) return new CategoryCollection();
            var cats = (CategoryCollection)globalBlockCategory.GetList();
            for (int i = cats.Count - 1; i >= 0; i--)
            {
                if (cats[i].Available)
                    cats.RemoveAt(i);
            }

            return cats;
        }
    }
}
