/*
 * Opens the robot runtime log, which is looked for in the same folder as the studio log.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.IO;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs
{
    [Service(typeof(IOpenRuntimeLogCapability), ServiceType.Capability)]
    public class OpenRuntimeLogCapability : BaseOpenLogCapability, IOpenRuntimeLogCapability
    {
        private const string TORROVIO_ROBOT_RUNTIME_LOG_FILENAME = "TorrovioRobotRuntime.log";

        public OpenRuntimeLogCapability(IDIProvider diProvider)
            : base(diProvider)
        { }

        protected override string GetLogPath()
        {
            // Example: for a studio log at dir\Studio.log, this yields
            // dir\TorrovioRobotRuntime.log. A null directory becomes empty, leaving just the bare
            // file name as a relative path.
            return Path.Combine(Path.GetDirectoryName(Logger.LogFileName) ?? string.Empty, TORROVIO_ROBOT_RUNTIME_LOG_FILENAME);
        }
    }
}
