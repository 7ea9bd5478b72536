/*
 * Passes GetFiles to the project directory file collector once Initialize has fetched one from the
 * DI provider. Before that, or if the fetch yields null, it passes the call to the collector taken
 * from IOriginalServiceProvider.
 */
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deploy
{
    public interface IDeployDirectoryFileCollector : IDirectoryFileCollector
    {
        void Initialize();
    }

    /// <summary>
    /// File services that delegate to Designer Studio project services when available and else to provided service.
    /// </summary>
    public class DeployDirectoryFileCollector : IDeployDirectoryFileCollector
    {
        private readonly IDIProvider mDiProvider;
        private readonly IDirectoryFileCollector mDirectoryFileCollector;
        /// <summary>
        /// Not readonly, because Initialize fills it after construction; it stays null until then.
        /// </summary>
        private IProjectDirectoryFileCollector mProjectDirectoryFileCollector;

        public DeployDirectoryFileCollector(IDIProvider diProvider, IOriginalServiceProvider originalServiceProvider)
        {
            mDiProvider = diProvider;
            // Resolved eagerly here, from the provider's own separate container rather than the
            // container that holds this class.
            mDirectoryFileCollector = originalServiceProvider.GetInstance<IDirectoryFileCollector>();
        }

        public void Initialize()
        {
            mProjectDirectoryFileCollector = mDiProvider.GetInstance<IProjectDirectoryFileCollector>();
        }

        private IDirectoryFileCollector GetService()
        {
            return mProjectDirectoryFileCollector ?? mDirectoryFileCollector;
        }

        public IEnumerable<string> GetFiles(string path, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
        {
            return GetService().GetFiles(path, excludePatterns, includePatterns);
        }
    }
}
