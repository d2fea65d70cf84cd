/*
 * Wraps a log4net logger obtained for a given type and prefixes each message with that type's
 * name. Each method first checks that its level is enabled, so the prefix concatenation is skipped
 * when the level is off. Error with an exception also writes the inner exception's message as a
 * second entry.
 */
using System;

using log4net;

namespace Galvinia.Extension.Common
{
	public sealed class Logger
	{
		#region Constructors (2)

		/// <summary>
		/// Used to build the prefix. ToString gives the full type name, so a message reads like
		/// "Galvinia.Extension.Core.RuleContentAreaStorage: text".
		/// </summary>
		private System.Type type;

		private ILog logger;

		public Logger(System.Type type)
		{
			this.type = type;
			logger = LogManager.GetLogger(this.type);
		}

		#endregion Constructors

		#region Properties (4)

		public bool IsInfoEnabled { get { return logger.IsInfoEnabled; } }
		public bool IsDebugEnabled { get { return logger.IsDebugEnabled; } }
		public bool IsWarnEnabled { get { return logger.IsWarnEnabled; } }
		public bool IsErrorEnabled { get { return logger.IsErrorEnabled; } }

		#endregion Properties

	    public void Info(string message, Exception ex)
		{
            if (logger.IsInfoEnabled)
			    logger.Info(type.ToString() + ": " + message, ex);
		}

		public void Info(string message)
		{
            if (logger.IsInfoEnabled)
			    logger.Info(type.ToString() + ": " + message);
		}

        public void Warn(string message, Exception ex)
        {
            if (logger.IsWarnEnabled)
                logger.Warn(type.ToString() + ": " + message, ex);
        }

        public void Warn(string message)
        {
            if (logger.IsWarnEnabled)
                logger.Warn(type.ToString() + ": " + message);
        }

		public void Debug(string message, Exception ex)
		{
            if (logger.IsDebugEnabled)
			    logger.Debug(type.ToString() + ": " + message, ex);
		}

        public void Debug(string message)
        {
            if (logger.IsDebugEnabled)
                logger.Debug(type.ToString() + ": " + message);
        }

		public void Error(string message, Exception ex)
		{
            if (logger.IsErrorEnabled)
            {
                logger.Error(type.ToString() + ": " + message, ex);
                // Only the first inner exception gets its own entry, and that entry has no type
                // prefix. Deeper inner exceptions are not walked.
                if (ex.InnerException != null)
                {
                    logger.Error(ex.InnerException.Message, ex.InnerException);
                }
            }
		}

        public void Error(string message)
        {
            if (logger.IsErrorEnabled)
                logger.Error(type.ToString() + ": " + message);
        }
	}


}
