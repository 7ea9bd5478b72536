using System;

namespace Torrovio.Shared.Extensions
{
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// The service of type <typeparamref name="T"/>, or the default when the provider has none.
        /// </summary>
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));
            return serviceProvider.GetService(typeof(T)) is T service ? service : default(T);
        }
    }
}
