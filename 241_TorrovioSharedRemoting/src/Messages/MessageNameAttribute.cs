using System;

namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Specified and retrieves the constant message name associated with a remoting message.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class )]
    public class MessageNameAttribute : Attribute
    {
        public string MessageName { get; }

        public MessageNameAttribute( string messageName )
        {
            // Blank and whitespace-only names are rejected as well as null, all reported as
            // ArgumentNullException, so every message type gets a usable name.
            if ( string.IsNullOrWhiteSpace( messageName ) )
            {
                throw new ArgumentNullException( nameof( messageName ) );
            }

            this.MessageName = messageName;
        }
    }
}
