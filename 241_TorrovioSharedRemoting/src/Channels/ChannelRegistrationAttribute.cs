/*
 * Attribute placed on a class to name the type that performs that client's service registrations.
 * The constructor rejects a null type, so every instance carries a non-null
 * RegistrationServiceType for any code that reads the attribute.
 */
using System;

namespace Torrovio.Shared.Remoting.Channels
{
    /// <summary>
    /// Mark the remoting client type this attribute to reference the
    /// service that will make the registration calls on the client side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChannelRegistrationAttribute : Attribute
    {
        /// <summary>
        /// The registration service type that will register services needed by
        /// the <see cref="Client.IRemotingClient"/>.
        /// </summary>
        public Type RegistrationServiceType { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="registrationServiceType">The registration service type.</param>
        public ChannelRegistrationAttribute(Type registrationServiceType)
        {
            // A null type throws when the attribute is constructed, which happens when the
            // attribute is read through reflection.
            RegistrationServiceType = registrationServiceType ?? throw new ArgumentNullException(nameof(registrationServiceType));
        }
    }
}
