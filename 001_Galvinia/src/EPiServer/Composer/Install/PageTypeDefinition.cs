/*
 * Exports a page type's name and access rights. On import, it converts the page type of the same
 * name on the target site into an extension page type. Import does not create a type: it looks one
 * up by name and refuses one that is already an extension type. It then renames and converts the
 * type, saves access rights and clears caches. StatusLog is cleared at the start of each Import,
 * so Log reports only the latest run.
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
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;

namespace EPiServer.Composer.Install
{
    [Serializable()]
    [XmlRoot(ElementName = "PageTypeDefinition")]
    public class PageTypeDefinition : DefinitionBase, IDeployable
    {
        #region Constants

        private const string TranslateTextPrefix = "/Galvinia/Plugin/Extension/UI/Admin/Install/Messages/";

        #endregion

        #region Private fields

        private AccessPageType _accessRights;
        private PageType _pageType;
        private string _pageTypeName;

        static readonly Logger logger = new Logger(typeof(PageTypeDefinition));

        #endregion 

        #region Properties

        public string PageTypeName
        {
            get
            {
                return _pageTypeName;
            }
            set
            {
                _pageTypeName = value;
            }
        }

        /// <summary>
        /// Not serialized; only PageTypeName travels in the XML, and Import looks the type up again
        /// on the target site.
        /// </summary>
        [XmlIgnore()]
        public PageType PageType
        {
            get
            {
                return _pageType;
            }
            set
            {
                _pageType = value;
            }
        }

        public AccessPageType AccessRights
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

        #endregion

        #region Functions

        public PageTypeDefinition()
        {
            
        }

        public PageTypeDefinition(int typeId)
            : base(typeId)
        {
            
        }

        public override void Load(int typeId)
        {
            // The name and access rights are read for the type with this ID.
            _pageType = PageType.Load(typeId);
            _pageTypeName = _pageType.Name;
            _accessRights = ManageAccessHandler.GetAccessPageType(typeId);
        }

        #endregion

        #region Import

        public bool Import()
        {
            StatusLog.Clear();
            var statusMessage = TranslateText("BeginImport");
            // Tries the exported name first, then the name as changed by TrimPrefix; both failing
            // leaves _pageType null.
            _pageType = PageType.Load(_pageTypeName) ?? PageType.Load(_pageTypeName.TrimPrefix());
            if (_pageType == null)
            {
                statusMessage = TranslateText("PageTypeNull");
                logger.Error(statusMessage);
                StatusLog.Add(statusMessage);
                return false;
            }
            // Refuses a type that is already an extension page type, so a type is never converted
            // twice.
            if (PageTypeManager.IsExtensionPageType(_pageType))
            {
                statusMessage = string.Format(TranslateText("PageTypeExisted"), _pageType.Name);
                logger.Error(statusMessage);
                StatusLog.Add(statusMessage);
                return false;
            }            
            statusMessage = string.Format("{0}: {1}. {2}: {3}", TranslateText("PageTypeName"), _pageType.Name, TranslateText("Path"), _pageType.FileName);
            logger.Info(statusMessage);
            StatusLog.Add(statusMessage);
            #region Import Page Type

            logger.Info("Create page type");
            // The new name is set on the in-memory PageType; the conversion call takes only the
            // ID.
            _pageType.Name = PageTypeManager.GetExtensionPageTypeName(_pageType.Name);
            PageTypeManager.ConvertToExtensionPageType(_pageType.ID);
            #endregion

            #region Add access
            logger.Info("Add access");
            if (AccessRights != null && AccessRights.AccessGroups != null)
            {
                // Access groups are saved under the target site's page type ID.
                var accessClone = new AccessPageType(_pageType.ID, AccessRights.AccessGroups);
                ManageAccessHandler.SaveAccessPageType(accessClone);
            }
            #endregion

            #region Clear cache
            logger.Debug("Clear cache");
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            // Drops the cached definition list for this type so the conversion is visible on the
            // next read.
            CacheManager.Remove(ExtensionCacheManager.GetListPageDefinitionCacheKey(_pageType.ID));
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
            return Serializer.Serialize<PageTypeDefinition>(this);
        }

        #endregion

        #region Console Log 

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
