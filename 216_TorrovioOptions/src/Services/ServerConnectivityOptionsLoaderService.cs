using System;
using RaltaRix.Server.Configuration;
using Torrovio.Core.Services;
using Torrovio.Options.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The servers of the configuration (each one the server connection service holds an item for).
    /// </summary>
    [Service(typeof(IServerConnectivityOptionsLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ServerConnectivityOptionsLoaderService : IServerConnectivityOptionsLoaderService
    {
        private readonly IServerConnectionService mServerConnectionService;

        public ServerConnectivityOptionsLoaderService(IServerConnectionService serverConnectionService)
        {
            mServerConnectionService = serverConnectionService;
        }

        public ServerConnectivityOptionsModel GetModel()
        {
            var model = new ServerConnectivityOptionsModel();
            foreach (ServerType serverType in Enum.GetValues(typeof(ServerType)))
            {
                ServerConfigurationItem item = mServerConnectionService.GetServerConfigurationItem(serverType);
                if (item == null)
                {
                    continue;
                }

                model.Servers.Add(new ServerOptionsModel
                {
                    ServerType = serverType,
                    Enabled = item.Enabled,
                    BaseUrl = item.BaseUrl,
                    ProxyAddress = item.ProxyUriString
                });
            }
            return model;
        }
    }
}
