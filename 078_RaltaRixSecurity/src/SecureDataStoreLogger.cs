/*
 * Adapts five caller-supplied delegates to ISecureDataStoreLogger and adds a category to each
 * message. The single-argument overloads always use the Security category, and the two-argument
 * overloads fall back to it when the category is null or empty. Exceptions are forwarded with a
 * null NameValueCollection.
 */
using System;
using System.Collections.Specialized;

namespace RaltaRix.Security
{
	public class SecureDataStoreLogger : ISecureDataStoreLogger
	{
		private Action<string, string> mTraceError;
		private Action<string, string> mTraceWarning;
		private Action<string, string> mTraceInfo;
		private Action<string, string> mTraceVerbose;
		private Action<string, Exception, NameValueCollection> mTraceException;
		/// <summary>
		/// Category applied when a caller gives none.
		/// </summary>
		private string DEFAULT_CATEGORY = "Security";

		/// <summary>
		/// All five delegates are required, which lets every trace method call its delegate without
		/// a null check.
		/// </summary>
		public SecureDataStoreLogger(Action<string, string> traceError,
						 Action<string, string> traceWarning,
						 Action<string, string> traceInfo,
						 Action<string, string> traceVerbose,
						 Action<string, Exception, NameValueCollection> traceException)
		{
			if (traceError == null)
			{
				throw new ArgumentNullException("traceError");
			}
			if (traceWarning == null)
			{
				throw new ArgumentNullException("traceWarning");
			}
			if (traceInfo == null)
			{
				throw new ArgumentNullException("traceInfo");
			}
			if (traceVerbose == null)
			{
				throw new ArgumentNullException("traceVerbose");
			}
			if (traceException == null)
			{
				throw new ArgumentNullException("traceException");
			}

			mTraceError = traceError;
			mTraceWarning = traceWarning;
			mTraceInfo = traceInfo;
			mTraceVerbose = traceVerbose;
			mTraceException = traceException;
		}

		public void TraceError(string message)
		{
			this.mTraceError(DEFAULT_CATEGORY, message);
		}

		public void TraceWarning(string message)
		{
			this.mTraceWarning(DEFAULT_CATEGORY, message);
		}

		public void TraceInfo(string message)
		{
			this.mTraceInfo(DEFAULT_CATEGORY, message);
		}

		public void TraceVerbose(string message)
		{
			this.mTraceVerbose(DEFAULT_CATEGORY, message);
		}

		public void TraceException(Exception ex)
		{
			this.mTraceException(DEFAULT_CATEGORY, ex, null);
		}

		/// <summary>
		/// For example, TraceError with an empty category and message m ends up calling mTraceError
		/// with Security and m.
		/// </summary>
		public void TraceError(string category, string message)
		{
			if (string.IsNullOrEmpty(category))
			{
				category = DEFAULT_CATEGORY;
			}
			this.mTraceError(category, message);
		}

		public void TraceWarning(string category, string message)
		{
			if (string.IsNullOrEmpty(category))
			{
				category = DEFAULT_CATEGORY;
			}
			this.mTraceWarning(category, message);
		}

		public void TraceInfo(string category, string message)
		{
			if (string.IsNullOrEmpty(category))
			{
				category = DEFAULT_CATEGORY;
			}
			this.mTraceInfo(category, message);
		}

		public void TraceVerbose(string category, string message)
		{
			if (string.IsNullOrEmpty(category))
			{
				category = DEFAULT_CATEGORY;
			}
			this.mTraceVerbose(category, message);
		}

		/// <summary>
		/// Like the one-argument overload, this forwards the exception with a null
		/// NameValueCollection, after the same category fallback.
		/// </summary>
		public void TraceException(string category, Exception ex)
		{
			if (string.IsNullOrEmpty(category))
			{
				category = DEFAULT_CATEGORY;
			}
			this.mTraceException(category, ex, null);
		}
	}
}
