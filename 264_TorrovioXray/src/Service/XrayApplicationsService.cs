/*
 * Collects application providers, at most one per concrete type, behind the single provider
 * interface and relays their created and destroyed events as its own. Every dictionary access
 * locks the dictionary's SyncRoot.
 */
using RaltaRix;
using RaltaRix.Services;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrovio.Xray.Service
{
    public class XrayApplicationsService : IXrayApplicationsService
    {
        private readonly Dictionary<Type, IXrayApplicationProvider> mApplicationProviders = new Dictionary<Type, IXrayApplicationProvider>();

        public event GeneralTargetEventHandler ApplicationCreated;
        public event GeneralTargetEventHandler ApplicationDestroyed;

        public ICollection<IXrayApplication> GetXrayApplications(bool includeChildApps)
        {
            List<IXrayApplication> xrayApplications = new List<IXrayApplication>();

            lock (((ICollection)mApplicationProviders).SyncRoot)
            {
                foreach (IXrayApplicationProvider xrayApplicationProvider in mApplicationProviders.Values)
                {
                    // Each provider is queried while the lock is held, and the results are
                    // concatenated in dictionary order; with no providers the list is empty.
                    xrayApplications.AddRange(xrayApplicationProvider.GetXrayApplications(includeChildApps));
                }
            }
            return xrayApplications;
        }

        public bool ContainsApplicationProvider(Type providerType)
        {
            lock (((ICollection)mApplicationProviders).SyncRoot)
            {
                return mApplicationProviders.ContainsKey(providerType);
            }
        }

        public void AddApplicationProvider(IXrayApplicationProvider applicationProvider)
        {
            // Events are subscribed before the duplicate check, so a second provider of an already
            // registered type is not stored, but its events are still relayed.
            applicationProvider.ApplicationCreated += OnApplicationCreated;
            applicationProvider.ApplicationDestroyed += OnApplicationDestroyed;

            lock (((ICollection)mApplicationProviders).SyncRoot)
            {
                // Keyed by the runtime type, so ContainsApplicationProvider and
                // GetApplicationProvider need the concrete class, not an interface it implements.
                if (!mApplicationProviders.ContainsKey(applicationProvider.GetType()))
                {
                    mApplicationProviders.Add(applicationProvider.GetType(), applicationProvider);
                }
            }
        }

        public IXrayApplicationProvider GetApplicationProvider(Type providerType)
        {
            lock (((ICollection)mApplicationProviders).SyncRoot)
            {
                if (mApplicationProviders.ContainsKey(providerType))
                {
                    return mApplicationProviders[providerType];
                }
            }
            // Null when no provider of exactly that type is registered.
            return null;
        }

        private void OnApplicationCreated(object sender, GeneralTargetEventArgs args)
        {
            // The provider's sender is passed on unchanged, so handlers can tell which provider
            // raised the event.
            ApplicationCreated?.Invoke(sender, args);
        }

        private void OnApplicationDestroyed(object sender, GeneralTargetEventArgs args)
        {
            ApplicationDestroyed?.Invoke(sender, args);
        }

    }
}
