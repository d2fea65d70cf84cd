/*
 * Exports a content function type and recreates it on another site. Load gathers the function
 * type, its page type name, access groups and category names from a type ID, and Export serializes
 * that state. Import runs on a deserialized instance. It validates the data, then creates a new
 * page type with its properties, category links and access rights, and clears caches. Each step
 * writes a translated message to StatusLog and the logger, and Import returns false at the first
 * failed check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Xml.Serialization;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Common;
using Galvinia.Extension.UI;


namespace EPiServer.Composer.Install
{
    [Serializable()]
    [XmlRoot(Namespace = "", ElementName = "FunctionTypeDefinition")]
    public class FunctionTypeDefinition:DefinitionBase, IDeployable
    {
        #region Constants
        /// <summary>
        /// Resource key prefix; TranslateText appends a key such as "BeginImport" to it.
        /// </summary>
        private const string TranslateTextPrefix = "/Galvinia/Plugin/Extension/UI/Admin/Install/Messages/";
        #endregion

        #region Private fields

        private int _functionTypeId;
        /// <summary>
        /// Categories are carried by name, so Import can match them against the target site's
        /// categories, whose IDs may differ.
        /// </summary>
        private List<Category> _categories;
        private AccessFunctionType _accessRights;
        private RuleContentAreaCollection _rules;
        private ContentFunctionType _functionType;
        private string _exportedTypeName;

        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        static readonly Logger logger = new Logger(typeof(FunctionTypeDefinition));

        #endregion 

        #region Properties

        [XmlIgnore()]
        public int FunctionTypeId
        {
            get
            {
                return _functionTypeId;
            }
            set
            {
                _functionTypeId = value;
            }
        }

        public ContentFunctionType FunctionType
        {
            get
            {
                return _functionType;
            }
            set
            {
                _functionType = value;
            }
        }

        public string ExportedTypeName
        {
            get
            {
                // When no name was set or deserialized, this falls back to the loaded page type's
                // name, which requires FunctionType to be non-null.
                if (string.IsNullOrEmpty(_exportedTypeName))
                {
                    _exportedTypeName = _functionType.PageType.Name;
                }                
                return _exportedTypeName;
            }
            set
            {
                _exportedTypeName = value;
            }
        }

        public AccessFunctionType AccessRights
        {
            get
            {
                return _accessRights;
            }
            set
            {
                _accessRights = value;
            }
        }        

        public List<Category> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                _categories = value;
            }
        }

        [XmlIgnore()]
        public RuleContentAreaCollection Rules
        {
            get
            {
                return _rules;
            }
            set
            {
                _rules = value;
            }
        }

        #endregion

        #region Methods

        public FunctionTypeDefinition()
        {
            
        }

        public FunctionTypeDefinition(int typeId)
            : base(typeId)
        {
            
        }

        /// <summary>
        /// Fills every exported field from the site's stores for the given function type ID.
        /// </summary>
        public override void Load(int typeId)
        {
            _functionTypeId = typeId;
            _functionType = ContentFunctionType.Load(_functionTypeId);
            ExportedTypeName = _functionType.PageType.Name;
            _accessRights = ManageAccessHandler.GetAccessFunctionType(_functionTypeId);
            _categories = new List<Category>();
            // The list holds category IDs; IDs that Category.Find can't resolve are skipped, so
            // they drop out of the export.
            var categories = CategoryManager.ListCategoriesContainsFunctionType(_functionTypeId);
            foreach (var categoryId in categories)
            {
                var category = EPiServer.DataAbstraction.Category.Find(categoryId);
                if (category != null) 
                    _categories.Add(new Category(category.Name));                
            }
        }

        #endregion

        #region Import

        public bool Import()
        {
            var statusMessage = TranslateText("BeginImport");
            // A package whose XML had no FunctionType element leaves this null.
            if (FunctionType == null)
            {
                statusMessage = TranslateText("FunctionTypeNull");
                logger.Error(statusMessage);
                StatusLog.Add(statusMessage);
                return false;
            }
            // Logs the file path as it came in the package, before it is replaced on the next
            // line.
            statusMessage = string.Format("{0}: {1}. {2}: {3}", TranslateText("FunctionTypeName"), ExportedTypeName, TranslateText("Path"),FunctionType.FileName);
            logger.Info(statusMessage);
            StatusLog.Add(statusMessage);
            // From here on, the control check and the created type both use ExportedFileName.
            FunctionType.FileName = FunctionType.ExportedFileName;
            // Loads the user control through a throwaway Page; an `as` cast gives null when the
            // control is not a BaseContentFunction.
            var controlTest = new Page().LoadControl(FunctionType.FileName) as BaseContentFunction;
            if (controlTest == null)
            {
                statusMessage = string.Format("{0} {1}. {2}", TranslateText("InvalidData"), FunctionType.FileName,TranslateText("ImportingFailed"));
                logger.Error(statusMessage);
                StatusLog.Add(statusMessage);
                return false;
            }
            // Stops when a page type already exists under the system name derived from
            // ExportedTypeName, so an existing function type is never overwritten.
            var pageType = EPiServer.DataAbstraction.PageType.Load(ContentFunctionTypeManager.SystemFunctionName(ExportedTypeName));
            if (pageType != null)
            {
                statusMessage = string.Format(TranslateText("FunctionNameExisted"), ExportedTypeName);
                logger.Error(statusMessage);
                StatusLog.Add(statusMessage);
                return false;
            }
            // Every property type name is checked against the target site's page definition types
            // before anything is created, so a rejected package leaves no new type behind.
            foreach (var property in FunctionType.Properties)
            {
                if (!Utils.PageDefinitionTypes.Any(p => p.Name == property.PageDefinitionType))
                {
                    statusMessage = string.Format("{0} {1}. {2}", TranslateText("InvalidData"), property.PageDefinitionType, TranslateText("ImportingFailed"));
                    logger.Error(statusMessage);
                    StatusLog.Add(statusMessage);
                    return false;
                }
            }
            var contentAreas = FunctionType.GetAvailableContentAreas();
            #region Create new function type

            logger.Info("Create page type");
            var newPageType = ContentFunctionTypeManager.Create(this.ExportedTypeName, this.FunctionType.Description,
                                                                this.FunctionType.FileName, this.FunctionType.SortOrder,
                                                                contentAreas);
            // A failed Create returns false before newPageType is used.
            if (newPageType == null)
            {
                logger.Error("Error when creating new function type");
                return false;
            }
            // Drops the cached definition list for the new type so later reads see the properties
            // added below.
            CacheManager.Remove(ExtensionCacheManager.GetListPageDefinitionCacheKey(newPageType.ID));
            #endregion

            #region Add Page properties

            logger.Info("Add properties");
            foreach (var property in FunctionType.Properties)
            {
                logger.Debug(string.Format("{0};{1}", property.Name, property.PageDefinitionType));
                var pdtList = Utils.PageDefinitionTypes;
                // The property type is matched by name; every name was checked to exist on the
                // target site before the type was created.
                var pdt =
                    pdtList.Where(p => p.Name == property.PageDefinitionType).FirstOrDefault();
                // PropertyDataType is not in the XML, so it is taken from the matching type on
                // this site.
                property.PropertyDataType = pdt.DataType;
                // GetPageDefinition saves the definition itself before it is added to the
                // in-memory type.
                var pageDefinition = Utils.GetPageDefinition(newPageType.ID, property, pdt);
                newPageType.Definitions.Add(pageDefinition);
            }
            #endregion

            #region Add catogories

            var pageTypeId = newPageType.ID;
            // Clears any category links held under the new type ID before the package's categories
            // are linked.
            CategoryManager.RemoveFunctionType(pageTypeId);
            ContentFunctionTypeManager.UpdateFunctionInstanceCategory(newPageType);
            logger.Info("Add categories");
            var allCategories =  GlobalSettings.CategoryStorageManager.Load();

            foreach (var category in Categories)
            {
                // Names are compared trimmed and lowercased, so " News" in the package matches
                // "news" on the site. Names with no match are skipped without a message.
                var cat = allCategories.Categories.Find(c=>c.Name.Trim().ToLower().Equals(category.Name.Trim().ToLower()));
                if (cat != null)
                {
                    logger.Debug(string.Format("{0};{1}", cat.ID, cat.Name));
                    CategoryManager.AddFunctionTypeToCategory(newPageType.ID,cat.ID);
                }                
            }
            #endregion

            #region Add access
            logger.Info("Add access");
            if (AccessRights != null && AccessRights.AccessGroups != null)
            {
                // The access groups are copied into a new record keyed by the new type ID, because
                // the exported record refers to the source site's ID.
                var accessClone = new AccessFunctionType(newPageType.ID, AccessRights.AccessGroups);
                ManageAccessHandler.SaveAccessFunctionType(accessClone);
            }
            #endregion

            #region Clear cache
            logger.Debug("Clear cache");
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            #endregion

            statusMessage = TranslateText("ImportingDone");
            logger.Error(statusMessage);
            StatusLog.Add(statusMessage);
            return true;
        }

        #endregion 

        #region Export

        public string Export()
        {
            return Serializer.Serialize(this);
        }

        #endregion

        #region Console Log 

        /// <summary>
        /// Joins all status messages with ": ". For example, messages "A" and "B" give "A: B", and
        /// an empty log gives an empty string.
        /// </summary>
        public string Log
        {
            get
            {
                var a = new string[StatusLog.Count];
                StatusLog.CopyTo(a, 0);
                return string.Join(": ", a);
            }
        }

        private string TranslateText(string key)
        {
            return Galvinia.Extension.UI.Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion
        
        
    }

}
