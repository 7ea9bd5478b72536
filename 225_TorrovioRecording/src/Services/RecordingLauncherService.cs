/*
 * Prepares the open project for recording and then starts it. It checks that a workspace is open
 * and picks the first Automation file as the recording target, with every Adapter file as its
 * applications. It then opens that automation's designer on the UI thread and refreshes the main
 * window. Next it looks up the design component, adds the adapters as dependencies, and hands the
 * automation id to the recording controller. Structural problems throw ApplicationException, and
 * only a failed dependency update returns false.
 */
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentIdentity = RaltaRix.Design.ComponentIdentity;
using RecordingState = Torrovio.Recording.Shared.Services.RecordingState;

namespace Torrovio.Recording.Services;

/// <summary>
/// This is registered as ServiceType.Service rather than as a singleton, while the
/// IRecordingController it receives is the shared singleton.
/// </summary>
[Service(typeof(Torrovio.Studio.Exports.IRecordingLauncherService), ServiceType.Service, SupportedContainers.Studio)]
public class RecordingLauncherService : Torrovio.Studio.Exports.IRecordingLauncherService
{
    private readonly ILogger mLogger;
    private readonly Torrovio.Studio.Shared.IWorkspaceIndexService mWorkspaceIndexService;
    private readonly Torrovio.Studio.Shared.IDesignerIndexService mDesignerIndexService;
    private readonly IMainWindowService mMainWindowService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
    private readonly IFileSupportService mFileSupportService;
    private readonly IRecordingController mRecordingController;
    private readonly IUIThreadInvoker mUIThreadInvoker;

    public RecordingLauncherService(ILogger logger,
        Torrovio.Studio.Shared.IWorkspaceIndexService workspaceIndexService,
        Torrovio.Studio.Shared.IDesignerIndexService designerIndexService,
        IMainWindowService mainWindowService,
        IComponentDictionaryService componentDictionaryService,
        IComponentInfoService componentInfoService,
        IDesignComponentDependenciesService designComponentDependenciesService,
        IFileSupportService fileSupportService,
        IRecordingController recordingController,
        IUIThreadInvoker uiThreadInvoker)
    {
        mLogger = logger;
        mWorkspaceIndexService = workspaceIndexService;
        mDesignerIndexService = designerIndexService;
        mMainWindowService = mainWindowService;
        mComponentDictionaryService = componentDictionaryService;
        mComponentInfoService = componentInfoService;
        mDesignComponentDependenciesService = designComponentDependenciesService;
        mFileSupportService = fileSupportService;
        mRecordingController = recordingController;
        mUIThreadInvoker = uiThreadInvoker;
    }

    public bool LaunchRecording()
    {
        if (!mWorkspaceIndexService.IsOpen())
        {
            throw new ApplicationException("Project must be opened first.");
        }
        
        var oAllFiles = mWorkspaceIndexService.GetAllFiles();
        // When several Automation files exist, only the first one in GetAllFiles order is
        // recorded.
        var oApplication = oAllFiles.Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.Automation).FirstOrDefault();
        // This is lazy, so the file-type query runs again each time the sequence is enumerated:
        // once by Count and again by Select below.
        var oAppsInProject = oAllFiles.Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.Adapter);

        // A project with one automation but no adapter fails here. For example, files of type
        // Automation, Automation and Adapter pass, and the first automation is used.
        if (oApplication == null || oAppsInProject == null || oAppsInProject.Count() == 0)
        {
            throw new ApplicationException("Unexpected project structure. Project must have at least one application");
        }

        // Opening the designer goes through the UI-thread invoker, and the main window is
        // refreshed after it returns.
        mUIThreadInvoker.Invoke(() =>
        {
            mDesignerIndexService.OpenDesigner(oApplication.Id, true);
        });
        mMainWindowService.Refresh();

        var oDesignComponent = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(oApplication.Id), true);
        // A component for which IsTypeInfo is true is rejected as unavailable, in the same way as
        // a missing one.
        if (oDesignComponent == null || mComponentInfoService.IsTypeInfo(oDesignComponent))
        {
            throw new ApplicationException("Design component is not available: " + oApplication.Id);
        }

        // The ids of all adapters in the project are added as dependencies of the automation's
        // design component before recording starts.
        if (!mDesignComponentDependenciesService.AddDependencies(oDesignComponent, oAppsInProject.Select(a => a.Id)))
        {
            mLogger.LogError<RecordingLauncherService>(StudioLoggerConsts.DEPENDENCY, "Failed to add automation " + oApplication.Id + " dependencies.");
            return false;
        }

        // If a session is already active, StartRecording only logs and returns, so this method
        // still reports true.
        mRecordingController.StartRecording(new ComponentIdentity(oApplication.Id));

        return true;
    }

    public bool LaunchRecording(string automationId, IEnumerable<string> applicationIds)
    {
        throw new NotImplementedException();
    }
}
