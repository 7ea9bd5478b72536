using System;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.ViewModels
{
    /// <summary>
    /// Gives views and behaviors, which are not made by the container, the services of the container the
    /// registration service set up.
    /// </summary>
    public static class ViewModelLocator
    {
        private static IDIProvider sProvider;

        /// <summary>
        /// Sets the container the services are resolved from.
        /// </summary>
        public static void Initialize(IDIProvider provider)
        {
            sProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// The service of the given type, or null where none is registered or the locator is not initialized.
        /// </summary>
        public static object GetService(Type serviceType)
        {
            return sProvider?.TryGetInstance(serviceType);
        }
    }
}
