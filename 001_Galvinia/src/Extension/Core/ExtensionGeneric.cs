using System;
using System.Web.UI;

using EPiServer;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.PropertyControls;

using System.Web;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [Serializable] 
	public sealed class ExtensionGeneric
	{
        private static readonly Logger logger = new Logger(typeof(ExtensionGeneric));
        //--------------------------------------------------------------
		// Constants and enums
		//--------------------------------------------------------------

        /// <summary>
        /// Function Instance Categories
        /// 
        /// <para>Content functions can only be added to a content area and nothing else</para>
        /// <para>Layout functions can only be added as a root item to page</para>
        /// <para>
        /// A content item can be both a root item for a page and also be added to a content area. 
        /// In a visual perspective the question can be though of as a root control item a inner control item of another control.
        /// </para>
        /// </summary>
        public enum ContentFunctionInstanceCategory
        {
            /// <summary>
            /// Undefined category
            /// </summary>
            Unknown = 0x0,

            /// <summary>
            /// No category set: the same as Unknown.
            /// </summary>
            Empty = Unknown,
            /// <summary>
            /// Content items can only be added to a content area and nothing else
            /// </summary>
            Content = 0x1,
            /// <summary>
            /// Layout items can only be added as a root item to a page
            /// </summary>
            Layout = 0x2,

            /// <summary>
            /// Content items can only be added to a content area AND root item to a page
            /// </summary>
            Combined = 0x4,

            /// <summary>
            /// Global function category 
            /// </summary>
            Global = 0x8,

            /// <summary>
            /// Unlike the single-bit values above, 0xf equals Content, Layout, Combined and Global
            /// combined (1+2+4+8), so it overlaps them when treated as flags.
            /// </summary>
            Personalization = 0xf
        }

        /// <summary>
        /// Used To decide what Function Property That will handle copy, rename move.
        /// </summary>
        public enum ContainerCustomPageType
        {
            Generic,
            ExtensionData,
            Template,
            Shadow,
            GlobalFunction,
            ContentData,
            EditGlobalFunctionPage
        }


        public enum GlobalFunctionPosition
        {
            Top,
            Bottom,
            None
        }

        /// <summary>
        /// Levels at which rules can be defined, from defaults through definitions down to single
        /// instances.
        /// </summary>
        public enum MALArea
        {
            /// <summary>
            /// Default Function type, for all root functions on all content areas
            /// </summary>
            FunctionTypeDefault,  
            /// <summary>
            /// Default Content area, for all content area populated with both layout and content functions
            /// </summary>
            ContentAreaDefault,  
            /// <summary>
            /// Default Page Type, for all page types of ExtensionPageProperty(layout) or all PageData(content ) functions
            /// </summary>
            PageTypeDefault,      
            /// <summary>
            /// Row definition, for all root content functions
            /// </summary>
            FunctionTypeDefinition,  
            /// <summary>
            /// ContentArea definition, for all content areas populated with both layout and content functions
            /// </summary>
            ContentAreaDefinition,       

            PageTypeDefinition,
            FunctionInstance,
            ContentAreaInstance
        }

        public const string EXTENSION_TAB_NAME = "Extension";

        
        /// <summary>
        /// Prefix that marks the extension's own system page types and pages.
        /// </summary>
        public const string EXTENSION_PREFIX = "[ExtensionSys]";
        
        public const string EXTENSION_CONTAINER_PAGE_TYPE = "[ExtensionSys] Extension Container";

        public const string EXTENSION_TEMPLATE_HOLDER_PAGE_NAME = "[Template container]";
        
        public const string EXTENSION_DATA_PAGE_NAME = "[Extension data container]";

        public const string CONTENT_DATA_PAGE_NAME = "[Content data container]";
        
        public const string GLOBAL_FUNCTION_HOLDER_PAGE_NAME = "[Global function container]";

        public const string EDIT_GLOBAL_FUNCTION_PAGE_NAME = "[ExtensionSys] Global Function Edit page";

        public const string EXTENSION_PAGE_PROPERTY = "ExtensionPageProperty";

        public const string EXTENSION_FUNCTION_PROPERTY = "ExtensionContentFunctionProperty";

        public const string CONTAINER_PAGE_PROPERTY = "ContainerPageProperty";

        public const string NEVER_USED_PROPERTY = "NeverUsedProperty";

        public const string PERSONALIZATION_AREA = "PersonalizationArea";

		public const string PERSONALIZATION_DATA_FIELD = "PersonalizationData"; //field in personalization function

        public const string PERSONALIZATION_TEMPLATE_FILE = "/Galvinia/Plugin/Extension/UI/Edit/Controls/Personalization/PersonalizationFunction.ascx";

        /// <summary>
        /// Prefix for shadow page names.
        /// </summary>
        public const string EXTENSION_SHADOW_PAGE_PRFIX = "S_";

        /// <summary>
        /// Prefix for content function names.
        /// </summary>
        public const string EXTENSION_FUNCTION_NAME_PREFIX = "CF_";

        public const string TEMPLATE_NEWPAGE_SUFFIX = " - NewPage";

        public const string TEMPLATE_PREFIX = "Template - ";

        public const string EXTENSION_EDIT_ON_PAGE_MENU_ITEM_NAME = "ExtEditOnPage";

        internal const string DEFAULT_RSS_FEED_URL = "http://blog.publisher.example/feed/";

        /// <summary>
        /// Session key under which the current view mode is stored.
        /// </summary>
        public const string SESSION_VIEW_MODE = "Galvinia::Extension::ViewMode";

        /// <summary>
        /// Query string keys used by the extension; renaming one breaks existing links that carry
        /// it.
        /// </summary>
        public const string QUERY_UID = "DE_UID";

        public const string QUERY_VIEW_MODE = "DE_VM";

        public const string QUERY_PAGE_LINK = "DE_LNK";

        public const string QUERY_RANDOM = "DE_RND";

		public const string QUERY_IS_SAVED = "issaved";

        public const string DEFAULT_ALLOWED_PROPERTIES_FOR_EDIT = "";

        public const string DEFAULT_ALLOWED_BUILDIN_PROPERTIES_FOR_EDIT = "";

        
        public enum MessageType 
        { 
            Info,
            Information = Info,
            Warning,
            Error 
        };


        public enum ErrorHandlingLevel  
        { 
            AlwaysShow,
            ShowFriendly, 
            WriteLog
        };


        public enum ViewMode
        {
            /// <summary>
            /// Edit modes are compared by equality elsewhere in the extension, for example in
            /// ExtensionContentArea.IsEditMode.
            /// </summary>
            ExtensionUndefinedMode = 0,
            ExtensionNormalMode = 1, 
            ExtensionAdminMode = 2, 
            ExtensionEditMode = 4, 
            ExtensionEditOnPageMode = 8,
            /// <summary>
            /// 15 equals the sum of the four modes before it (1+2+4+8), so a bitwise test for any
            /// of those modes also matches it; compare with equality.
            /// </summary>
            ExtensionSpecificVersionViewMode = 15,
            ExtensionSpecificVersionPreviewMode = 16,

            /// <summary>
            /// Other names of the modes above, as the site's pages and blocks call them.
            /// </summary>
            Display = ExtensionNormalMode,
            Edit = ExtensionEditMode,
            Preview = ExtensionSpecificVersionPreviewMode,

            /// <summary>
            /// Other names of the modes above, as the edit screens call them: View, Design and
            /// OnPageEdit open the on-page editor, Personalise the view after Save and preview.
            /// </summary>
            Normal = ExtensionNormalMode,
            Default = ExtensionNormalMode,
            View = ExtensionEditOnPageMode,
            Design = ExtensionEditOnPageMode,
            OnPageEdit = ExtensionEditOnPageMode,
            Personalise = ExtensionEditMode,
            PreviewApproval = ExtensionSpecificVersionPreviewMode,
            AddNewPage = ExtensionUndefinedMode
        };

        public ExtensionGeneric()
        {
            
        }
	}
}
