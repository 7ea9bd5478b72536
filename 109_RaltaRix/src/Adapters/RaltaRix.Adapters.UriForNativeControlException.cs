/*
 * Message-only ApplicationException type that handlers can catch apart from UriMissingException.
 */
using System;

namespace RaltaRix.Adapters;

public class UriForNativeControlException : ApplicationException
{
    public UriForNativeControlException(string message) : base(message)
    {
    }
}
