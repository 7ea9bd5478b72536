/*
 * Message-only ApplicationException type, kept distinct from UriForNativeControlException so
 * handlers can tell them apart.
 */
using System;

namespace RaltaRix.Adapters;

public class UriMissingException : ApplicationException
{
    public UriMissingException(string message) : base(message)
    {
    }
}
