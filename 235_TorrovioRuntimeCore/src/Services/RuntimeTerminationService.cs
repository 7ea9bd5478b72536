/*
 * Shuts the runtime down in two stages. A graceful application shutdown is requested at once,
 * while a delayed timer action kills the process after the given timeout.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Runtime.Core;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IRuntimeTerminationService), SupportedContainers = SupportedContainers.Runtime | SupportedContainers.RuntimeUnattended | SupportedContainers.Studio)]
    public class RuntimeTerminationService : IRuntimeTerminationService
    {
        private readonly ILogger mLogger;
        private readonly ITimerService mTimerService;
        private readonly IApplicationTerminationService mApplicationTerminationService;

        public RuntimeTerminationService(ILogger logger, ITimerService timerService, IApplicationTerminationService applicationTerminationService)
        {
            mLogger = logger;
            mTimerService = timerService;
            mApplicationTerminationService = applicationTerminationService;
        }

        public void Terminate(int timeout)
        {
            mLogger.LogDebug<RuntimeTerminationService>(RuntimeLoggerConsts.RUNTIME, $"Terminating runtime in {timeout} ms");
            // The kill fallback is armed before Shutdown is called, so it is in place even if
            // shutdown blocks; for example Terminate(5000) kills the app 5000 ms later if the
            // process is still running.
            mTimerService.RunDelayedAction(TimedShutdownCallback, timeout);
            mLogger.LogDebug<RuntimeTerminationService>(RuntimeLoggerConsts.RUNTIME, $"Issuing application exit");
            mApplicationTerminationService.Shutdown();
        }

        protected internal void TimedShutdownCallback()
        {
            mLogger.LogDebug<RuntimeTerminationService>(RuntimeLoggerConsts.RUNTIME, $"Issuing application exit");
            // Forced termination, invoked by the timer scheduled in Terminate.
            mApplicationTerminationService.Kill();
        }
    }
}
