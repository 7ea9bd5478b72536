/*
 * Routes the secure data store's logging interface to the shared Loggers. Each single-argument
 * method forwards with a null category, and each two-argument method ignores the category and
 * calls the matching Loggers level, with verbose mapped to Debug.
 */
using System;
using RaltaRix.Security;

namespace Torrovio.RpaService.Common
{
	public class SecureDataStoreLogger : ISecureDataStoreLogger
	{
		#region ISecureDataStoreLogger Members

		public void TraceError(string message)
		{
			TraceError(null, message);
		}

		public void TraceWarning(string message)
		{
			TraceWarning(null, message);
		}

		public void TraceInfo(string message)
		{
			TraceInfo(null, message);
		}

		public void TraceVerbose(string message)
		{
			TraceVerbose(null, message);
		}

		public void TraceException(Exception ex)
		{
			TraceException(null, ex);
		}

		public void TraceError(string category, string message)
		{
			Loggers.Error(message);
		}

		public void TraceWarning(string category, string message)
		{
			Loggers.Warn(message);
		}

		public void TraceInfo(string category, string message)
		{
			Loggers.Info(message);
		}

		public void TraceVerbose(string category, string message)
		{
			Loggers.Debug(message);
		}

		/// <summary>
		/// Only the exception itself is logged; no message is added to it.
		/// </summary>
		public void TraceException(string category, Exception ex)
		{
			Loggers.Error(ex);
		}

		#endregion
	}
}
