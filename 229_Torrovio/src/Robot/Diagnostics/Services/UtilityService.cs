/*
 * Routes utility requests to the diagnostics service that owns the utility, and tells subscribers
 * when a utility opens or hides. The owner is found by scanning ServiceInfoContainer's service
 * infos for one whose Utilities contains the given utility.
 */
using System;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Robot.Diagnostics.ViewModels;

namespace Torrovio.Robot.Diagnostics.Services
{
    [Registration(RegistrationType.Singleton, typeof(IUtilityService))]
    public class UtilityService : IUtilityService
    {
        private readonly IServiceInfoContainer mServiceInfoContainer;

        public UtilityService(ISubscriberService<IUtilityEvents> subscription, IServiceInfoContainer serviceInfoContainer)
        {
            Subscription = subscription;
            mServiceInfoContainer = serviceInfoContainer;
        }

        public ISubscriberService<IUtilityEvents> Subscription { get; }

        public IDiagnosticsService GetDiagnosticsService(IUtilityInfo utilityInfo)
        {
            IDiagnosticsService cachedService = null;
            foreach (IServiceInfo serviceInfo in mServiceInfoContainer.GetServiceInfos())
            {
                // The loop keeps going after a match, so if several service infos list the
                // utility, the last one wins; Contains uses Equals, which the info classes shown
                // leave as reference equality.
                if (serviceInfo.Utilities.Contains(utilityInfo))
                {
                    cachedService = mServiceInfoContainer.GetDiagnosticsService(serviceInfo.Type);
                }
            }
            // Also reached when the container returns null for a matched service.
            if (cachedService == null)
            {
                throw new ApplicationException("Failed to find diagnostics service matching " + utilityInfo.Name);
            }
            return cachedService;
        }

        public void OpenUtility(IUtilityInfo utilityInfo)
        {
            IDiagnosticsService diagnosticsService = GetDiagnosticsService(utilityInfo);
            // Subscribers are told only after activation returns; an exception from lookup or
            // activation reaches the caller and no notification is sent.
            diagnosticsService.ActivateUtility(utilityInfo);
            foreach (IUtilityEvents subscriber in Subscription.Subscribers)
            {
                subscriber.NotifyUtilityOpen(utilityInfo);
            }
        }

        public void HideUtility(IUtilityInfo utilityInfo)
        {
            // Hiding only notifies subscribers; no diagnostics service is looked up or called.
            foreach (IUtilityEvents subscriber in Subscription.Subscribers)
            {
                subscriber.NotifyUtilityHide(utilityInfo);
            }
        }
    }
}
