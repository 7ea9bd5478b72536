namespace Torrovio.Shared.Remoting.Exceptions
{
    /// <summary>
    /// Exception when a specified object is not found.
    /// </summary>
    public class ObjectNotFoundException : TorrovioRemotingException
    {
        /// <summary>
        /// The single argument is the object id, and the message stays the default.
        /// </summary>
        public ObjectNotFoundException( string objectId ) : base( objectId ) { }

        public ObjectNotFoundException( string message, string objectId ) : base( message, objectId ) { }
    }
}
