/*
 * Forwards bulk enable, disable and remove requests to the breakpoint service, so these calls get
 * the same lazy load, per-breakpoint events and single save that those methods perform.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// Singleton whose only state is the injected breakpoint service, which is also a singleton, so
    /// both act on the same breakpoint list.
    /// </summary>
    [Service(typeof(IBreakpointsManagerService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class BreakpointsManagerService : IBreakpointsManagerService
    {
        private readonly IBreakpointService mBreakpointService;

        public BreakpointsManagerService(IBreakpointService breakpointService)
        {
            mBreakpointService = breakpointService;
        }

        public void EnableAllBreakpoints()
        {
            mBreakpointService.EnableAllBreakpoints();
        }

        public void DisableAllBreakpoints()
        {
            mBreakpointService.DisableAllBreakpoints();
        }

        public void RemoveAllBreakpoints()
        {
            mBreakpointService.RemoveAllBreakpoints();
        }
    }
}
