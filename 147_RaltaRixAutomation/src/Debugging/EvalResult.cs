/*
 * Outcome of a debugger evaluation, marked serializable, holding two display texts, the type name,
 * a null flag, a timeout flag and any failure. The full constructor sets every property once, and
 * the shorter overloads fill the remaining ones with empty strings, false or null.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	[Serializable]
	public class EvalResult
	{
		public bool Success { get; }
		public string ToStringText { get; }
		public string ConvertToStringText { get; }
		public bool TimedOut { get; }

		public Exception Exception { get; }
		public string FailureMessage { get; }
		public string TypeName { get; }
		public bool IsNull { get; }

		public EvalResult(bool success, string toStringText, string convertToStringText, string typeName, bool timedOut, Exception exception, string failureMessage, bool isNull)
		{
			Success = success;
			ToStringText = toStringText;
			ConvertToStringText = convertToStringText;
			TypeName = typeName;
			TimedOut = timedOut;
			Exception = exception;
			FailureMessage = failureMessage;
			IsNull = isNull;
		}

		/// <summary>
		/// A failure without an exception: the texts are empty, IsNull is true and TimedOut is
		/// false.
		/// </summary>
		public EvalResult(string failureMessage) : this(false, string.Empty, string.Empty, string.Empty, false, null, failureMessage, true) { }

		public EvalResult(Exception exception, string failureMessage) : this(false, string.Empty, string.Empty, string.Empty, false, exception, failureMessage, true) { }
		/// <summary>
		/// Success is chosen by the caller, yet IsNull is still true and all texts are empty.
		/// </summary>
		public EvalResult(bool success, bool timedOut, string failureMessage) : this(success, string.Empty, string.Empty, string.Empty, timedOut, null, failureMessage, true) { }
		/// <summary>
		/// A value outcome: never timed out, no exception, and FailureMessage is empty rather than
		/// null.
		/// </summary>
		public EvalResult(bool success, string toStringText, string convertToStringText, string typeName, bool isNull) : this(success, toStringText, convertToStringText, typeName, false, null, string.Empty, isNull) { }
	}
}
