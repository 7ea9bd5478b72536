using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Configurations.Models;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Reads the IdP client details from the server of a configuration.
    /// </summary>
    public interface IRobotManagerIdpMetadataService
    {
        /// <summary>
        /// The client details; null when the server gives none.
        /// </summary>
        Task<ClientDetailsResponseModel> GetIdpClientDetails(IdpConfiguration configuration);
    }
}
