using System;
using System.ComponentModel.Design;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Typed access to services.
    /// </summary>
    public static class ServiceProviderExtension
    {
        /// <summary>
        /// The service of type T, or default; with throwOnError set, a missing service throws.
        /// </summary>
        public static T GetService<T>(this IServiceProvider serviceProvider, bool throwOnError = false)
        {
            object service = serviceProvider?.GetService(typeof(T));
            if (service is T result)
                return result;
            if (throwOnError)
                throw new ServiceNotAvailableException(typeof(T));
            return default(T);
        }

        /// <summary>
        /// Adds the service under its type T.
        /// </summary>
        public static void AddService<T>(this IServiceContainer serviceContainer, T service, bool promote = false)
        {
            if (serviceContainer == null)
                throw new ArgumentNullException(nameof(serviceContainer));
            serviceContainer.AddService(typeof(T), service, promote);
        }
    }
}
