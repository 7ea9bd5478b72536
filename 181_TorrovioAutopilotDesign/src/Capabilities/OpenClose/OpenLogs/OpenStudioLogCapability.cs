/*
 * Opens the studio's own log, whose path is the logger's current log file name, through the shared
 * open-log flow.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs
{
    [Service(typeof(IOpenStudioLogCapability), ServiceType.Capability)]
    public class OpenStudioLogCapability : BaseOpenLogCapability, IOpenStudioLogCapability
    {
        public OpenStudioLogCapability(IDIProvider diProvider)
            : base(diProvider)
        { }

        protected override string GetLogPath()
        {
            return Logger.LogFileName;
        }
    }
}
