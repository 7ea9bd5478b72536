using System;
using System.Reflection;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for exceptions.
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// The exception that was really thrown, unwrapped from the invocation and
        /// single-inner aggregate exceptions that reflection and tasks wrap it in.
        /// </summary>
        public static Exception GetRealException(this Exception exception)
        {
            while (exception != null && exception.InnerException != null &&
                   (exception is TargetInvocationException ||
                    (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)))
            {
                exception = exception.InnerException;
            }
            return exception;
        }
    }
}
