/*
 * Base for the remoting exceptions, adding an optional ObjectId. Every constructor chains to the
 * three-argument one. The single-string overload takes objectId, so new
 * TorrovioRemotingException("id") has a null message.
 */
using System;

namespace Torrovio.Shared.Remoting.Exceptions
{
    public class TorrovioRemotingException : Exception
    {
        public string? ObjectId { get; }

        public TorrovioRemotingException( string? objectId ) : this( null, objectId ) { }

        public TorrovioRemotingException( string? message, string? objectId ) : this( message, null, objectId ) { }

        public TorrovioRemotingException( string? message, Exception? innerException ) : this( message, innerException, null ) { }

        public TorrovioRemotingException( string? message, Exception? innerException, string? objectId ) : base( message, innerException )
        {
            this.ObjectId = objectId;
        }
    }
}
