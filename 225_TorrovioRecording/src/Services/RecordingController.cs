/*
 * Runs one recording session at a time for the Studio and turns its calls into calls on that
 * session. StartRecording builds a scoped container that holds the Recording services, opens the
 * recording window, and then starts the session that the container resolves. When the session
 * raises Ended, or when Dispose is called, the controller unsubscribes, drops the session and
 * disposes the container. After that, every property returns its no-session default and a new
 * recording can begin. The session's StateChanged events are passed on through the controller's
 * own StateChanged event.
 */
using Torrovio.Container.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Recording.UI.Views;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using ComponentIdentity = RaltaRix.Design.ComponentIdentity;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// All three registrations are singletons in the Studio container, so each interface resolves
    /// to this same instance and they share the single session.
    /// </summary>
    [Service(typeof(IRecordingController), ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(IRecordingControllerUIService), ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(global::RaltaRix.Automation.Design.IAutomationRecorderBridge), ServiceType.Singleton, SupportedContainers.Studio)]
    public class RecordingController : IRecordingController, IRecordingControllerUIService, global::RaltaRix.Automation.Design.IAutomationRecorderBridge, IDisposable
    {
        /// <summary>
        /// Null when no recording is running. Each entry point checks whether it is null to decide
        /// if a session is active.
        /// </summary>
        private IRecordingSession mSession;
        /// <summary>
        /// Created for each recording by StartRecording and disposed when the session ends. It owns
        /// the session and the services used by the window.
        /// </summary>
        private IDIContainer mRecordingContainer;

        private readonly IDIContainerFactory mContainerFactory;
        private readonly IContainerLoader mContainerLoader;
        private readonly ILogger mLogger;
        private readonly IPriorityMemberFinder mPriorityMemberFinder;
        /// <summary>
        /// Makes Dispose idempotent: once it is set, later calls return at once, and it is never
        /// reset.
        /// </summary>
        private bool mDisposing;

        public RecordingController(IDIContainerFactory containerFactory, IContainerLoader containerLoader, ILogger logger, IPriorityMemberFinder priorityMemberFinder)
        {
            mContainerFactory = containerFactory;
            mContainerLoader = containerLoader;
            mLogger = logger;
            mPriorityMemberFinder = priorityMemberFinder;
        }

        public event EventHandler StateChanged;
        /// <summary>
        /// These properties forward to the live session and fall back to fixed defaults when there
        /// is none.
        /// </summary>
        public RecordingState CurrentState => mSession?.CurrentState ?? RecordingState.NoActiveSession;
        public RecordingMode RecordingMode => mSession?.RecordingMode ?? RecordingMode.Targeted;
        public int RecordingHoverDelay => mSession?.RecordingHoverDelay ?? 999000;
        public int RecordingActionHoverDelay => mSession?.RecordingActionHoverDelay ?? 1500;
        /// <summary>
        /// True only when a session exists and its StepInEditMode is non-null.
        /// </summary>
        public bool StepInEditMode => mSession?.StepInEditMode != null;
        public ComponentIdentity AutomationId => mSession?.AutomationId;
        public bool IsRecording => mSession != null && CurrentState != RecordingState.NoActiveSession;

        public void StartRecording(ComponentIdentity automationId)
        {
            // Both a null identity and an empty identity are rejected as null arguments.
            if (ComponentIdentity.IsNullOrEmpty(automationId)) throw new ArgumentNullException(nameof(automationId));
            // A second call while a session is active is only logged and returns, so a caller
            // cannot tell it was ignored.
            if (mSession != null)
            {
                mLogger.LogWarning<RecordingController>(StudioLoggerConsts.RECORDING, "RecordingController.StartRecording called but session is already active.");
                return;
            }

            // The order matters: the scope is created, the Recording-container services are loaded
            // into it, and dependencies are resolved before any GetInstance call below.
            mRecordingContainer = mContainerFactory.CreateScopedContainer();
            mContainerLoader.LoadContainerServices(mRecordingContainer, SupportedContainers.Recording);
            mRecordingContainer.ResolveDependencies();

            // A null Owner means the recording window is not tied to any other window.
            var dialogParams = new Dictionary<string, object>
            {
                { nameof(Window.Owner), null }
            };
            IDialogService dialogService = mRecordingContainer.GetInstance<IDialogService>();

            // The window is shown before the session is fetched, and it receives the container and
            // the automation id as constructor arguments.
            Window oRecordingWindow = dialogService.ShowWindow<RecordingView>(mRecordingContainer, new object[] { mRecordingContainer, automationId }, dialogParams);

            mSession = mRecordingContainer.GetInstance<IRecordingSession>();
            // The handlers are attached before Start, so an Ended or StateChanged raised during
            // Start still reaches this controller.
            mSession.Ended += SessionOnEnded;
            mSession.StateChanged += SessionOnStateChanged;
            mSession.Start(automationId, mRecordingContainer);

            // If Start ends the session synchronously, SessionOnEnded has already disposed the
            // container and set it to null, so the window is closed and the services below are
            // never initialized.
            if (mRecordingContainer == null)
            {
                oRecordingWindow.Close();
                return;
            }

            var parameterService = mRecordingContainer.GetInstance<IParameterInfoService>();
            parameterService.Initialize(automationId);

            var variableService = mRecordingContainer.GetInstance<IVariableInfoService>();
            variableService.Initialize(automationId);
        }

        public void AddStep(ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue,
            string targetElementId = null)
        {
            if (mSession == null)
            {
                mLogger.LogWarning<RecordingController>(StudioLoggerConsts.RECORDING, $"RecordingController.AddStep called but session is not active.");
                return;
            }
            
            // The fifth argument of the session's AddStep is always passed as null from here.
            mSession.AddStep(controlId, targetId, memberData, inputValue, null, targetElementId);
        }

        public void NotifyControlAccessed(TargetInfo targetInfo, object value)
        {
            if (mSession == null) 
            {
                mLogger.LogWarning<RecordingController>(StudioLoggerConsts.RECORDING, $"RecordingController.NotifyControlAccessed called but session is not active.");
                return;
            }
            mSession?.NotifyControlAccessed(targetInfo, value);
        }

        /// <summary>
        /// When there is no session, this returns false with value set to null, the same result a
        /// miss gives.
        /// </summary>
        public bool TryGetData(object targetId, out object value)
        {
            if (mSession == null) 
            {
                mLogger.LogWarning<RecordingController>(StudioLoggerConsts.RECORDING, $"RecordingController.TryGetData called but session is not active.");
                value = null;
                return false;
            }
            return mSession.TryGetData(targetId, out value);
        }

        /// <summary>
        /// This method and the two below need an active session, because mSession is dereferenced
        /// without a check.
        /// </summary>
        public IEnumerable<global::RaltaRix.Automation.Design.IConnectionBlock> MoveSelectedStepsToAutomation(ComponentIdentity automationId)
        {
            return mSession.MoveSelectedStepsToAutomation(automationId);
        }

        public IEnumerable<ComponentIdentity> GetSelectedStepsControlIds()
        {
            return mSession.GetSelectedStepsControlIds();
        }

        public void RemoveSelectedSteps()
        {
            mSession.RemoveSelectedSteps();
        }

        public MemberInfo GetMemberInfo(Type type, string name)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            var oMemberDataList = mPriorityMemberFinder.GetMemberDataByPriority(type);
            // The first member in priority order whose DisplayName equals name exactly
            // (case-sensitive) wins. The result is null if the finder returns null or nothing
            // matches.
            return oMemberDataList?.FirstOrDefault((variable) => variable.DisplayName == name)?.MemberInfo;
        }

        public void Dispose()
        {
            if (mDisposing) return;
            mDisposing = true;

            CleanupSession();
            CleanupContainer();
        }

        /// <summary>
        /// Clears the session and the container so that CurrentState goes back to NoActiveSession
        /// and StartRecording can build a fresh scope.
        /// </summary>
        private void SessionOnEnded(object sender, EventArgs e)
        {
            CleanupSession();
            CleanupContainer();
        }

        /// <summary>
        /// Unsubscribes before the reference is dropped, so a stale session cannot call back into
        /// this controller.
        /// </summary>
        private void CleanupSession()
        {
            if (mSession != null)
            {
                mSession.Ended -= SessionOnEnded;
                mSession.StateChanged -= SessionOnStateChanged;
                mSession = null;
            }
        }

        private void CleanupContainer()
        {
            if (mRecordingContainer != null)
            {
                mRecordingContainer.Dispose();
                mRecordingContainer = null;
            }
        }

        private void SessionOnStateChanged(object sender, EventArgs e)
        {
            // The event is re-raised with the controller as sender, so subscribers never see the
            // session object.
            StateChanged?.Invoke(this, e);
        }
    }
}
