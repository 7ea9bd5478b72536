/*
 * Exception that reports a stack trace and an exception class name supplied by whoever creates it,
 * instead of ones taken from the throwing code.
 */
using System;

namespace Torrovio.Remoting
{
	[Serializable]
	class ManagedInvokeException : ApplicationException
	{
		private readonly string mRemoteStackTrace;
		private readonly string mExceptionClassName;

		//----------------------------------------------------------------------
		public ManagedInvokeException(string message, string stackTrace, string exceptionClassName) : base(message)
		{
			mRemoteStackTrace = stackTrace;
			mExceptionClassName = exceptionClassName;
		}
		//----------------------------------------------------------------------
		public override string  StackTrace
		{
			get {return mRemoteStackTrace;}
		}
		//----------------------------------------------------------------------
		public string ExceptionClassName
		{
			get { return mExceptionClassName; }
		}
	}
}
