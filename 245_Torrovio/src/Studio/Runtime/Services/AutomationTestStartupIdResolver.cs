/*
 * Holds a startup id set supplied by the caller for an automation test run and serves it through
 * the base resolver's context filtering. Initialize must be called before GetStartupIds, which
 * throws otherwise. A null set is rejected in Initialize.
 */
using System;
using System.Collections.Generic;

using Torrovio.Shared;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IAutomationTestStartupIdResolver), ServiceType.Transient, SupportedContainers.DesignRunActiveLink)]
    public class AutomationTestStartupIdResolver : BaseStartupIdResolver, IAutomationTestStartupIdResolver
    {
        private IEnumerable<ComponentIdentity> mStartupIds;

        public AutomationTestStartupIdResolver(IContextHelperService contextHelper) : base(contextHelper)
        {
        }

        public void Initialize(IEnumerable<ComponentIdentity> startupIds)
        {
            // The sequence is stored as given, so a lazy sequence is enumerated again on each use.
            mStartupIds = startupIds ?? throw new ArgumentNullException(nameof(startupIds));
        }

        public override IEnumerable<ComponentIdentity> GetStartupIds()
        {
            if (mStartupIds is null)
            {
                throw new ApplicationException($"Service {nameof(IAutomationTestStartupIdResolver)} has not been initialized.");
            }

            return mStartupIds;
        }
    }
}
