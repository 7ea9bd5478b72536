/*
 * Keeps one process-wide IServiceProvider, set by Initialize, and resolves services from it. Both
 * lookups return null instead of throwing when called before Initialize, so callers must be ready
 * for null.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Provides access to services registered in the dependency injection container.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Shared static state: a later Initialize call replaces the provider for every caller.
        /// </summary>
        private static IServiceProvider mServiceProvider;

        /// <summary>
        /// Initializes the service locator with the specified service provider.
        /// </summary>
        /// <param name="serviceProvider">The service provider to use for resolving services.</param>
        public static void Initialize(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }
        /// <summary>
        /// Gets a service of the specified type from the service provider.
        /// </summary>
        /// <typeparam name="T">The type of service to retrieve.</typeparam>
        /// <returns>The requested service instance, or null if not found.</returns>
        public static T GetService<T>() where T : class
        {
            // The as cast also returns null when the resolved object is not a T.
            return mServiceProvider?.GetService(typeof(T)) as T;
        }
        /// <summary>
        /// Gets a service of the specified type from the service provider.
        /// </summary>
        /// <param name="serviceType">The type of service to retrieve.</param>
        /// <returns>The requested service instance, or null if not found.</returns>
        public static object GetService(Type serviceType)
        {
            // A null service type returns null rather than being passed to the provider.
            if (mServiceProvider == null || serviceType == null)
                return null;
            return mServiceProvider.GetService(serviceType);
        }
    }
}
