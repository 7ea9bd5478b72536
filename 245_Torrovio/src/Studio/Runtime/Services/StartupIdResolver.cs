/*
 * Finds the components the runtime starts with. It takes the design-component files from the
 * workspace index, drops those that are project asset items, and keeps the files the startup
 * analyzer flags, returning each as a ComponentIdentity. The result is a deferred LINQ query, so
 * the index, the asset manager and the analyzer are consulted each time a caller enumerates it,
 * not when GetStartupIds returns.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;
using Torrovio.Runtime.Core.Services;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IStartupIdResolver), ServiceType.Singleton, SupportedContainers.Studio)]
    public class StartupIdResolver : BaseStartupIdResolver
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IStartupFileAnalyzer mStartupFileAnalyzer;
        private readonly IAssetManager mAssetManager;

        public StartupIdResolver(IWorkspaceIndexService workspaceIndexService, IStartupFileAnalyzer startupFileAnalyzer, IContextHelperService contextHelper, IAssetManager assetManager)
            : base(contextHelper)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mStartupFileAnalyzer = startupFileAnalyzer;
            mAssetManager = assetManager;
        }

        public override IEnumerable<ComponentIdentity> GetStartupIds()
        {
            IEnumerable<FileInformation> allFiles = mWorkspaceIndexService.GetAllFiles()
                .Where(f => f.Type == DesignerType.DesignComponent); // Note: This approach only searches .ocf files for startup files.  Asset files don't exist in the index.
            allFiles = allFiles.Where(f => !mAssetManager.IsProjectAssetItem(f.Path));

            return allFiles
                .Where(f => mStartupFileAnalyzer.IsStartupFile(f.Id))
                .Select(f => new ComponentIdentity(f.Id));
        }
    }
}
