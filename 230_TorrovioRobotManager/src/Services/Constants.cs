using Torrovio.RaltaRix;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// The containers the robot manager's services are registered in.
    /// </summary>
    public static class Constants
    {
        public const SupportedContainers RUNTIME = SupportedContainers.Runtime;
        public const SupportedContainers DEV = SupportedContainers.Development;
        public const SupportedContainers DESIGN_MODE = SupportedContainers.DesignTime | SupportedContainers.Studio; // the studio designs: its AI callers (assistant, script query, global container, script code) take the AI service
        public const SupportedContainers APPLICATION = SupportedContainers.Application;
        public const SupportedContainers ALL = SupportedContainers.ALL;
    }
}
