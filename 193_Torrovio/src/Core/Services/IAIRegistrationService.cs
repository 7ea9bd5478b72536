using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Registers the AI services in a container.
    /// </summary>
    public interface IAIRegistrationService
    {
        void RegisterServices(IDIContainer container);
    }
}
