using System.Collections.Generic;
using Torrovio.RaltaRix.Configuration;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// The servers the studio can connect to, as the server connectivity page shows them.
    /// </summary>
    public class ServerConnectivityOptionsModel
    {
        public List<ServerOptionsModel> Servers { get; } = new List<ServerOptionsModel>();
    }

    /// <summary>
    /// One server of the configuration: whether the studio connects to it, where, and through which proxy.
    /// </summary>
    public class ServerOptionsModel
    {
        public ServerType ServerType { get; set; }

        public bool Enabled { get; set; }

        public string BaseUrl { get; set; }

        public string ProxyAddress { get; set; }
    }
}
