/*
 * Declares an exception type derived from Torrovio.Exceptions.BaseApplicationException whose three
 * constructors pass their message and inner exception straight to the base.
 */
using System;

namespace RaltaRix.Adapters.Web
{
    public class BaseIgnorableWebException : Torrovio.Exceptions.BaseApplicationException
    {
        public BaseIgnorableWebException()
        {
        }

        public BaseIgnorableWebException(string message) : base(message)
        {
        }

        public BaseIgnorableWebException(string message, System.Exception inner) : base(message, inner)
        {
        }

    }
}
