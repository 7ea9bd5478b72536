/*
 * Tracks a set of recordable applications by identity for one recording session, starts recording
 * on each, and folds their individual Started and Stopped events into one manager state (Starting,
 * Started, Stopping, Stopped, Restarting). An application the index service cannot yet supply gets
 * its designer opened, and its recording starts later when the index service raises
 * ApplicationAdded for that id. Index-service handlers are attached on the first start and
 * detached only in Dispose; while an application is tracked, its designer is kept from closing. A
 * restart stops every started application, and the last Stopped event seen in the Restarting state
 * rebuilds the entries for the same ids and starts them again.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Recording.Services
{
    [Service(typeof(IApplicationManager))]
    public class ApplicationManager : IApplicationManager, IDisposable
    {
        /// <summary>
        /// Makes a second Dispose call return at once.
        /// </summary>
        private bool mDisposing;
        /// <summary>
        /// Set when the index-service handlers are attached, so repeated starts attach them only
        /// once; Dispose clears it after detaching.
        /// </summary>
        private bool mIndexServiceEventsSubscribed;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IApplicationIndexService mApplicationIndexService;
        private readonly ITaskRunner mTaskRunner;
        private readonly ILogger mLogger;
        /// <summary>
        /// One entry per tracked id, created before the application object is known, so Application
        /// stays null until the index service supplies it. Enumerating a ConcurrentDictionary does
        /// not throw when entries are added or removed meanwhile.
        /// </summary>
        private readonly ConcurrentDictionary<ComponentIdentity, ApplicationInfo> mApplicationDictionary = new ConcurrentDictionary<ComponentIdentity, ApplicationInfo>();

        public ApplicationManager(IDesignerIndexService designerIndexService, IApplicationIndexService applicationIndexService,
            ITaskRunner taskRunner, ILogger logger)
        {
            mDesignerIndexService = designerIndexService;
            mApplicationIndexService = applicationIndexService;
            mTaskRunner = taskRunner;
            mLogger = logger;
        }

        public event EventHandler StateChanged;
        public event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        public ApplicationManagerState CurrentState { get; private set; }

        public void StartApplications(IEnumerable<ComponentIdentity> applicationIds)
        {
            if (applicationIds == null)
                throw new ArgumentNullException(nameof(applicationIds));

            // Any state other than Stopped makes the call a silent no-op, so a running session is
            // never reset here.
            if (CurrentState != ApplicationManagerState.Stopped)
                return;

            // The previous session's entries lose their event handlers and are dropped before the
            // new ids go in; ToList takes one snapshot so the Any check and the loop downstream
            // see the same ids.
            ClearAppDictionary();
            InternalStartApplications(applicationIds.ToList());
        }

        public void StartNewApplications(IEnumerable<ComponentIdentity> applicationIds)
        {
            if (applicationIds == null)
                throw new ArgumentNullException(nameof(applicationIds));

            // Does not check CurrentState and only adds ids that are not yet tracked. For example,
            // with A and B tracked and input B, C, C, only C is passed on; the second C fails
            // TryAdd downstream and is logged.
            var newAppIds = applicationIds.Where(appId => !mApplicationDictionary.ContainsKey(appId)).ToList();
            if (newAppIds.Count == 0)
                return;

            InternalStartApplications(newAppIds);
        }

        public void ChangePauseState(bool isPaused)
        {
            // Only applications the index service still holds are told; a missing one is logged at
            // information level and skipped.
            foreach (var appId in mApplicationDictionary.Keys)
            {
                if (mApplicationIndexService.TryGetApplication(appId, out var application))
                {
                    application.ChangePauseState(isPaused);
                }
                else
                {
                    mLogger.LogInformation<ApplicationManager>(StudioLoggerConsts.RECORDING,
                        $"{nameof(ApplicationManager)}.{nameof(ChangePauseState)} did not find designer for applicationId: {appId}. Unable to notify pause state changed.");
                }
            }
        }

        public void StopApplications()
        {
            // The state becomes Stopping at once and reaches Stopped only when Application_Stopped
            // finds no started entry. Entries stay in the dictionary, and each stop request runs
            // synchronously here.
            ChangeState(ApplicationManagerState.Stopping);
            foreach (var appId in mApplicationDictionary.Keys)
            {
                if (mApplicationIndexService.TryGetApplication(appId, out var application))
                {
                    application.StopRecording(false);
                }
                else
                {
                    mLogger.LogInformation<ApplicationManager>(StudioLoggerConsts.RECORDING,
                        $"{nameof(ApplicationManager)}.{nameof(StopApplications)} did not find designer for applicationId: {appId}. May already be stopped.");
                }
            }
        }

        public void RestartApplications()
        {
            ChangeState(ApplicationManagerState.Restarting);
            // With nothing started, no Stopped event will arrive to drive the restart, so entries
            // that already have an application are started directly and Started events move the
            // state on from Restarting.
            var anyStarted = mApplicationDictionary.Any(a => a.Value.Started);
            if (!anyStarted)
            {
                InternalStartApplications();
                return;
            }

            // The restart continues in Application_Stopped once the last started application
            // reports stopping.
            InternalStopApplications();
        }

        public IRecordableApplication GetApplication(ComponentIdentity applicationId)
        {
            // A null or empty id throws; an unknown id, or a tracked id whose application has not
            // loaded yet, returns null.
            if (ComponentIdentity.IsNullOrEmpty(applicationId))
                throw new ArgumentNullException(nameof(applicationId));

            mApplicationDictionary.TryGetValue(applicationId, out var appInfo);
            return appInfo?.Application;
        }

        internal void ChangeState(ApplicationManagerState state)
        {
            // StateChanged fires only on a real change, so setting the same state twice raises
            // nothing.
            if (CurrentState != state)
            {
                CurrentState = state;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An unknown id is a no-op; passing false for unsubscribe leaves the handlers attached to
        /// the removed application.
        /// </summary>
        internal void RemoveApplication(ComponentIdentity applicationId, bool unsubscribe = true)
        {
            if (mApplicationDictionary.TryRemove(applicationId, out var appInfo))
            {
                if (unsubscribe && appInfo.Application != null)
                {
                    appInfo.Application.Started -= Application_Started;
                    appInfo.Application.Stopped -= Application_Stopped;
                    appInfo.Application.TargetReady -= Application_TargetReady;
                }
            }
        }

        private void StartRecording(ApplicationInfo appInfo)
        {
            // SubscribedToEvents keeps a restarted or re-added entry from attaching the handlers a
            // second time, which would raise each event twice for that application.
            if (!appInfo.SubscribedToEvents)
            {
                appInfo.Application.Started += Application_Started;
                appInfo.Application.Stopped += Application_Stopped;
                appInfo.Application.TargetReady += Application_TargetReady;
                appInfo.SubscribedToEvents = true;
            }

            appInfo.Application.StartRecording();
        }

        private void Application_Stopped(object sender, ApplicationEventArgs e)
        {
            // Events from applications no longer tracked are logged as errors and otherwise
            // ignored.
            if (!mApplicationDictionary.TryGetValue(e.Application.Id, out var appInfo))
            {
                mLogger.LogError<ApplicationManager>(StudioLoggerConsts.RECORDING, $"{"RecordingSession"} - {"Stopped"} " +
                    $"event received for application not associated with recording.  ApplicationId: {e.Application.Id}");
                return;
            }

            appInfo.Started = false;
            // Entries whose application never loaded count as not started.
            var anyStarted = mApplicationDictionary.Any(a => a.Value.Started);
            if (!anyStarted)
            {
                if (CurrentState == ApplicationManagerState.Restarting)
                {
                    // The ids are copied before clearing. Clearing detaches the handlers, and new
                    // entries start with SubscribedToEvents false, so each application is looked
                    // up again and subscribed afresh. With A and B started, A stopping changes
                    // nothing; B stopping then restarts A and B and sets Starting.
                    var appIds = mApplicationDictionary.Keys.ToList();
                    ClearAppDictionary();
                    InternalStartApplications(appIds);
                    return;
                }

                ChangeState(ApplicationManagerState.Stopped);
            }
        }

        private void Application_Started(object sender, ApplicationEventArgs e)
        {
            if (!mApplicationDictionary.TryGetValue(e.Application.Id, out var appInfo))
            {
                mLogger.LogError<ApplicationManager>(StudioLoggerConsts.RECORDING, $"{"RecordingSession"} - {"Started"} " +
                    $"event received for application not associated with recording.  ApplicationId: {e.Application.Id}");
                return;
            }

            appInfo.Started = true;
            // Started is reached only when every tracked entry reports started, including those
            // still waiting for a designer; with A started and B pending, the state stays
            // Starting.
            var anyNotStarted = mApplicationDictionary.Any(a => !a.Value.Started);
            if (!anyNotStarted)
            {
                ChangeState(ApplicationManagerState.Started);
            }
        }

        private void Application_TargetReady(object sender, ApplicationTargetReadyEventArgs e)
        {
            // Re-raised with the manager as sender and the same arguments.
            TargetReady?.Invoke(this, e);
        }

        private void OnDesignerCanClose(object sender, CancellableFileInformationEventArgs e)
        {
            var fileInfo = e.FileInfo;
            var isApplication = fileInfo != null && fileInfo.Type == DesignerType.Application;
            if (isApplication)
            {
                var appId = new ComponentIdentity(e.FileInfo.Id);
                // The OR keeps a cancel already set by another handler; a tracked application's
                // designer cannot close during the session.
                e.Cancel = e.Cancel || mApplicationDictionary.ContainsKey(appId);
            }
        }

        private void OnApplicationAdded(object sender, ApplicationEventArgs e)
        {
            // ApplicationAdded for an untracked id is ignored. For a tracked id, the supplied
            // object replaces any earlier one and recording starts, which is how applications
            // whose designer was opened during a start begin recording.
            if (mApplicationDictionary.TryGetValue(e.Application.Id, out var appInfo))
            {
                appInfo.Application = e.Application;
                StartRecording(appInfo);
            }
        }

        private void InternalStartApplications(IEnumerable<ComponentIdentity> applicationIds)
        {
            if (!mIndexServiceEventsSubscribed)
            {
                mApplicationIndexService.ApplicationAdded += OnApplicationAdded;
                mDesignerIndexService.DesignerCanClose += OnDesignerCanClose;
                mIndexServiceEventsSubscribed = true;
            }

            // An empty list leaves the state unchanged instead of moving to Starting.
            if (applicationIds.Any())
                ChangeState(ApplicationManagerState.Starting);

            foreach (var appId in applicationIds)
            {
                var appInfo = new ApplicationInfo(appId);
                // TryAdd fails when the id is already present, including a duplicate within the
                // same list.
                if (!mApplicationDictionary.TryAdd(appId, appInfo))
                {
                    mLogger.LogError<ApplicationManager>(StudioLoggerConsts.RECORDING,
                        $"{nameof(StartNewApplications)}.{nameof(InternalStartApplications)} Unable to add application Id {appId} to list. Key already exists.");
                }
                else if (mApplicationIndexService.TryGetApplication(appId, out var application))
                {
                    appInfo.Application = application;
                    StartRecording(appInfo);
                }
                else
                {
                    mLogger.LogDebug<ApplicationManager>(StudioLoggerConsts.RECORDING,
                        $"{nameof(ApplicationManager)}.{nameof(InternalStartApplications)} Opening designer for application.  Id {appId}");
                    // Opens the designer without activating it; recording begins in
                    // OnApplicationAdded once the index service reports the application.
                    mDesignerIndexService.OpenDesigner(appId.ToString(), false);
                }
            }
        }

        private void InternalStartApplications()
        {
            // Entries without an application are skipped and keep waiting for OnApplicationAdded.
            foreach (var appInfo in mApplicationDictionary.Values)
            {
                if (appInfo.Application != null)
                    StartRecording(appInfo);
            }
        }

        private void InternalStopApplications()
        {
            foreach (var appInfo in mApplicationDictionary.Values)
            {
                // Only entries marked started are asked to stop, each through the task runner.
                if (appInfo.Application != null && appInfo.Started)
                {
                    mTaskRunner.Run(() => appInfo.Application.StopRecording(false));
                }
            }
        }

        private void ClearAppDictionary()
        {
            // Handlers are removed from every entry that has an application, whatever
            // SubscribedToEvents says; removing a handler that was never added has no effect.
            foreach (var appInfo in mApplicationDictionary.Values)
            {
                if (appInfo.Application != null)
                {
                    appInfo.Application.Started -= Application_Started;
                    appInfo.Application.Stopped -= Application_Stopped;
                    appInfo.Application.TargetReady -= Application_TargetReady;
                }
            }

            mApplicationDictionary.Clear();
        }

        public void Dispose()
        {
            if (mDisposing)
                return;

            mDisposing = true;
            // Index-service handlers are detached here only, never on Stop, so a manager that is
            // not disposed keeps listening between sessions.
            if (mIndexServiceEventsSubscribed)
            {
                mApplicationIndexService.ApplicationAdded -= OnApplicationAdded;
                mDesignerIndexService.DesignerCanClose -= OnDesignerCanClose;
                mIndexServiceEventsSubscribed = false;
            }

            // Dispose detaches from and forgets the applications without asking them to stop
            // recording.
            ClearAppDictionary();
        }

        /// <summary>
        /// Per-id record: the application once known, whether handlers are attached, and whether it
        /// last reported started.
        /// </summary>
        private class ApplicationInfo
        {
            public ComponentIdentity Id { get; }
            public IRecordableApplication Application { get; set; }
            public bool SubscribedToEvents { get; set; }
            public bool Started { get; set; }

            public ApplicationInfo(ComponentIdentity applicationId)
            {
                // An empty id is rejected, so every dictionary key is a usable identity.
                if (ComponentIdentity.IsNullOrEmpty(applicationId))
                    throw new ArgumentNullException(nameof(applicationId));

                Id = applicationId;
            }
        }
    }
}
