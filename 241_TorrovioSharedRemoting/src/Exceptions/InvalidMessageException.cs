/*
 * Remoting exception for invalid messages. Each constructor forwards to the base constructor of
 * the same shape, so the single-string constructor takes an object ID and leaves the message null.
 */
using System;

namespace Torrovio.Shared.Remoting.Exceptions
{
    public class InvalidMessageException : TorrovioRemotingException
    {
        public InvalidMessageException( string objectId ) : base( objectId ) { }

        public InvalidMessageException( string message, string objectId ) : base( message, objectId ) { }

        public InvalidMessageException( string message, Exception innerException ) : base( message, innerException ) { }

        public InvalidMessageException( string message, Exception innerException, string objectId ) : base( message, innerException, objectId ) { }
    }
}
