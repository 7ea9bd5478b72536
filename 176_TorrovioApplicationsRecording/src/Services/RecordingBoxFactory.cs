/*
 * Builds the on-screen recording box for a hovered target. It consists of a window outlining the
 * target and a small square button window placed just outside the outline's left edge, both
 * positioned in DPI-scaled units after the target is clipped to its screen. It then starts a
 * background task that waits out the hover delay. For automatic action recording, that task also
 * creates the control under a factory-wide semaphore. It finally passes the result to the
 * step-editor callback unless the token was cancelled first. The returned box receives that token
 * source and task through Initialize, so cancelling the token stops the pending step editor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using Torrovio.Applications.Recording.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Point = System.Drawing.Point;

namespace Torrovio.Applications.Recording.Services
{
    [Service(typeof(IRecordingBoxFactory), SupportedContainers = SupportedContainers.Add_In_AND_RaltaRixLibrary)]
    public class RecordingBoxFactory : IRecordingBoxFactory
    {
        private readonly IRecordingController mRecordingController;
        private readonly IRecorderDictionary mRecorderDictionary;
        private readonly ITaskRunner mTaskRunner;
        private readonly IDialogService mDialogService;
        private readonly IDIProvider mDIProvider;
        /// <summary>
        /// Created with count 1, so it allows a single holder at a time across every box made by
        /// this factory.
        /// </summary>
        private readonly SemaphoreSlim mControlCreationSempahore;

        public RecordingBoxFactory(IRecordingController recordingController,
                                    IRecorderDictionary recorderDictionary,
                                    ITaskRunner taskRunner,
                                    IDialogService dialogService,
                                    IDIProvider diProvider)
        {
            mRecordingController = recordingController;
            mRecorderDictionary = recorderDictionary;
            mTaskRunner = taskRunner;
            mDialogService = dialogService;
            mDIProvider = diProvider;

            mControlCreationSempahore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Creates (and displays) a recording widget at the specified target
        /// after a brief waiting period and also kicks off a task to create the step editor
        /// if the mouse hasn't moved.
        /// </summary>
        public IRecordingBox CreateRecordingBox(IBasicControlTarget bcTarget,
            IInterrogationTargetDesigner targetDesigner,
            Point originalMousePosition,
            TargetButtonClickEventHandler clickEventHandler,
            PromptForRecordStepHandler delayedStepEditorHandler,
            ControlCreationHandler controlCreationHandler,
            bool automaticRecording)
        {
            // All delegates are required because the button click and the background task capture
            // them.
            if (bcTarget == null)
            {
                throw new ArgumentNullException(nameof(bcTarget));
            }

            if (targetDesigner == null)
            {
                throw new ArgumentNullException(nameof(targetDesigner));
            }

            if (clickEventHandler == null)
            {
                throw new ArgumentNullException(nameof(clickEventHandler));
            }

            if (delayedStepEditorHandler == null)
            {
                throw new ArgumentNullException(nameof(delayedStepEditorHandler));
            }

            if (controlCreationHandler == null)
            {
                throw new ArgumentNullException(nameof(controlCreationHandler));
            }

            Rectangle unscaledTargetRect;

            // This is the "targeted" (not selected) screen rect, in pixels
            try
            {
                // This can cause exception "TargetInvocationException" when the (pinned/yellow) target is torn down
                // right about the same time.
                unscaledTargetRect = bcTarget.GetScreenRectangle(); 
            }
            catch (TargetInvocationException)
            {
                // A screen rectangle that cannot be read means the target is being torn down, so
                // callers must accept null as meaning no box was created.
                return null; // Ignore & move on.
            }

            // Manual recording uses Targeted. Automatic recording starts as Automatic when the
            // target is attached and as NotReady otherwise, switching later through the Attached
            // handler below.
            var mode = ButtonMode.Targeted;

            if (automaticRecording)
            {
                mode = bcTarget.IsAttached ? ButtonMode.Automatic : ButtonMode.NotReady;
            }
             
            // A manual startup location leaves placement to GetScaledRectAndUpdateWindow, and the
            // window gets no taskbar entry.
            var optionalDialogParams = new Dictionary<string, object>
            {
                    {"WindowStartupLocation", WindowStartupLocation.Manual},
                    {"ShowInTaskbar", false}
            };

            // Handed to ShowWindow, in this order, for building the RecordingBoxWindow.
            var constructorParameters = new object[]
            {
                originalMousePosition,
                unscaledTargetRect, bcTarget,
                targetDesigner,
                mode
            };

            // Main recording window
            var recordingWidget = mDialogService.ShowWindow<RecordingBoxWindow>(null!, mDIProvider,
                constructorParameters, 
                optionalDialogParams);

            // The box logic is the window's DataContext. The button window is later given the same
            // DataContext, so both windows drive one box.
            var recordingBox = recordingWidget.DataContext as IRecordingBox;

            // Button window (used to initiate automatic recording with click or hover)
            var buttonWindow = mDIProvider.GetInstance(typeof(RecordingButtonWindow)) as Window;

            // Size the main recording window
            Rect scaledRect = GetScaledRectAndUpdateWindow(unscaledTargetRect, recordingWidget, buttonWindow, out Button button);

            if (mode == ButtonMode.NotReady)
            {
                // A NotReady box becomes Automatic once the target attaches. The lambda captures
                // recordingBox for that switch.
                bcTarget.Attached += (sender, args) => BcTarget_Attached(sender, args, recordingBox);   
            }

            // The click handler receives the scaled, clipped rectangle, not the raw pixel one.
            button.Click += (sender, args) => clickEventHandler(sender, args, bcTarget, scaledRect);

            // Actions and values need a delay before creating the control, so that a rapid passthrough of
            // the mouse doesn't create an object.  Captures and asserts don't need a delay
            var isAction = mRecorderDictionary.IsRecordableAction(bcTarget.GetType());

            // This wll just flash screen (and widget) but not create a control.
            var delayedCancelTokenSource = new CancellationTokenSource();
            // The token source is created before the task so that both the task and the box
            // observe the same cancellation.
            var delayedStepEditorTask = mTaskRunner.Run(() => StartNewDelayedInterrogationTask(isAction, bcTarget,
                scaledRect,
                delayedStepEditorHandler,
                controlCreationHandler,
                automaticRecording,
                delayedCancelTokenSource));

            // The box receives the token source and the task, which gives it the means to cancel
            // the pending step editor.
            recordingBox.Initialize(scaledRect, 
                delayedCancelTokenSource, delayedStepEditorTask);

            return recordingBox;
        }

        /// <summary>
        /// Clips the pixel target rectangle to its screen, converts it to DPI-independent units,
        /// sizes and places the outline window around it, and shows the button window next to it.
        /// The returned scaled rectangle is the one used by the click handler and the delayed task.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual Rect GetScaledRectAndUpdateWindow(Rectangle rawTargetRect, Window recordingWidget, Window buttonWindow, out Button button)
        {
            // Share DataContext between both windows
            buttonWindow.Owner = recordingWidget;

            buttonWindow.DataContext = recordingWidget.DataContext;
            var rectangle = recordingWidget.FindName("Rectangle") as System.Windows.Shapes.Rectangle;
            // Both windows must define elements with these names, because they are dereferenced
            // with ! further down.
            button = buttonWindow.FindName("Button") as Button;

            // Find out if recording window is going off the screen
            System.Drawing.Rectangle targetedRectangle = rawTargetRect;
            // Screen.FromRectangle picks the screen holding the largest part of the target, and
            // that screen's bounds drive the clipping below.
            Screen screenWhereBoxWouldBe = Screen.FromRectangle(targetedRectangle);

            // For recording widget, we need to scale it to account for device's display DPI settings that
            // may specify something other than 100% scaling and AdaptiveFramework apps such as Desktop Interaction Studio 
            // don't do that.  Thus in order to be accurate in positioning, we must scale for DPI.  SemiTargetedRect does not 
            // not know anything about the DPI of the device.
            DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(recordingWidget);

            // Adjust for FUTURE button size when determining screen size which will need to shrink to be visible
            var widthAdjustment = button!.Width / dpi.DpiScaleX;

            // When the target starts off the left edge, the width is trimmed to the visible part
            // minus room for the button (minimum 2), and X moves right by the same room. Example:
            // at DpiScaleX 1.5 a 48-wide button gives an adjustment of 32. Left -100 and Right 200
            // on a screen starting at 0 then give X 32 and Width 168.
            if (targetedRectangle.Left < screenWhereBoxWouldBe.Bounds.Left)   // Off left
            {
                targetedRectangle.Width = targetedRectangle.Right - screenWhereBoxWouldBe.Bounds.Left - (int)widthAdjustment;
                if (targetedRectangle.Width < 2)
                {
                    targetedRectangle.Width = 2;
                }

                targetedRectangle.X = screenWhereBoxWouldBe.Bounds.X + (int)widthAdjustment;
            }
            else if (targetedRectangle.Right > screenWhereBoxWouldBe.Bounds.Right)     // Off right
            {
                // Off the right edge, the width shrinks so Right meets the screen edge. For
                // example, X 1800 and Width 300 on a screen ending at 1920 give Width 120.
                targetedRectangle.Width = screenWhereBoxWouldBe.Bounds.Right - targetedRectangle.X;
            }

            if (targetedRectangle.Top < screenWhereBoxWouldBe.Bounds.Top)        // Off top
            {
                // Off the top, the height is cut by the same button adjustment but Y sits on the
                // screen's top edge. For example, Bottom 100 on a screen starting at 0, with
                // adjustment 32, gives Height 68 at Y 0.
                targetedRectangle.Height = targetedRectangle.Bottom - screenWhereBoxWouldBe.Bounds.Top - (int)widthAdjustment;
                if (targetedRectangle.Height < 2)
                {
                    targetedRectangle.Height = 2;
                }

                targetedRectangle.Y = screenWhereBoxWouldBe.Bounds.Y;
            }
            else if (targetedRectangle.Bottom > screenWhereBoxWouldBe.Bounds.Bottom)    // Off the bottom
            {
                // Off the bottom, the height shrinks so Bottom meets the screen edge.
                targetedRectangle.Height = screenWhereBoxWouldBe.Bounds.Bottom - targetedRectangle.Y;
            }

            // Pixels are divided by the DPI scale. At 1.5, X 300 becomes 200.
            Rect scaledTargetRect = new Rect(targetedRectangle.X / dpi.DpiScaleX, targetedRectangle.Y / dpi.DpiScaleY,
                targetedRectangle.Width / dpi.DpiScaleX, targetedRectangle.Height / dpi.DpiScaleY);

            // Original target rect adjust accounting for dpi adjustments.
            // Default DataContext is Recorder (host does not update it)
            var strokeThickness = rectangle!.StrokeThickness / dpi.DpiScaleX;

            // The outline grows by the scaled stroke on each side. For example, StrokeThickness 3
            // at 1.5 gives 2, so a 100-wide rect gets a 104-wide outline.
            rectangle.Height = scaledTargetRect.Height + strokeThickness * 2;
            rectangle.Width = scaledTargetRect.Width + strokeThickness * 2;

            // Adjust for stroke thickness: centers stroke on edge
            recordingWidget.Left = scaledTargetRect.Left - strokeThickness;
            // Shifting the window by the stroke centers the outline's stroke on the target's edge.
            recordingWidget.Top = scaledTargetRect.Top - strokeThickness;
            recordingWidget.Width = rectangle.Width; // Account for 2x the outline stroke thickness
            recordingWidget.Height = rectangle.Height; // Account for 2x the outline stroke thickness

            // Attached to top but on outside.
            buttonWindow.Left = scaledTargetRect.Left - widthAdjustment - strokeThickness;
            // The button window is a square of side widthAdjustment, flush against the outline's
            // left side and top-aligned with it.
            buttonWindow.Top = scaledTargetRect.Top - strokeThickness;
            buttonWindow.Width = widthAdjustment;
            buttonWindow.Height = widthAdjustment;

            // Only the button window is shown here, because ShowWindow already displayed the
            // recording window.
            buttonWindow.Show();

            return scaledTargetRect;
        }

        private void BcTarget_Attached(object sender, EventArgs e, IRecordingBox btn)
        {
            // Switches a NotReady box to Automatic once its target attaches.
            btn.Mode = ButtonMode.Automatic;
        }

        /// <summary>
        /// Waits out the hover delay on a background thread. For automatic action recording it
        /// first creates the control while holding the semaphore, so only one creation runs at a
        /// time. Afterwards it calls the step-editor handler with the interrogation result, unless
        /// the token was cancelled first. Cancellation ends it silently.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void StartNewDelayedInterrogationTask(bool isAction, IBasicControlTarget bcTarget,
            Rect scaledTargetRect,
            PromptForRecordStepHandler delayedStepEditorHandler,
            ControlCreationHandler controlCreationHandler,
            bool createControlImmediately,
            CancellationTokenSource cancelToken)
        {
            ComponentIdentity? interrogationResult = null;

            try
            {
                // Expected remaining hover time until a control should be created or showing  the step editor
                int hoverDelay = isAction && createControlImmediately ?
                    mRecordingController.RecordingActionHoverDelay :
                    mRecordingController.RecordingHoverDelay;

                // The path without automatic actions simply sleeps this full delay below.
                var remainingMs = hoverDelay;

                if (isAction && createControlImmediately)    // If we need to create the control immediately with actions
                {
                    // Don't create more than one at a time because the interrogation will return the wrong control
                    // and create two controls at the same location.
                    // Note: We used to interrogate first and then attach which would mean this step could have been
                    // a simple lock statement but we need to attach first so that we can select a ParentTorrovioCompositePath
                    // root for the records that we add to the repository.  Otherwise we will be adding objects with
                    // no root in the path which is pretty useless.

                    DateTime createControlStartTime = DateTime.Now;
                    // A cancelled Wait throws before the try, so Release runs only after a
                    // successful Wait.
                    mControlCreationSempahore.Wait(cancelToken.Token);
                    try
                    {
                        // We are done waiting to hover - start to create a control now
                        DateTime nowSemaphoreEntered = DateTime.Now;
                        // Time spent queued behind other creations counts against the hover delay.
                        int waitingTime = (int)(nowSemaphoreEntered - createControlStartTime).TotalMilliseconds;

                        // Add a short delay to allow another creation to finish
                        remainingMs = hoverDelay - waitingTime;
                        if (remainingMs > 0)
                        {
                            // A fixed 250 ms pause runs whenever any hover time is left, however
                            // much it is. For example, a delay of 800 after waiting 100 leaves 700
                            // but still pauses only 250.
                            Task.Delay(250, cancelToken.Token).Wait(cancelToken.Token);
                        }

                        // Can cause exception System.Runtime.InteropServices.COMException with message "The service is not available.  (Exception from HRESULT: 0x80080005 (CO_E_SERVER_STOPPING))"
                        // For example, Excel closed but host is still there.
                        interrogationResult = controlCreationHandler(bcTarget);

                        // Cancel and return if requested, otherwise we already made the control accidentally!!!
                        if (cancelToken.IsCancellationRequested)
                        {
                            // This return still releases the semaphore through finally. The
                            // control already created is not undone.
                            return;
                        }

                        DateTime nowSemaphoreReleased = DateTime.Now;
                        int controlCreationTime = (int)(nowSemaphoreReleased - createControlStartTime).TotalMilliseconds;

                        // Now measured from before the semaphore wait. Continuing the example, 200
                        // ms of creation gives about 550 elapsed and 250 left to sleep.
                        remainingMs = hoverDelay - controlCreationTime;
                    }
                    finally
                    {
                        // Released even on cancellation or when the creation handler throws, so
                        // later boxes are not blocked.
                        mControlCreationSempahore.Release();
                    }
                } // End if (isAction && createControlImmediately)

                // Sleep out any remaining time.
                if (remainingMs > 0)
                {
                    // Both Delay and Wait observe the token, so cancelling during the sleep throws
                    // OperationCanceledException.
                    Task.Delay(remainingMs, cancelToken.Token).Wait(cancelToken.Token);
                }
            }
            // There is no way to remove a cancelToken from the TaskScheduler's queue and tell it to ignore and decrement its count
            catch (OperationCanceledException) // This is a subclass of TaskCancelledException
            {
                // Cancellation is the normal exit. Other exceptions, such as those from the
                // creation handler, propagate out of this method.
                return; // Expected when mouse has moved - just silently stop without knowing that it is unincremeneted
            }


            // Reached only when the delay ran out without cancellation. interrogationResult is
            // null except for automatic action recording.
            delayedStepEditorHandler(bcTarget, cancelToken, scaledTargetRect, interrogationResult);
        }
    }
}
