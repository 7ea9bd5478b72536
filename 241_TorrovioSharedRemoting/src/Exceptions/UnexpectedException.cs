/*
 * Remoting exception whose constructors forward unchanged to the base, carrying an object ID.
 */
namespace Torrovio.Shared.Remoting.Exceptions
{
    public class UnexpectedException : TorrovioRemotingException
    {
        public UnexpectedException( string objectId ) : base( objectId ) { }

        public UnexpectedException( string message, string objectId ) : base( message, objectId ) { }
    }
}
