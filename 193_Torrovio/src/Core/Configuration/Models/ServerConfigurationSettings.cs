/*
 * Wraps the servers list; Servers stays null until bound.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class ServerConfigurationSettings
    {
        public ServersSettings Servers { get; set; }
    }
}
