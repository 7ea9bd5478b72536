/*
 * Registers a custom channel's services into a dependency container.
 */
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Shared.Remoting.Services
{
    public interface ICustomChannelRegistration
    {
        void RegisterServices(Torrovio.Shared.IDIContainer container);
    }
}
