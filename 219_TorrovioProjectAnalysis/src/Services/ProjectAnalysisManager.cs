/*
 * Coordinates analysis runs over the project model. Every entry point schedules
 * SafeInternalAnalyze on the task runner. That method marks the run as active, creates a stop
 * event and calls InternalAnalyze. InternalAnalyze builds a ProjectAnalysisInfo for either all
 * automations or a chosen id set. It then runs every automation analyzer on each selected
 * automation, runs the project analyzers only when a whole-project run was asked for, and raises
 * AnalysisCompleted with the collected violations. Stop raises a flag that the loops poll between
 * steps, then blocks until the running analysis signals the stop event from its finally block.
 */
namespace Torrovio.ProjectAnalysis.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::RaltaRix.Design;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Extensions;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.UI.Services;
    using Torrovio.Design;
    using Torrovio.Design.Models;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.ProjectAnalysis.Models;
    using Torrovio.ProjectAnalysis.UI.Windows;
    using Torrovio.Shared;
    using Torrovio.Studio.Shared;
    using Torrovio.Studio.Shared.Extensions;

    [Service(typeof(IProjectAnalysisManager))]
    public class ProjectAnalysisManager : IProjectAnalysisManager
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IAnalyzerManager mAnalyzerManager;
        private readonly ITaskRunner mTaskRunner;
        private readonly ILogger mLogger;
        private readonly ISyncEventFactory mSyncEventFactory;
        private readonly IProjectModelService mProjectModelService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDialogService mDialogService;
        private readonly INotificationMessageService mNotificationMessageService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Polled only between automations and between project analyzers, so an analyzer already
        /// executing finishes before the stop takes effect.
        /// </summary>
        private bool mStopping;

        public ProjectAnalysisManager(
            IComponentInfoService componentInfoService,
            IComponentDictionaryService componentDictionary,
            IAnalyzerManager analyzerManager,
            ITaskRunner taskRunner,
            ILogger logger,
            ISyncEventFactory syncEventFactory,
            IProjectModelService projectModelService,
            IWorkspaceIndexService workspaceIndexService,
            IDialogService dialogService,
            INotificationMessageService notificationMessageService,
            IUIThreadInvoker uIThreadInvoker)
        {
            this.mComponentInfoService = componentInfoService;
            this.mComponentDictionary = componentDictionary;
            this.mAnalyzerManager = analyzerManager;
            this.mTaskRunner = taskRunner;
            this.mLogger = logger;
            this.mSyncEventFactory = syncEventFactory;
            this.mProjectModelService = projectModelService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mDialogService = dialogService;
            this.mNotificationMessageService = notificationMessageService;
            this.mUIThreadInvoker = uIThreadInvoker;
        }

        public event EventHandler AnalysisStarted;

        public event EventHandler<ProjectAnalysisEventArgs> AnalysisCompleted;

        /// <summary>
        /// Analyze and the dialog path consult this flag, but AnalyzeAssetContainer and
        /// AnalyzeAutomation schedule work without checking it.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// True only for design components whose kind is None or Automation; a null or empty id
        /// throws ArgumentException.
        /// </summary>
        public bool CanAnalyze(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("id");
            var componentIdentity = new ComponentIdentity(id);
            return !this.mComponentInfoService.IsDesignComponent(componentIdentity)
                ? false
                : this.mComponentInfoService.GetDesignComponentKind(componentIdentity).In(DesignComponentKind.None,
                    DesignComponentKind.Automation);
        }

        public void Analyze() => this.Analyze(true);

        public void Analyze(bool showCompletionStatus)
        {
            // A request made while a run is active is dropped silently rather than queued.
            if (this.IsRunning)
                return;
            // A whole-project run: null ids selects every automation, and true adds the project
            // analyzers.
            this.mTaskRunner.Run(() => this.SafeInternalAnalyze(true, null,
                showCompletionStatus));
        }

        public void AnalyzeAssetContainer(ComponentIdentity assetId)
        {
            if (ComponentIdentity.IsNullOrEmpty(assetId))
                throw new ArgumentNullException(nameof(assetId));
            var file = this.mWorkspaceIndexService.GetFileById(assetId.ToString());
            // The query is deferred, so the container lookup is enumerated on the task thread when
            // the automations are filtered. Only automations whose id is among these file ids get
            // analyzed, and project analyzers are skipped.
            var containerFileIds = from f in this.mWorkspaceIndexService.GetContainerFiles(file.Path)
                                   select f.Id;
            this.mTaskRunner.Run(() => this.SafeInternalAnalyze(false, containerFileIds));
        }

        public void AnalyzeAutomation(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            // Ids of any other kind throw ApplicationException immediately on the caller's thread,
            // before any task is started.
            if (!this.mComponentInfoService.IsDesignComponentKind(automationId, DesignComponentKind.Automation))
                throw new ApplicationException($"Not an automation. Id: {automationId}");
            this.mTaskRunner.Run(() => this.SafeInternalAnalyze(false,
                new[]
                {
                    automationId.ToString()
                }));
        }

        public bool ShowAnalyzeDialog(string itemPath, bool selectProjectAnalysis = true) =>
            this.InternalAnalyzeWithDialog(itemPath, selectProjectAnalysis);

        /// <summary>
        /// Does nothing when idle. Otherwise the call blocks until the finally block of
        /// SafeInternalAnalyze sets the event. The null-conditional covers the event having already
        /// been cleared.
        /// </summary>
        public void Stop()
        {
            if (!this.IsRunning)
                return;
            this.mStopping = true;
            this.StopEvent?.Wait();
        }

        /// <summary>
        /// Exists only for the duration of one run: created at the start of SafeInternalAnalyze,
        /// then set and cleared in its finally block.
        /// </summary>
        protected internal ISyncEvent StopEvent { get; set; }

        /// <summary>
        /// The stop flag is reset and the event created before IsRunning turns true, so a Stop
        /// arriving once the run is visible has an event to wait on. Errors are logged and then
        /// rethrown to the task runner.
        /// </summary>
        protected internal void SafeInternalAnalyze(bool runProjectAnalysis,
            IEnumerable<string> idsToProcess = null, bool showCompletionNotification = true)
        {
            this.mStopping = false;
            this.StopEvent = this.mSyncEventFactory.CreateManualResetEvent(false);
            this.IsRunning = true;
            try
            {
                this.InternalAnalyze(runProjectAnalysis, idsToProcess);
                // A stopped run returns normally from InternalAnalyze, so the "Analysis complete."
                // notification is shown for it as well.
                if (showCompletionNotification)
                    this.mUIThreadInvoker.Invoke(
                        (Action)(() =>
                            this.mNotificationMessageService.ShowNotification("Analysis complete.")));
            }
            catch (Exception ex)
            {
                this.mLogger.LogError<ProjectAnalysisManager>(StudioLoggerConsts.ANALYSIS, ex,
                    "Error occurred while analyzing project.");
                throw;
            }
            finally
            {
                this.IsRunning = false;
                // The event is set before the reference is cleared, so any Stop caller already
                // waiting is released.
                this.StopEvent.Set();
                this.StopEvent = null;
            }
        }

        /// <summary>
        /// Returns false when a run is active or the dialog is canceled. It returns true otherwise,
        /// even when the dialog chose neither a project run nor any ids and nothing was started.
        /// </summary>
        private bool InternalAnalyzeWithDialog(string itemPath, bool selectProjectAnalysis)
        {
            if (this.IsRunning)
                return false;
            var analysisSelectorResult = this.mDialogService
                .ShowDialog<AnalysisSelectorWindow, AnalysisSelectorResult>(new object[] { itemPath, selectProjectAnalysis });
            if (analysisSelectorResult.Canceled)
                return false;
            if (analysisSelectorResult.RunProjectAnalysis)
                this.mTaskRunner.Run(() =>
                    this.SafeInternalAnalyze(true,
                        null,
                        true));
            else if (analysisSelectorResult.IdsToAnalyze.Any<string>())
                this.mTaskRunner.Run(() =>
                    this.SafeInternalAnalyze(false,
                        analysisSelectorResult.IdsToAnalyze,
                        true));
            return true;
        }

        /// <summary>
        /// A failing analyzer is logged and skipped, so one analyzer's exception does not lose the
        /// violations from the others. A failure while building the analysis info is not caught
        /// here and reaches SafeInternalAnalyze.
        /// </summary>
        private void InternalAnalyze(bool runProjectAnalysis, IEnumerable<string> idsToProcess)
        {
            this.AnalysisStarted?.Invoke(this, EventArgs.Empty);
            var analysisResult = new AnalysisResult
            {
                StartTime = DateTime.Now
            };
            var projectAnalysisInfo = this.GetProjectAnalysisInfo(idsToProcess);
            var violations = new List<Violation>();
            foreach (var automationModel in projectAnalysisInfo.AutomationModels)
            {
                if (this.mStopping)
                {
                    // On stop, violations gathered so far are discarded and an empty result is
                    // reported instead.
                    this.RaiseAnalysisCompletedOnStop();
                    return;
                }

                foreach (var automationAnalyzer in this.mAnalyzerManager
                    .GetAutomationAnalyzers())
                {
                    try
                    {
                        violations.AddRange(
                            automationAnalyzer.Analyze(
                                automationModel,
                                projectAnalysisInfo.NonLocalCompIds));
                    }
                    catch (Exception ex)
                    {
                        this.mLogger.LogError<ProjectAnalysisManager>(StudioLoggerConsts.ANALYSIS, ex,
                            "Error running automation analyzer: '" +
                            automationAnalyzer.GetType().FullName + "'");
                    }
                }
            }

            if (runProjectAnalysis)
            {
                foreach (var projectAnalyzer in this.mAnalyzerManager.GetProjectAnalyzers())
                {
                    if (this.mStopping)
                    {
                        this.RaiseAnalysisCompletedOnStop();
                        return;
                    }

                    try
                    {
                        violations.AddRange(projectAnalyzer.Analyze(projectAnalysisInfo));
                    }
                    catch (Exception ex)
                    {
                        this.mLogger.LogError<ProjectAnalysisManager>(StudioLoggerConsts.ANALYSIS, ex,
                            "Error running project analyzer: '" +
                            projectAnalyzer.GetType().FullName + "'");
                    }
                }
            }

            analysisResult.Violations = violations;
            // Measured with wall-clock DateTime.Now, so it includes time spent building the
            // analysis info as well as running the analyzers.
            analysisResult.RunDuration = DateTime.Now - analysisResult.StartTime;
            this.AnalysisCompleted?.Invoke(this, new ProjectAnalysisEventArgs(analysisResult));
        }

        /// <summary>
        /// Subscribers always receive exactly one AnalysisCompleted per run, even for a stopped
        /// one; here it carries no violations and a zero duration.
        /// </summary>
        private void RaiseAnalysisCompletedOnStop()
        {
            AnalysisResult analysisResult = new AnalysisResult
            {
                StartTime = DateTime.Now,
                RunDuration = new TimeSpan(0L),
                Violations = Enumerable.Empty<Violation>()
            };
            AnalysisCompleted?.Invoke(this, new ProjectAnalysisEventArgs(analysisResult));
        }

        /// <summary>
        /// With null ids, every automation is selected and no dependency filtering happens.
        /// Otherwise only automations whose id string is listed are kept, and their dependency ids
        /// decide which non-automation contents are included. For example, ids {A}, where A depends
        /// on non-automation N and automation B, selects A alone. NonLocalCompIds then gets every
        /// non-automation id, N's component ids, A, B and the global container components.
        /// </summary>
        private ProjectAnalysisInfo GetProjectAnalysisInfo(IEnumerable<string> idsToProcess)
        {
            ProjectModel projectAsXml = this.mProjectModelService.GetProjectModel();
            var projectAnalysisInfo = new ProjectAnalysisInfo();
            HashSet<ComponentIdentity> relevantDependencies = new HashSet<ComponentIdentity>();
            if (idsToProcess != null)
            {
                foreach (var automation in projectAsXml.Automations.Values.Where<AutomationModel>(
                             a =>
                                 idsToProcess.Contains<string>(a.Id.ToString())))
                {
                    projectAnalysisInfo.AutomationModels.Add(automation);
                    automation.DependencyIds.ForEach(
                        d => relevantDependencies.Add(d));
                }
            }
            else
                projectAnalysisInfo.AutomationModels.AddRange<AutomationModel>(projectAsXml.Automations.Values);

            // Keeps only ids present in the component dictionary, excluding global container
            // folders and the container's own id.
            projectAnalysisInfo.GlobalContainerCompIds.AddRange<ComponentIdentity>(
                from id in projectAsXml.GlobalContainer.ComponentIds
                where this.mComponentDictionary.TryGet(id, out System.ComponentModel.IComponent _) &&
                      this.mComponentInfoService.GetComponentType(id) !=
                      typeof(global::RaltaRix.Automation.GlobalContainerFolder) &&
                      id != projectAsXml.GlobalContainer.Id
                select id);
            // Hosted ids come from all automations, not just the selected ones.
            foreach (var automation in projectAsXml.Automations.Values)
            {
                projectAnalysisInfo.HostedIds.AddRange<ComponentIdentity>(
                    automation.HostedComponentIds);
            }

            foreach (var nonAutomation in projectAsXml.NonAutomations.Values)
            {
                // A non-automation's own id is always included; its contained component ids are
                // added only when it is selected or needed as a dependency.
                projectAnalysisInfo.NonLocalCompIds.Add(nonAutomation.Id);
                if (idsToProcess == null ||
                    idsToProcess.Contains<string>(nonAutomation.Id.ToString()) ||
                    relevantDependencies.Contains(nonAutomation.Id))
                    projectAnalysisInfo.NonLocalCompIds.AddRange<ComponentIdentity>(
                        nonAutomation.ComponentIds);
            }

            projectAnalysisInfo.NonLocalCompIds.AddRange<ComponentIdentity>(
                projectAnalysisInfo.AutomationModels.Select<AutomationModel, ComponentIdentity>(
                    a => a.Id));
            // Dependencies that are automations count as non-local even though they are not
            // analyzed themselves.
            projectAnalysisInfo.NonLocalCompIds.AddRange<ComponentIdentity>(
                relevantDependencies.Where<ComponentIdentity>(
                    id => projectAsXml.Automations.ContainsKey(id)));
            projectAnalysisInfo.NonLocalCompIds.AddRange<ComponentIdentity>(
                projectAnalysisInfo.GlobalContainerCompIds);
            return projectAnalysisInfo;
        }
    }
}
