/*
 * Supplies the fallbacks for the three deployment wrappers: IFileService, IDirectoryService and
 * IDirectoryFileCollector. They come from a private container built on the first request and
 * reused afterwards; asking for any other type throws ApplicationException.
 */
using System;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;

namespace Torrovio.Deploy
{
    public class DeployOriginalServiceProvider : IOriginalServiceProvider
    {
        private IDIContainer mContainer;
        private readonly Type[] mReplacedTypes = new[] {typeof(IFileService), typeof(IDirectoryService), typeof(IDirectoryFileCollector)};

        public void Initialize(params Type[] replacedTypes)
        {
        }

        public T GetInstance<T>()
        {
            if (!mReplacedTypes.Contains(typeof(T)))
            {
                throw new ApplicationException($"Type: '{typeof(T)}' has not been replaced.  Please obtain instance from applications primary DI Container.");
            }
            if (mContainer == null)
            {
                // Built only on the first allowed request; DirectoryFileCollector is added after
                // ResolveDependencies has run.
                mContainer = new DIContainer();
                mContainer.RegisterCoreServices();
                mContainer.ResolveDependencies();
                mContainer.AddSingleton<IDirectoryFileCollector, DirectoryFileCollector>();
            }
            return mContainer.GetInstance<T>();
        }
    }
}
