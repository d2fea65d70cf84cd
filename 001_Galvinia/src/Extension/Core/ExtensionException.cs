/*
 * Defines a serializable exception for extension code whose constructors pass a message and, when
 * given, an inner exception to the base Exception, so a caller can wrap a lower-level failure and
 * keep it reachable through InnerException.
 */
using System;
using log4net;

namespace Galvinia.Extension.Core
{
    [Serializable]
    public class ExtensionException : Exception
    {
        /// <summary>
        /// With no arguments, Message falls back to the default text that Exception supplies.
        /// </summary>
        public ExtensionException()
        {

        }

        public ExtensionException(String message)
            : base(message)
        {
        }

        public ExtensionException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ExtensionException(String message, String languageKey)
            : base(message)
        {
        }

        public ExtensionException(String message, String languageKey, Exception innerException)
            : base(message, innerException)
        {
        }

        public ExtensionException(String message, String languageKey, params String[] list)
            : base(message)
        {
        }

        public ExtensionException(String message, String languageKey, Exception innerException, params String[] list)
            : base(message, innerException)
        {
        }
    }
}
