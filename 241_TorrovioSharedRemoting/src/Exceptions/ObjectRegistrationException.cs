using System;

namespace Torrovio.Shared.Remoting.Exceptions
{
    /// <summary>
    /// This is not a TorrovioRemotingException, so handlers for that base type do not catch it.
    /// </summary>
    public class ObjectRegistrationException : Exception
    {
        public ObjectRegistrationException( string message ) : base( message ) { }
    }
}
