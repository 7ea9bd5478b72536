/*
 * Signals a remote splash screen to show or hide by setting a named event. The two event names are
 * assigned through properties beforehand. A blank name makes the call do nothing, and failures
 * while setting the event are logged rather than passed to the caller.
 */
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Threading;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IRuntimeSplashScreenService), ServiceType.Plugin, SupportedContainers.Runtime)]
    public class RuntimeSplashScreenService : IRuntimeSplashScreenService
    {
        private readonly IWaitService mWaitService;
        private readonly ILogger mLogger;

        public RuntimeSplashScreenService(IWaitService waitService, ILogger logger)
        {
            mWaitService = waitService;
            mLogger = logger;
        }

        /// <summary>
        /// The show and hide names are independent, so leaving one blank turns off just that
        /// signal.
        /// </summary>
        public string RemoteShowEventName { get; set; }
        public string RemoteHideEventName { get; set; }

        public void ShowRemoteSplashScreen() => SetRemoteSplashScreenEvent(RemoteShowEventName);
        public void HideRemoteSplashScreen() => SetRemoteSplashScreenEvent(RemoteHideEventName);

        protected internal void SetRemoteSplashScreenEvent(string eventName)
        {
            // A null or whitespace name returns before logging or touching the wait service.
            if (string.IsNullOrWhiteSpace(eventName)) return;
            mLogger.LogInformation<RuntimeSplashScreenService>(RuntimeLoggerConsts.RUNTIME, $"Setting event to show/hide remote splash screen. Mutex: {eventName}");
            try
            {
                mWaitService.SetNamedEvent(eventName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // May occur if the caller has closed the event handle for whatever
                // reason. Nothing to do.
            }
            catch (Exception exc)
            {
                // Any other failure is logged with the event name, and the method returns
                // normally.
                mLogger.LogError<RuntimeSplashScreenService>(RuntimeLoggerConsts.RUNTIME, exc, $"Error while setting event to show/hide remote splash screen. Mutex: {eventName}");
            }
        }
    }
}
