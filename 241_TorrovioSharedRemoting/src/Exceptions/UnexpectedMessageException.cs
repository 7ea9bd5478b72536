using System;

namespace Torrovio.Shared.Remoting.Exceptions
{
    /// <summary>
    /// Exception occured when a message type is unexpected.
    /// </summary>
    public class UnexpectedMessageException : TorrovioRemotingException
    {
        /// <summary>
        /// The single string argument is the object id, and the message stays the default.
        /// </summary>
        public UnexpectedMessageException( string objectId ) : base( objectId ) { }

        public UnexpectedMessageException( string message, string objectId ) : base( message, objectId ) { }
    }
}
