/*
 * Event data that carries either a ContentFunctionData, or an extension page link plus a function
 * type ID, depending on which constructor is used. It also holds a Cancel flag that handlers can
 * set, and the values not passed in stay null or zero.
 */
using System;
using Galvinia.Extension.Common;
using EPiServer.Core;

namespace Galvinia.Extension.Core
{
    public class ContentFunctionDataEventArgs : EventArgs
    {
        private ContentFunctionData _contentFunctionData;
        private PageReference _extensionPageLink;
        private int _functionTypeId;
        /// <summary>
        /// Starts false, and any handler can set it.
        /// </summary>
        private bool _cancel;

        public ContentFunctionDataEventArgs()
        { }

        public ContentFunctionDataEventArgs(ContentFunctionData contentFunctionData) 
        {
            _contentFunctionData = contentFunctionData;
        }

        /// <summary>
        /// ContentFunctionData stays null with this overload and cannot be set later.
        /// </summary>
        public ContentFunctionDataEventArgs(PageReference extensionPageLink, int functionTypeId) 
        {
            _extensionPageLink = extensionPageLink;
            _functionTypeId = functionTypeId;
        }
                
        /// <summary>
        /// Read-only: only the single-argument constructor sets it, so it is null otherwise.
        /// </summary>
        public ContentFunctionData ContentFunctionData
        {
            get
            {
                return _contentFunctionData;
            }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        public PageReference ExtensionPageLink
        {
            get {
                return _extensionPageLink;
            }
            set {
                _extensionPageLink = value;
            }
        }

        public int FunctionTypeId
        {
            get {
                return _functionTypeId;
            }
            set {
                _functionTypeId = value;
            }
        }
    }
}
