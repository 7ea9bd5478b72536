/*
 * Registers the services a given channel type needs into a dependency container.
 */
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IChannelRegistrationService
    {
        void RegisterServices(Torrovio.Shared.IDIContainer container, global::System.Type channelType);
    }
}
