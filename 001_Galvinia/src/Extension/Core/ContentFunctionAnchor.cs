/*
 * Models an anchor that is serialized as an a element, with href as an attribute and the name as
 * the element text. The name packs three pipe-separated parts built from a function type ID, a
 * category and a function reference, and Category reads the middle part back. The transfer methods
 * do no conversion, and RebuildExtensionLink always reports success.
 */
namespace Galvinia.Extension.Core
{
	using System;
	using System.Collections.Generic;
	using Galvinia.Extension.Enterprise;
    using System.Xml.Serialization;

    /// <summary>
    /// The class <c>ContentFunctionAnchor</c> describes an anchor in a rendered xml extension page.
    /// </summary>
    [Serializable()]
    [XmlRoot(ElementName = "a")]
    public class ContentFunctionAnchor : IExtensionTransfer<ContentFunctionAnchor>
	{
		private string _href = string.Empty;
		private string _name = string.Empty;

		public ContentFunctionAnchor() { }

		public ContentFunctionAnchor(
			int functionTypeId,
			ExtensionGeneric.ContentFunctionInstanceCategory functionType,
			ContentFunctionReference functionLink,
			string staticLinkUrl)
		{
			_name = BuildName(functionTypeId, functionType, functionLink);
			_href = staticLinkUrl;
		}

		public ContentFunctionAnchor(string href)
		{
			_href = href;
		}

		public ContentFunctionAnchor(string href, string name)
		{
			_href = href;
			_name = name;
		}

		[XmlAttribute(AttributeName = "href")]
		public string Href
		{
			get { return _href; }
			set { _href = value; }
		}

		/// <summary>
		/// The anchor name is:
		/// &lt;a name="contentFunctionTypeID|ContentFunctionReferenceType"&gt;&lt;/a&gt;
		/// </summary>
		[XmlText]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		internal ExtensionGeneric.ContentFunctionInstanceCategory Category
		{
			get
			{
				if (!string.IsNullOrEmpty(_name))
				{
					// Only a name that splits into exactly three parts is parsed; its middle part
					// is read as the enum member name. An empty name, or one with any other part
					// count (such as a reference whose text holds a '|'), gives Unknown.
					string[] anchor = _name.Split('|');
					if (anchor != null && anchor.Length == 3)
					{
						return (ExtensionGeneric.ContentFunctionInstanceCategory)(System.Enum.Parse(typeof(ExtensionGeneric.ContentFunctionInstanceCategory), anchor[1]));
					}
				}
				return ExtensionGeneric.ContentFunctionInstanceCategory.Unknown;
			}
		}

		private string BuildName(int functionTypeId, ExtensionGeneric.ContentFunctionInstanceCategory category, ContentFunctionReference functionLink)
		{
			// Joins the parts with '|' in the order Category expects; for example, type ID 12
			// gives a name that starts with "12|".
			return functionTypeId.ToString() + '|' + category.ToString() + '|' + functionLink.ToString();
		}

		public ContentFunctionAnchor Clone()
		{
			return (new ContentFunctionAnchor { Href = this.Href, Name = this.Name });
		}

		public void ToExportableData()
		{
			// Nothing need to be converted for ContentFunctionAnchor
		}

		public void ToImportableData(ref IDictionary<System.Guid, System.Guid> linkMap)
		{
			// Nothing need to be converted for ContentFunctionAnchor
		}

		public bool RebuildExtensionLink()
		{
			// Nothing need to be converted for ContentFunctionAnchor
			return true;
		}
	}
}
