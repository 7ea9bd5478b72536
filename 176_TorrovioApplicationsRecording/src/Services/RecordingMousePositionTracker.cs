using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Threading;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Watches the mouse while an application records: the target under it, as the adapter's interrogation finds it,
    /// gets a recording box; the box's click or its delayed prompt makes the target ready for a step.
    /// </summary>
    [Service(typeof(IRecordingMousePositionTracker), ServiceType.Transient, SupportedContainers.Studio)]
    public class RecordingMousePositionTracker : IRecordingMousePositionTracker
    {
        private const int POLL_INTERVAL = 100;

        private readonly IRecordingBoxFactory mRecordingBoxFactory;
        private readonly IRecordingController mRecordingController;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private IAdapter mAdapter;
        private IRecordableAdapterApplication mApplication;
        private IInterrogationTargetProvider mTargetProvider;
        private Timer mTimer;
        private IRecordingBox mRecordingBox;

        public RecordingMousePositionTracker(IRecordingBoxFactory recordingBoxFactory, IRecordingController recordingController, IUIThreadInvoker uiThreadInvoker)
        {
            mRecordingBoxFactory = recordingBoxFactory;
            mRecordingController = recordingController;
            mUIThreadInvoker = uiThreadInvoker;
        }

        public event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        private IInterrogationService InterrogationService => mAdapter.Site.GetService<IInterrogationService>(true);

        public void Start(IAdapter adapter, IRecordableAdapterApplication application)
        {
            mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            mApplication = application ?? throw new ArgumentNullException(nameof(application));
            // the adapter's designer finds the target at a point, as it does for its interrogation
            mTargetProvider = adapter.Site.GetService<IDesignerHost>(true).GetDesigner(adapter) as IInterrogationTargetProvider;
            mTimer = new Timer(_ => mUIThreadInvoker.ScheduleInvoke(() => CheckMousePosition(System.Windows.Forms.Control.MousePosition)),
                null, POLL_INTERVAL, POLL_INTERVAL);
        }

        public void Stop()
        {
            mTimer?.Dispose();
            mTimer = null;
            mUIThreadInvoker.ScheduleInvoke(CloseRecordingBox);
        }

        /// <summary>
        /// A target under the mouse gets a recording box, which closes when another target is under it, or when no
        /// target is and the window under the box's position or the foreground process has changed.
        /// </summary>
        public void CheckMousePosition(Point mousePosition)
        {
            if (mTimer == null)
            {
                return;
            }

            var designer = mTargetProvider?.GetDesignerAtPoint(mousePosition, InterrogationService.SelectedMode);
            if (!(designer?.Target is IBasicControlTarget target))
            {
                if (mRecordingBox != null && (mRecordingBox.WindowAtMousePositionHasChanged || mRecordingBox.ForegroundProcessHasChanged))
                {
                    CloseRecordingBox();
                }
                return;
            }

            if (mRecordingBox?.Target == target)
            {
                return;
            }

            CloseRecordingBox();
            mRecordingBox = mRecordingBoxFactory.CreateRecordingBox(target, designer, mousePosition,
                (sender, e, clickedTarget, scaledTargetRect) => OnTargetReady(clickedTarget, scaledTargetRect, CreateControl(clickedTarget, mousePosition)),
                (promptedTarget, cancellation, scaledTargetRect, controlId) => mUIThreadInvoker.ScheduleInvoke(() =>
                {
                    if (!cancellation.IsCancellationRequested)
                    {
                        OnTargetReady(promptedTarget, scaledTargetRect, controlId ?? CreateControl(promptedTarget, mousePosition));
                    }
                }),
                createdTarget => CreateControl(createdTarget, mousePosition),
                mRecordingController.RecordingMode == RecordingMode.Automatic);
        }

        private void CloseRecordingBox()
        {
            if (mRecordingBox == null)
            {
                return;
            }

            mRecordingBox.CancelDelay();
            mRecordingBox.CloseWindow = true;
            mRecordingBox = null;
        }

        /// <summary>
        /// The target's control, found or made by the adapter's interrogation; null if it makes none.
        /// </summary>
        private ComponentIdentity CreateControl(IBasicControlTarget target, Point mousePosition)
        {
            ComponentIdentity controlId = null;
            mUIThreadInvoker.Invoke(() =>
            {
                var args = new CreateControlArgs
                {
                    AdapterId = mAdapter.UniqueId.ToString(),
                    ControlHwnd = target.GetHandle(),
                    Point = mousePosition,
                    Id = target.Id,
                    ControlName = target.Name,
                    FromRecording = true
                };
                if (!InterrogationService.TryGetOrCreateControl(args, out controlId, out _))
                {
                    controlId = null;
                }
            });
            return controlId;
        }

        private void OnTargetReady(IBasicControlTarget target, System.Windows.Rect scaledTargetRect, ComponentIdentity controlId)
        {
            if (!ComponentIdentity.IsNullOrEmpty(controlId))
            {
                TargetReady?.Invoke(this, new ApplicationTargetReadyEventArgs(mApplication, controlId, target.UniqueId, scaledTargetRect, null, false));
            }
        }
    }
}
