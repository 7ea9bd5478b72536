/*
 * Typed service lookup: a service that is missing, or is not a T, counts as absent. An absent
 * service throws ApplicationException, unless throwOnNull is false, in which case default is
 * returned.
 */
namespace Torrovio.Studio.Shared.Extensions
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider, bool throwOnNull = true)
        {
            var service = serviceProvider.GetService(typeof(T));

            var value = service is T result ? result : default;

            if (value is null && throwOnNull)
            {
                throw new ApplicationException($"Service {typeof(T)} is not available.");
            }

            return value;
        }
    }
}
