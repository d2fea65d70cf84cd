/*
 * Event data for operations on an extension page: the page, a content area, a content function
 * and, with the four-argument constructor, a target content area. Public code can only read these
 * values, because the setters are internal to this assembly.
 */
using System;
using EPiServer.DataAbstraction;

namespace Galvinia.Extension.Core
{

    public class ExtensionPageDataEventArgs : EventArgs
    {
        private ExtensionPageData _ExtensionPageData;
        private ContentAreaData _ContentAreaData;
        private ContentFunctionData _ContentFunctionData;
        /// <summary>
        /// Only the four-argument constructor or internal code sets this, so it is null otherwise.
        /// </summary>
        private ContentAreaData _TargetContentAreaData;

        /// <summary>
        /// Leaves every value null, for the internal setters to fill in.
        /// </summary>
        public ExtensionPageDataEventArgs() { }
                
        /// <summary>
        /// Leaves TargetContentAreaData null.
        /// </summary>
        public ExtensionPageDataEventArgs(ExtensionPageData extensionPageData, ContentAreaData contentAreaData, ContentFunctionData contentFunctionData)
        {
            _ExtensionPageData = extensionPageData;
            _ContentAreaData = contentAreaData;
            _ContentFunctionData = contentFunctionData;
        }


        public ExtensionPageDataEventArgs(ExtensionPageData extensionPageData, ContentAreaData contentAreaData, ContentFunctionData contentFunctionData, ContentAreaData targetContentAreaData)
        {
            _ExtensionPageData = extensionPageData;
            _ContentAreaData = contentAreaData;
            _ContentFunctionData = contentFunctionData;
            _TargetContentAreaData = targetContentAreaData;
        }
        public ExtensionPageData ExtensionPageData
        {
            get { return _ExtensionPageData; }
            // Because the setters are internal, only this assembly can change the values after
            // construction.
            internal set { _ExtensionPageData = value ; }
        }

        public ContentAreaData ContentAreaData
        {
            get { return _ContentAreaData; }
            internal set { _ContentAreaData = value; }
        }

        public ContentFunctionData ContentFunctionData
        {
            get { return _ContentFunctionData; }
            internal set { _ContentFunctionData = value; }
        }

        public ContentAreaData TargetContentAreaData
        {
            get { return _TargetContentAreaData; }
            internal set { _TargetContentAreaData = value; }
        }

    }
}
