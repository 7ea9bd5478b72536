/*
 * Resolves only file and directory services, taken from a private container of core services, and
 * refuses every other type. That container is built on the first allowed request and then reused
 * for the provider's lifetime, so every instance comes from the same container.
 */
using System;
using System.Collections.Generic;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public class UpgradeOriginalServiceProvider : IOriginalServiceProvider
    {
        /// <summary>
        /// List of types that should be handled by this class.
        /// All other types should be obtained from the applications primary DIContainer (and ignored here).
        /// As more services are replaced, this list should be modified to match the newly replaced services.
        /// </summary>
        private readonly Type[] mReplacedTypes = new[] { typeof(IFileService), typeof(IDirectoryService) };

        private IDIContainer mContainer;

        /// <summary>
        /// Initialize services.
        /// Not used in this implementation, as the types are hard coded (no need to initialize other dependencies).
        /// </summary>
        public void Initialize(params Type[] replacedTypes)
        {
            // NA
        }

        /// <summary>
        /// Return a service instance based on the provided typeof(T).
        /// If type is not handled by this container (not in the internal 'replacedTypes' list), an exception is thrown.
        /// </summary>
        /// <exception cref="ApplicationException">If the provided type is not allowed to be resolved by this provider.</exception>
        /// <typeparam name="T">Service type to retrieve</typeparam>
        public T GetInstance<T>()
        {
            // Membership is an exact type match, so a derived or implementing type passed as T is
            // refused.
            if (!mReplacedTypes.Contains(typeof(T)))
            {
                throw new ApplicationException($"Type: '{typeof(T)}' has not been replaced.  Please obtain instance from applications primary DI Container.");
            }

            // A refused type never causes the container to be built, because the check runs first.
            if (mContainer == null)
            {
                mContainer = new DIContainer();
                mContainer.RegisterCoreServices();

                // this is critical, otherwise all core services are not replaced
                mContainer.ResolveDependencies();
            }

            return mContainer.GetInstance<T>();
        }
    }
}
