/*
 * Event data naming a content function and its ContentFunctionData. When it is built from a
 * BaseContentFunction both are filled, but when it is built from the data alone the function stays
 * null.
 */
using System;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    public class ContentFunctionEventArgs : EventArgs
    {
        private ContentFunctionData _ContentFunctionData;
        private BaseContentFunction _BaseContentFunction;

		public ContentFunctionEventArgs()
		{ }

        public ContentFunctionEventArgs(ContentFunctionData contentFunctionData)
        {
            _ContentFunctionData = contentFunctionData;
        }

        /// <summary>
        /// Reads ContentFunctionData from the function at construction, so baseContentFunction must
        /// not be null.
        /// </summary>
        public ContentFunctionEventArgs(BaseContentFunction baseContentFunction)
        {
            _BaseContentFunction = baseContentFunction;
            _ContentFunctionData = baseContentFunction.ContentFunctionData;
        }
                
        public BaseContentFunction ContentFunction
        {
            get {
                return _BaseContentFunction;
            }
            // Only code in this assembly can attach or replace the function, and
            // ContentFunctionData has no setter.
            internal set
            {
                _BaseContentFunction = value;
            }
        }

        public ContentFunctionData ContentFunctionData
        {
            get
            {
                return _ContentFunctionData;
            }
        }
    }
}
