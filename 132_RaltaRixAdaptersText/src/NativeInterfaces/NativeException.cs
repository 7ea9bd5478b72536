/*
 * An application exception that carries a numeric error code and a category; the category drives
 * the warning that the session shows.
 */
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.NativeInterfaces
{
    public class NativeException : BaseApplicationException
	{
        private int mCode;
        private NativeExceptionType mExceptionType;

        public int HllapiErrorCode
        {
            get { return mCode; }
        }

        public NativeExceptionType ExceptionType
        {
            get { return mExceptionType; }
        }

        /// <summary>
        /// Without an explicit type, the exception is classed as FatalError.
        /// </summary>
        public NativeException(int code, string message)
			: base(message)
		{
            mCode = code;
            mExceptionType = NativeExceptionType.FatalError;
        }
        
        public NativeException(int code, NativeExceptionType exceptionType, string message)
			: base(message)
		{
            mCode = code;
            mExceptionType = exceptionType;
        }
	}
}
