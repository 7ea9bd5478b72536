/*
 * Decides whether a component, given by id, should start at runtime, either through its own
 * StartAtRuntime flag or a StartMyDay option other than None. An open designer is read from its
 * live design component; otherwise the workspace index locates the file so the flag can be read
 * from disk, and the StartMyDay property is read from the component info service only when that
 * flag is false. An unknown file id is logged and treated as not a startup file.
 */
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(IStartupFileAnalyzer), ServiceType.Global, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class StartupFileAnalyzer : IStartupFileAnalyzer
    {
        #region Fields

        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoReader mComponentInfoReader;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ILogger mLogger;
        private readonly IComponentInfoService mComponentInfoService;


        #endregion

        #region Construction

        public StartupFileAnalyzer(IDesignerIndexService designerIndexService,
                                   IComponentDictionaryService componentDictionaryService,
                                   IComponentInfoReader componentInfoReader,
                                   IWorkspaceIndexService workspaceIndexService,
                                   ILogger logger,
                                   IComponentInfoService componentInfoService)
        {
            mDesignerIndexService = designerIndexService;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoReader = componentInfoReader;
            mWorkspaceIndexService = workspaceIndexService;
            mLogger = logger;
            mComponentInfoService = componentInfoService;
        }

        #endregion

        #region Implementation of: IStartupFileAnalyzer

        public bool IsStartupFile(string id)
        {
            // Null, empty or whitespace ids are never startup files.
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            var componentId = new ComponentIdentity(id);

            // While a designer is open its live component is used, so unsaved changes to either
            // setting count.
            if (mDesignerIndexService.IsDesignerOpen(id))
            {
                IDesignComponent designer = mComponentDictionaryService.GetDesignComponent(componentId, true);
                var adapter = designer as IStartMyDayAdapter;
                // Only a design component implementing IStartMyDayAdapter can supply StartMyDay
                // here; any other counts as not in StartMyDay mode.
                var isMyDayMode = adapter != null && adapter.StartMyDay != StartOptions.None;

                return designer.ComponentInfo.StartAtRuntime || isMyDayMode;
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(id);
            if (fileInfo == null)
            {
                mLogger.LogError<StartupFileAnalyzer>(StudioLoggerConsts.STUDIO, $"Failed to get file info for component id: {id}");

                return false;
            }

            // If the flag can't be read from the file, the component is treated as a startup file,
            // the same as when the flag is true.
            var success = mComponentInfoReader.TryGetStartAtRuntime(fileInfo.Path, out var startAtRuntime);
            if (!success || startAtRuntime)
            {
                return true;
            }

            // Reached only when the file flag reads false. A null StartMyDay value counts as None,
            // so only a set, non-None option returns true.
            var designComponent = mComponentInfoService.GetDesignComponent(componentId);
            StartOptions? startOption = mComponentInfoService.GetPropertyValue<StartOptions?>(designComponent, "StartMyDay");

            return startOption != null && startOption.Value != StartOptions.None;
        }

        #endregion
    }
}
