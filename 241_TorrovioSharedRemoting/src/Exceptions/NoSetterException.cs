/*
 * Remoting exception that also carries the name of the property and type involved.
 */
namespace Torrovio.Shared.Remoting.Exceptions
{
    public class NoSetterException : TorrovioRemotingException
    {
        public string PropertyName { get; }

        public string? TypeName { get; set; }

        public NoSetterException( string objectId ) : base( objectId ) { }

        public NoSetterException( string message, string objectId ) : this( message, objectId, null, null ) { }

        /// <summary>
        /// The two-argument constructor routes here with both names null; only this overload sets
        /// them.
        /// </summary>
        public NoSetterException( string message, string objectId, string propertyName, string? typeName ) : base( message, objectId )
        {
            this.PropertyName = propertyName;
            this.TypeName = typeName;
        }
    }
}
