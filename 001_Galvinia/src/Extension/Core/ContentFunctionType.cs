using System;
using System.Linq;
using System.Xml.Serialization;
using static Galvinia.Extension.Common.GlobalSettings;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.UI.WebControls;
using EPiServer;
using EPiServer.Composer.Extensions;
using EPiServer.Composer.Install;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Represents a content function type (a custom page type).
    /// </summary>
    [Serializable]
    public class ContentFunctionType
    {
        /// <summary>
        /// Holds the property information for the content function.
        /// </summary>
        private PageProperty[] _properties;

        /// <summary>
        /// Gets or sets the normal properties.
        /// </summary>
        /// <value>
        /// The normal properties.
        /// </value>
        public PageProperty[] Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
            }
        }
                
        /// <summary>
        /// Used to hold the exported filename.
        /// </summary>
        private string _exportedFileName;

        /// <summary>
        /// Holds the EPiServer API page type representation.
        /// </summary>
        private PageType _pageType = new PageType();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentFunctionType"/> class.
        /// </summary>
        protected ContentFunctionType()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentFunctionType"/> class.
        /// </summary>
        /// <param name="pageType">Page type that we want to create a function type from.</param>
        internal ContentFunctionType(EPiServer.DataAbstraction.PageType pageType)
        {
            _pageType = pageType;
            // Properties are filled as the object is built, so they reflect the page type at that
            // moment, not later changes.
            LoadPageTypeDefinitions();
        }

        /// <summary>
        /// Gets the page type.
        /// </summary>
        /// <value>The page type.</value>
        public PageType PageType { get { return _pageType; } }

        /// <summary>
        /// Loads all the page type (normal) properties.
        /// </summary>
        internal void LoadPageTypeDefinitions()
        {
            // Holds only the normal properties; the array length matches the collection count, one
            // entry per definition, in enumeration order.
            PageDefinitionCollection pdc = ContentFunctionTypeManager.ListNormalProperty(_pageType);

            _properties = new PageProperty[pdc.Count];

            int count = 0;
            foreach (PageDefinition pd in pdc)
            {
                PageProperty pp = new PageProperty(pd);
                _properties[count] = pp;
                count++;
            }
        }

		#region Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlAttribute()]
		public string Name 
        {
			// Reads the localized name but writes the raw name, so setting a value and reading it
			// back can give a different string.
			get { return _pageType.LocalizedName; }
			set { _pageType.Name = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		[XmlAttribute()]
		public string Description
        {
            // Reads and writes different fields, just like Name.
            get { return _pageType.LocalizedDescription; }
            set { _pageType.Description = value; }
		}

		/// <summary>
		/// Gets the page type ID.
		/// </summary>
		/// <value>The function type ID.</value>
        public int FunctionTypeID { get { return _pageType.ID; }  }

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
        [XmlAttribute()]
        public string FileName 
        {
            get { return _pageType.FileName; } 
            set { _pageType.FileName = value; }
        }

		/// <summary>
		/// Gets or sets the name of the exported file.
		/// </summary>
		/// <value>The name of the exported file.</value>
		[XmlAttribute()]
		public string ExportedFileName
        {
			get
            {
                // Computed once and cached; setting an empty value makes it be worked out again on
                // the next read.
                if (string.IsNullOrEmpty(_exportedFileName) && _pageType != null)
                {
                    // Indexing [0] throws if ExportableFileName is empty. A leading '/' marks an
                    // absolute virtual path, which is turned into an app-relative "~/" path.
                    if (_pageType.ExportableFileName[0] == '/')
                    {
                        _exportedFileName = VirtualPathUtilityEx.ToAppRelative(_pageType.ExportableFileName);
                    }
                    else
                    {
                        _exportedFileName = _pageType.ExportableFileName;
                    }
                }
                return _exportedFileName;
			}
			set { _exportedFileName = value; }
		}

		/// <summary>
		/// Gets or sets the sort order.
		/// </summary>
		/// <value>The sort order.</value>
		[XmlAttribute()]
		public int SortOrder
        {
            get { return _pageType.SortOrder; }
            set { _pageType.SortOrder = value; }
		}

		#endregion

		#region Methods
                
        /// <summary>
        /// Gets all the available content areas for the content function.
        /// </summary>
        /// <returns>Content areas for the content function.</returns>
        /// <remarks>
        /// To get the available content areas the content function have to be loaded.
        /// This means that all sub user controls will be instantiated and queried for
        /// their content areas. This is a demanding task and can have a great affect
        /// on the performance.
        /// </remarks>
        public ContentAreaCollection GetAvailableContentAreas()
        {
            // A throwaway Page is needed only to load the control from FileName; it is never
            // rendered.
            var page = new System.Web.UI.Page();

            // Load the function
            var userControl = page.LoadControl(this.FileName);

            // All() walks the control tree, so areas nested inside child controls are found as
            // well.
            var extensionContentAreas = userControl.Controls.All().OfType<ExtensionContentArea>().ToList();

            var contentAreas = new ContentAreaCollection();
            foreach (var extensionContentArea in extensionContentAreas)
            {
                contentAreas.Add(extensionContentArea);
            }

            return contentAreas;
        }
                
		/// <summary>
		/// Loads a content function type.
		/// </summary>
		/// <param name="typeID">Page type ID that we want to load.</param>
		/// <returns>Function type.</returns>
		public static ContentFunctionType Load(int typeID) 
        {
			PageType pt = EPiServer.DataAbstraction.PageType.Load(typeID);

			// An unknown ID gives null rather than an exception, so callers must check.
			if(pt == null)
			{
				return null;
			}

			return new ContentFunctionType(pt);
		}

		/// <summary>
		/// Gets the pages that this function type is being used on.
		/// </summary>
		/// <returns>Pages.</returns>
		public PageDataCollection UsedInPages()
		{
			return ContentFunctionType.UsedInPages(FunctionTypeID);
		}

		/// <summary>
		/// Saves this content function type.
		/// </summary>
		/// <remarks>We just save the internal page type implementation.</remarks>
		public void Save()
        {
			PageType.Save();
		}

		/// <summary>
		/// Gets the pages that this function type is being used on.
		/// </summary>
		/// <param name="functionTypeId">Function type ID.</param>
		/// <returns>Pages.</returns>
		public static PageDataCollection UsedInPages(int functionTypeId)
		{
			// Finds the data pages of this type under the extension data root, then returns the
			// pages that link to them; the matching pages themselves are never part of the result.
			PropertyCriteria pc = new PropertyCriteria();
			pc.Condition = EPiServer.Filters.CompareCondition.Equal;
			pc.Name = "PageTypeID";
			pc.Type = PropertyDataType.PageType;
			pc.Value = functionTypeId.ToString();
			// Required makes the type match mandatory and not just one of several optional
			// criteria.
			pc.Required = true;
			PropertyCriteriaCollection pcc = new PropertyCriteriaCollection();
			pcc.Add(pc);
			PageReference startPage = ConfigurationSettings.ExtensionDataPageLink;

			PageDataCollection resultPages = DataFactory.Instance.FindPagesWithCriteria(startPage, pcc);
			PageDataCollection resultPagesIndent = new PageDataCollection();

			foreach(PageData page in resultPages)
			{
				SoftLinkCollection softLinkCollection = SoftLink.LoadReferencing(page.PageLink);

				foreach(SoftLink softLink in softLinkCollection)
				{
					PageData pageData = DataFactory.Instance.GetPage(softLink.OwnerPageLink);
					// A page that references several matching data pages is still added only once.
					if(!resultPagesIndent.Contains(pageData))
					{
						resultPagesIndent.Add(pageData);
					}
				}
			}

			return resultPagesIndent;
		}
		#endregion
	}
}
