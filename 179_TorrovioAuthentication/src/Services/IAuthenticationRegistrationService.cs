using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Registers the authentication services in a container.
    /// </summary>
    public interface IAuthenticationRegistrationService
    {
        void LoadContainerServices(IDIContainer container);
    }
}
