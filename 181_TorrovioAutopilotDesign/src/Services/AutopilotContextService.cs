/*
 * Decides whether an Autopilot capability or requirement provider may run in the current studio
 * state. A capability is first checked against its profile, when one exists, and then asked
 * itself. A provider is checked in a fixed order: whether it is enabled, then whether it needs an
 * open project, a robot manager connection or a stopped design state. The out result names the
 * check that decided, so callers can tell the user why something cannot run.
 */
using System;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotContextService), ServiceType = ServiceType.Cached)]
    public class AutopilotContextService : IAutopilotContextService
    {
        #region Private members

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ICapabilityProfileService mCapabilityProfileService;
        private readonly IAutopilotConnectionService mAutopilotConnectionService;
        private readonly IDebuggerService mDebuggerService;
        private readonly IRuntimeService mRuntimeService;

        #endregion

        #region Constructor(s)

        public AutopilotContextService(IWorkspaceIndexService workspaceIndexService, ICapabilityProfileService capabilityProfileService, 
            IAutopilotConnectionService autopilotConnectionService, IDebuggerService debuggerService,
            IRuntimeService runtimeService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mCapabilityProfileService = capabilityProfileService;
            mAutopilotConnectionService = autopilotConnectionService;
            mDebuggerService = debuggerService;
            mRuntimeService = runtimeService;

        }

        #endregion

        #region IAutopilotContextService implementation

        public bool CanExecute(IAutopilotRequirementProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            // The reason is discarded; only the yes or no answer is returned.
            return InternalCanExecute(provider, out _);
        }

        public bool CanExecute(ICapability capability, out AutopilotContextResult result)
        {
            if (capability == null)
                throw new ArgumentNullException(nameof(capability));

            var profile = mCapabilityProfileService.GetCapabilityProfile(capability);
            
            // A capability without a profile skips every requirement check and depends only on its
            // own CanExecute.
            if(profile != null)
            {
                if (!InternalCanExecute(profile, out result))
                    return false;
            }

            // Once the profile passes, the result is Capability whether CanExecute then returns
            // true or false.
            result = AutopilotContextResult.Capability;
            return capability.CanExecute();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks stop at the first failure, so their order decides the reported result; a disabled
        /// provider that also needs an open project reports Disabled. A null provider passes with
        /// Success.
        /// </summary>
        private bool InternalCanExecute(IAutopilotRequirementProvider provider, out AutopilotContextResult result)
        {
            if (provider != null)
            {
                if (!provider.IsEnabled)
                {
                    result = AutopilotContextResult.Disabled;
                    return false;
                }

                if(provider.Requires.HasFlag(AutopilotRequirement.ProjectOpen) && !mWorkspaceIndexService.IsOpen())
                {
                    result = AutopilotContextResult.OpenProjectRequired;
                    return false;
                }

                if(provider.Requires.HasFlag(AutopilotRequirement.RobotManager) && !mAutopilotConnectionService.IsConnected)
                {
                    result = AutopilotContextResult.RobotManagerRequired;
                    return false;
                }

                if(provider.Requires.HasFlag(AutopilotRequirement.DesignState))
                {
                    // Design state needs the debugger Stopped and the runtime not running; either
                    // one alone fails the check.
                    if(mDebuggerService.State != DebuggerState.Stopped || mRuntimeService.IsRunning)
                    {
                        result = AutopilotContextResult.DesignStateRequired;
                        return false;
                    }
                    
                }
            }

            result = AutopilotContextResult.Success;
            return true;
        }

        #endregion
    }
}
