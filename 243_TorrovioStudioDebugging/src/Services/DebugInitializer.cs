/*
 * Connects the debug UI controller to the breakpoint service: Initialize passes the injected
 * breakpoint service to the controller. The class is registered only for the Studio container and
 * also implements IStartupInitialization.
 */
using RaltaRix.Automation.Debugging;
using RaltaRix.Design.Debugging;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(IDebugInitializer), ServiceType.Silent, SupportedContainers.Studio)]
    public class DebugInitializer : IDebugInitializer, IStartupInitialization
    {
        private readonly IBreakpointService mBreakpointService;
        private readonly IDebugUIController mDebugUiController;

        public DebugInitializer(IBreakpointService breakpointService, IDebugUIController debugUiController)
        {
            mBreakpointService = breakpointService;
            mDebugUiController = debugUiController;
        }

        public void Initialize()
        {
            mDebugUiController.Initialize(mBreakpointService);
        }
    }
}
