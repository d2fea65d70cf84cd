/*
 * Event data for extension page events, holding the page structure, content area data, content
 * area control, content function or dynamic property that the chosen constructor supplies. It also
 * holds a Cancel flag. Every value has a public setter, so handlers can change any of them.
 */
using System;
using Galvinia.Extension.UI.WebControls;
using EPiServer.DataAbstraction;

namespace Galvinia.Extension.Core
{
	public class ExtensionPageEventArgs : EventArgs
	{
		private ExtensionContentArea _contentArea;
		private ContentAreaData _contentAreaData;
		private BaseContentFunction _contentFunction;
		private ExtensionPageData _pageStruct;
        private DynamicProperty _dynamicProperty;
		/// <summary>
		/// Starts false, and any handler can set it.
		/// </summary>
		private bool _cancel;

		public ExtensionPageEventArgs()
		{ }

		public ExtensionPageEventArgs(ExtensionPageData pageStruct)
		{
			_pageStruct = pageStruct;
		}

		public ExtensionPageEventArgs(ExtensionPageData pageStruct, ContentAreaData contentAreaData)
		{
			_pageStruct = pageStruct;
			_contentAreaData = contentAreaData;
		}

		/// <summary>
		/// Only the dynamic property is set, and every other value stays null.
		/// </summary>
		public ExtensionPageEventArgs(DynamicProperty dynamicProperty)
		{
			_dynamicProperty = dynamicProperty;
		}

		/// <summary>
		/// Pairs the content area control with a function, while PageStruct and ContentAreaData
		/// stay null.
		/// </summary>
		public ExtensionPageEventArgs(ExtensionContentArea contentArea, BaseContentFunction contentFunction)
		{
			_contentArea = contentArea;
			_contentFunction = contentFunction;
		}

		public ExtensionContentArea ContentArea
		{
			get { return _contentArea; }
			set { _contentArea = value; }
		}

		public ContentAreaData ContentAreaData
		{
			get { return _contentAreaData; }
			set { _contentAreaData = value; }
		}

		public BaseContentFunction ContentFunction
		{
			get { return _contentFunction; }
			set { _contentFunction = value; }
		}

		/// <summary>
		/// Holds the ExtensionPageData that was passed in as pageStruct.
		/// </summary>
		public ExtensionPageData PageStruct
		{
			get { return _pageStruct; }
			set { _pageStruct = value; }
		}

        public DynamicProperty DynamicProperty
        {
            get { return _dynamicProperty; }
            set { _dynamicProperty = value; }
        }

		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}
	}
}
