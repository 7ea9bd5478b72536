/*
 * Runs the Initialize method of every registered service whose implementing type is
 * IDelayedInitialization, at most once per instance of this service. It asks the DI provider for
 * the registered services, resolves each matching one by its service type and calls Initialize on
 * it. A lock together with a flag keeps concurrent or repeated calls from initializing anything
 * twice.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Provides a method for initializing specific services after the application has started i.e. after all referenced assemblies are loaded.
    /// </summary>
    [Service(typeof(IDelayedInitializationService), ServiceType.Singleton, SupportedContainers.ServiceContainer)]
    public class DelayedInitializationService: IDelayedInitializationService
    {
        /// <summary>
        /// Set only after the loop completes, so if any Initialize call throws, the flag stays
        /// false and the next call runs every initializer again.
        /// </summary>
        private bool mInitialized = false;
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Serializes calls so one thread's initialization finishes before another thread reads the
        /// flag.
        /// </summary>
        private object mSyncObject = new object();

        /// <summary>
        /// Initializes the delayed initialization service.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public DelayedInitializationService(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Initializes the previously registered services.
        /// </summary>
        public void InitializeServices()
        {
            lock (mSyncObject)
            {
                if (!mInitialized)
                {
                    IEnumerable<ServiceInformation> servicesInformationCollection = mDIProvider.GetRegisteredServices();

                    foreach (ServiceInformation serviceInformation in servicesInformationCollection)
                    {
                        // The filter uses the implementing type, but the instance is resolved by
                        // service type, so the provider returns the registered singleton or its
                        // equivalent rather than a new concrete object.
                        if (typeof(IDelayedInitialization).IsAssignableFrom(serviceInformation.ImplementingType))
                        {
                            //API is called for each Service that IDelayedInitialization
                            IDelayedInitialization delayedService = (IDelayedInitialization)mDIProvider.GetInstance(serviceInformation.ServiceType);
                            delayedService.Initialize();
                        }
                    }

                    // Later calls find the flag set and return without doing anything.
                    mInitialized = true;
                }
            }
        }
    }
}
