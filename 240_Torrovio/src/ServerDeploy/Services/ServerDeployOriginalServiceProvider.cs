/*
 * Supplies the file and directory services from a separate DI container that holds only core
 * services and is built on the first request. Requests for any other type throw and point callers
 * to the main container. Initialize ignores its argument, so the list of replaced types is fixed.
 */
using System;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;

namespace Torrovio.ServerDeploy.Services
{
    /// <inheritdoc cref="IOriginalServiceProvider" />
    public class ServerDeployOriginalServiceProvider : IOriginalServiceProvider
    {
        readonly Type[] mReplacedTypes = new[] { typeof(IFileService), typeof(IDirectoryService) };

        private IDIContainer mContainer = null;

        /// <inheritdoc/>
        public void Initialize(params Type[] replacedTypes)
        {
            //do nothing...
        }

        /// <inheritdoc/>
        public T GetInstance<T>()
        {
            if (!mReplacedTypes.Contains(typeof(T)))
                throw new ApplicationException($"Type: '{typeof(T)}' has not been replaced.  Please obtain instance from applications primary DI Container.");

            if (mContainer == null)
            {
                mContainer = new DIContainer();
                // Core services are registered and dependencies resolved before the first instance
                // is taken from this container.
                mContainer.RegisterCoreServices();
                mContainer.ResolveDependencies();
            }

            return mContainer.GetInstance<T>();
        }
    }


}
