/*
 * Holds the server URL setting, bound by a Configuration attribute to a user-scoped configuration
 * store.
 */
using Torrovio.Shared;

namespace RaltaRix.Interactions.Models
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.User)]
    public class RoboticsConfigModel
    {
        public const string ROBOTICS_CONFIG = "Robotics";
        public string TorrovioServerUrl { get; set; }
    }

}
