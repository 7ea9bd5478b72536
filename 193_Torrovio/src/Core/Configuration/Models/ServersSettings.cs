/*
 * Wraps the list of server entries; Server is null until bound.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Configuration.Models
{
    public class ServersSettings
    {
        public List<ServerSettings> Server { get; set; }
    }
}
