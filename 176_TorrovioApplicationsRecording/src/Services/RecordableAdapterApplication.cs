using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Recording.Models;
using Torrovio.Container.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// The application (adapter) of an application designer as the recording sees it. Recording runs the adapter's
    /// interrogation in recording mode; the target events the recorder subscriber asks for come back here and go to
    /// the recorders of the target, which add the steps; the targets its mouse tracker makes ready for a step are passed on.
    /// Each designer has its own.
    /// </summary>
    [Service(typeof(IRecordableAdapterApplication), ServiceType.Transient, SupportedContainers.Studio)]
    public class RecordableAdapterApplication : IRecordableAdapterApplication, IAdapterEventHandler
    {
        private const string GOT_FOCUS = "GotFocus";

        private readonly IRecorderEventSubscriber mRecorderEventSubscriber;
        private readonly IRecorderDictionary mRecorderDictionary;
        private readonly IPriorityMemberFinder mPriorityMemberFinder;
        private readonly ILogger mLogger;
        private readonly IRecordingMousePositionTracker mRecordingMousePositionTracker;
        private IAdapter mAdapter;
        private bool mRecording;
        private bool mPaused;

        public RecordableAdapterApplication(IRecorderEventSubscriber recorderEventSubscriber, IRecorderDictionary recorderDictionary,
            IPriorityMemberFinder priorityMemberFinder, ILogger logger, IRecordingMousePositionTracker recordingMousePositionTracker)
        {
            mRecorderEventSubscriber = recorderEventSubscriber;
            mRecorderDictionary = recorderDictionary;
            mPriorityMemberFinder = priorityMemberFinder;
            mLogger = logger;
            mRecordingMousePositionTracker = recordingMousePositionTracker;
            mRecordingMousePositionTracker.TargetReady += (sender, e) => TargetReady?.Invoke(this, e);
        }

        public event EventHandler<ApplicationEventArgs> Started;

        public event EventHandler<ApplicationEventArgs> Stopped;

        public event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        public event EventHandler<ApplicationTargetFocusedEventArgs> TargetFocused;

        public ComponentIdentity Id { get; private set; }

        private IInterrogationService InterrogationService => mAdapter.Site.GetService<IInterrogationService>(true);

        public void Initialize(IDesignComponent designComponent)
        {
            mAdapter = designComponent as IAdapter ?? throw new ArgumentException("The design component is not an adapter.", nameof(designComponent));
            Id = designComponent.UniqueId;
        }

        public void StartRecording()
        {
            if (mAdapter is IWindowsAdapter windowsAdapter)
            {
                mRecorderEventSubscriber.SubscribeTargetEvents(this, windowsAdapter);
            }

            var interrogationService = InterrogationService;
            interrogationService.Recording = true;
            if (!interrogationService.StartInterrogation(false, true))
            {
                mLogger.LogError<RecordableAdapterApplication>(IntegrationLoggerConsts.RECORDING, $"Recording could not start the application {Id}.");
                UnsubscribeTargetEvents();
                return;
            }

            mPaused = false;
            mRecording = true;
            mRecordingMousePositionTracker.Start(mAdapter, this);
            Started?.Invoke(this, new ApplicationEventArgs(this));
        }

        public void ChangePauseState(bool isPaused)
        {
            mPaused = isPaused;
        }

        public void StopRecording(bool abandon)
        {
            mRecording = false;
            mRecordingMousePositionTracker.Stop();
            UnsubscribeTargetEvents();
            InterrogationService.StopInterrogation();
            Stopped?.Invoke(this, new ApplicationEventArgs(this));
        }

        /// <summary>
        /// A monitored event of a target: its recorders note it (they add the steps), and a target getting the
        /// focus is told.
        /// </summary>
        public void HandleEventProxyEvent(TargetEventOccurredEventArgs eventArgs)
        {
            if (!mRecording || mPaused || eventArgs?.Target == null)
            {
                return;
            }

            var targetData = new TargetData(eventArgs.Target, mRecorderDictionary);
            if (eventArgs.EventName == GOT_FOCUS)
            {
                TargetFocused?.Invoke(this, new ApplicationTargetFocusedEventArgs(this, targetData));
            }

            var recorders = mRecorderDictionary.GetRecorders(targetData.TargetType).Where(r => r.MonitoredEvents.Contains(eventArgs.EventName)).ToList();
            if (recorders.Count == 0)
            {
                return;
            }

            var controlId = CreateControl(eventArgs.Target);
            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                mLogger.LogWarning<RecordableAdapterApplication>(IntegrationLoggerConsts.RECORDING, $"No control for the target {targetData.Name} ({targetData.TargetType.Name}): its {eventArgs.EventName} is not recorded.");
                return;
            }

            foreach (var recorder in recorders)
            {
                recorder.NotifyEventFired(controlId, targetData, mAdapter as IWindowsAdapter, eventArgs.EventName);
            }
        }

        /// <summary>
        /// The control of the target in the application: the one it is attached to, else one its designer creates.
        /// </summary>
        public ComponentIdentity CreateControl(object target)
        {
            var recordedTarget = target as ITarget ?? throw new ArgumentException("Not a target.", nameof(target));
            var control = recordedTarget.Control ?? GetDesigner(recordedTarget)?.InvokeCreateControl();
            return control?.UniqueId ?? ComponentIdentity.Empty;
        }

        public IReadOnlyCollection<MemberData> GetMemberDataByPriority(IComponent control)
        {
            return mPriorityMemberFinder.GetMemberDataByPriority(control);
        }

        public bool GetIsActionTarget(IComponent control)
        {
            var target = (control as IControl)?.Target;
            return target != null && mRecorderDictionary.IsRecordableAction(target.GetType());
        }

        public MemberInfo GetValueMember(IComponent control)
        {
            return mPriorityMemberFinder.GetValuePriorityMember(control);
        }

        public void FocusControl(ComponentIdentity controlId)
        {
            (GetControl(controlId)?.Target as IControlTarget)?.Focus();
        }

        public bool CanHighlight(ComponentIdentity controlId)
        {
            return GetTargetDesigner(controlId) != null;
        }

        public void Highlight(ComponentIdentity controlId)
        {
            GetTargetDesigner(controlId)?.Highlight();
        }

        public void RemoveHighlight(ComponentIdentity controlId)
        {
            GetTargetDesigner(controlId)?.UnHighlight();
        }

        private void UnsubscribeTargetEvents()
        {
            if (mAdapter is IWindowsAdapter windowsAdapter)
            {
                mRecorderEventSubscriber.UnsubscribeTargetEvents(windowsAdapter);
            }
        }

        private ITargetDesigner GetDesigner(ITarget target)
        {
            return mAdapter.Site.GetService<ITargetDesignerContainer>(false)?.GetDesigner(target);
        }

        private IControl GetControl(ComponentIdentity controlId)
        {
            return mAdapter.Site.GetService<IComponentIndexService>(true).GetInstance(controlId, false) as IControl;
        }

        private IInterrogationTargetDesigner GetTargetDesigner(ComponentIdentity controlId)
        {
            var target = GetControl(controlId)?.Target;
            return target == null ? null : GetDesigner(target) as IInterrogationTargetDesigner;
        }
    }
}
