using Torrovio.Options.Models;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// Reads the servers of the configuration for the server connectivity page.
    /// </summary>
    public interface IServerConnectivityOptionsLoaderService
    {
        ServerConnectivityOptionsModel GetModel();
    }
}
