/*
 * Draws numbered highlight boxes over the controls that application steps target, and keeps them
 * aligned while the target window moves. HighlightStepControlWithOverlay first asks a design
 * adapter to highlight the element itself, sending it a JSON payload. Only when there is no
 * adapter, or the adapter call fails, does it open an AutopilotStepBoxWindow on the UI thread,
 * stack it in Z-order and register it in shared collections. The first box starts a background
 * polling loop that hides boxes while the window moves and repositions them once the window rect
 * holds still. RemoveOverlayHighlights closes every box, clears the shared maps and adapter state,
 * and ends that loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Autopilot.Design.ViewModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using RaltaRix;
using Torrovio.Design;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Design;
using IPauseService = Torrovio.Core.Services.IPauseService;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Service for highlighting UI elements with overlay boxes during test execution and recording.
    /// 
    /// This service supports a dual mode: If an Autopilot adapter is found for the target app, it delegates
    /// highlighting to the adapter's proprietary mechanism(IAutopilotInfoProvider).
    /// Otherwise, it falls back to the default work flow of drawing transparent overlay windows over the application.    
    /// It manages multiple highlight boxes, tracks window movement, handles DPI scaling, and ensures proper
    /// Z-order positioning to keep highlights visible while maintaining proper application behavior.
    /// The service runs a background thread to monitor window movements and updates highlight positions accordingly.
    /// </summary>
    [RaltaRix.Service(typeof(IStepHighlighter), RaltaRix.ServiceType.Singleton, RaltaRix.SupportedContainers.All)]
    public class StepHighlighter : IStepHighlighter
    {
        #region PrivateVariables

        #region Application Dependencies

        private readonly IDialogService mDialogService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IDIProvider mDIProvider;
        private readonly ILogger mLogger;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IWinApiHelper mWinApiHelper;
        private readonly IThreadFactory mThreadFactory;
        private readonly IPauseService mPauseService;
        private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
        private readonly IStepHighlightColorService mStepHighlightColorService;

        #endregion

        #region Highlighting State

        /** Track number of highlighting boxes, which control it is associated to, and application to which it belongs to  */
        private readonly List<Window> mCurrentHighlightingBoxes;
        /// <summary>
        /// Maps each overlay box to the WindowHandle of the step it highlights, which may be zero;
        /// MoveHighlightBox reads it for its Win32 fallback.
        /// </summary>
        private readonly Dictionary<Window, IntPtr> mControlToHighlightBox;
        /// <summary>
        /// Maps each overlay box to its step Id, which MoveHighlightBox passes to the adapter to
        /// fetch fresh bounds.
        /// </summary>
        private readonly Dictionary<Window, string> mControlToIdString;
        /// <summary>
        /// Top-level container window of the last highlighted step. The polling loop, Z-order
        /// insertion and EnsureHighlightZOrder all key off it, and RemoveOverlayHighlights sets it
        /// back to zero.
        /// </summary>
        private IntPtr mHighlightedAppHwnd;

        /** Track state for active and current highlighting window */
        private bool mCurrentlyTrackingHighlightedApp;
        /// <summary>
        /// Window rect at the moment the boxes were last placed; offsets for moved boxes are
        /// measured from it.
        /// </summary>
        private Rectangle mAppLastStableRect;
        /// <summary>
        /// Most recent window rect seen by the poller. When it differs from the stable rect, the
        /// window has moved but the boxes have not been repositioned yet.
        /// </summary>
        private Rectangle mAppMovementTrackingRect;

        /** Track highlighting z order state*/
        private IntPtr mLatestDrawnBoxHandle;

        /** Track movement of the application window in background */
        private IThread mUpdateWindowsThread;
        /// <summary>
        /// Marked volatile because it is cleared on one thread while the polling loop reads it on
        /// its own thread; the loop exits at its next check.
        /// </summary>
        private volatile bool mUpdateThreadRunning;

        /** Track adapter state for highlighting window */
        private IAutopilotInfoProvider mCurrentAutopilotInfoProvider;
        /// <summary>
        /// Only the Id of the most recent adapter-highlighted step is kept, so cleanup
        /// un-highlights just that one element.
        /// </summary>
        private string mHighlightedIdString;

        /** Track UI scroll interactions to prevent background thread race conditions */
        private bool mHasScrolledRecently;
        /// <summary>
        /// Set when movement is detected so that the next unchanged poll still repositions the
        /// boxes, even if the window rect ended back where it started.
        /// </summary>
        private bool mAwaitingStableScroll;

        #endregion
        #endregion
        #region InterfaceMethods

        /// <summary>
        /// Only stores dependencies and creates empty tracking collections; no box window or thread
        /// exists until the first overlay is drawn.
        /// </summary>
        public StepHighlighter(IDialogService dialogService,
            IUIThreadInvoker uIThreadInvoker,
            IDIProvider dIProvider,
            ILogger logger,
            IComponentDictionaryService componentDictionary,
            IWinApiHelper winApiHelper,
            IThreadFactory threadFactory,
            IPauseService pauseService,
            IAutopilotConfigurationService autopilotConfigurationService,
            IStepHighlightColorService stepHighlightColorService)
        {
            mDialogService = dialogService;
            mUIThreadInvoker = uIThreadInvoker;
            mDIProvider = dIProvider;
            mLogger = logger;
            mComponentDictionary = componentDictionary;
            mWinApiHelper = winApiHelper;
            mThreadFactory = threadFactory;
            mPauseService = pauseService;
            mAutopilotConfigurationService = autopilotConfigurationService;
            mStepHighlightColorService = stepHighlightColorService;
            mCurrentHighlightingBoxes = [];
            mControlToHighlightBox = [];
            mControlToIdString = [];
            // Zero means no box has been drawn yet, so the first insertion is stacked against the
            // application window.
            mLatestDrawnBoxHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Throws only on a null step; every other failure is logged and swallowed, leaving the
        /// step without an overlay. A successful adapter highlight returns early, so no box window,
        /// tracking entry or polling thread is created for it.
        /// </summary>
        public void HighlightStepControlWithOverlay(BaseApplicationStep applicationStep)
        {
            if (applicationStep == null)
            {
                throw new ArgumentNullException(nameof(applicationStep));
            }

            string methodName = "StepHighlighter.HighlightStepControlWithOverlay";

            // Compute and store colors based on technology
            Color highlightColor = mStepHighlightColorService.GetHighlightColor(applicationStep.Technology);
            Color textColor = mStepHighlightColorService.GetTextColor(applicationStep.Technology);
            // The step carries these colors out of this method; StepColor is cleared again below
            // when no rectangle can be drawn.
            applicationStep.StepColor = highlightColor;
            applicationStep.StepTextColor = textColor;

            // Whether this lookup yields an IAutopilotAdapter decides which of the two
            // highlighting paths runs first.
            var designComponent = mComponentDictionary.GetDesignComponent(new ComponentIdentity(applicationStep.ApplicationId), true);
            if (designComponent is IAutopilotAdapter adapter)
            {
                // Kept in fields so RemoveOverlayHighlights can later un-highlight the element and
                // MoveHighlightBox can re-query bounds; a later adapter step overwrites them.
                mCurrentAutopilotInfoProvider = adapter.AutopilotInfoProvider;
                mHighlightedIdString = applicationStep.Id;

                mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Adapter found for ApplicationId '{applicationStep.ApplicationId}'. Attempting TryHighlightElement for ID '{applicationStep.Id}'.");
                // The adapter payload uses the configured web colors, not the technology colors
                // computed above. Each passes through FormatHexColor and then ConvertToCssColor,
                // which returns a fallback for anything not shaped as 0x plus six hex digits.
                var backgroundColor = ConvertToCssColor(AutopilotConfigurationService.FormatHexColor(mAutopilotConfigurationService.WebApplicationHighlightColor));
                var foregroundColor = ConvertToCssColor(AutopilotConfigurationService.FormatHexColor(mAutopilotConfigurationService.WebApplicationTextColor));
                var payload = new
                {
                    text = applicationStep.StepNumber,
                    background = backgroundColor,
                    foreground = foregroundColor
                };
                // Produces a JSON object with text, background and foreground properties for the
                // adapter.
                string highlightJson = JsonSerializer.Serialize(payload);
                bool highlightSucceeded = false;
                // The adapter is called on the UI thread, and its result is carried out through
                // the captured local.
                mUIThreadInvoker.Invoke(() =>
                {
                    highlightSucceeded = mCurrentAutopilotInfoProvider.TryHighlightElement(applicationStep.Id, highlightJson);
                });
                mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: TryHighlightElement returned {highlightSucceeded} for Step number: {applicationStep.StepNumber}.");

                // On failure, execution falls through to overlay drawing with
                // mCurrentAutopilotInfoProvider still set, so Case1 below can still ask it for
                // bounds.
                if (highlightSucceeded)
                {
                    return;
                }
            }
            else
            {
                mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: No IAutopilotAdapter found for ApplicationId '{applicationStep.ApplicationId}'. Falling back to overlay highlighting.");
            }

            try
            {
                // Set before any Z-order or tracking work, because InsertIntoZOrder,
                // EnsureHighlightZOrder and the poller all read this field.
                mHighlightedAppHwnd = applicationStep.TopLevelContainerWindowHandle;
                // Passed to the dialog service as window properties so the box is placed by its
                // own coordinates and stays out of the taskbar.
                Dictionary<string, object> windowProps = new()
                {
                    { "WindowStartupLocation", WindowStartupLocation.Manual },
                    { "ShowInTaskbar" , false }
                };

                Rectangle rectangleToDraw;
                Rectangle appBoundRect = default;

                // Case1: Try to get bounding rectangle from autopilot info provider if available
                if (mCurrentAutopilotInfoProvider != null && mCurrentAutopilotInfoProvider.GetControlBoundingRectangle(applicationStep.Id, out appBoundRect))
                {
                    // Adapter bounds take priority over the step's window handle and its recorded
                    // global rectangle.
                    rectangleToDraw = appBoundRect;
                    mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Rectangle from AutopilotInfoProvider: {rectangleToDraw}. ID: '{applicationStep.Id}'.");
                }
                // Case2: Fall back to window rectangle if control rectangle is not available
                else if (applicationStep.WindowHandle != 0)
                {
                    // Uses the live rect of the step's own window, so a window that has moved
                    // since recording is still found.
                    if (mWinApiHelper.GetWindowRect(applicationStep.WindowHandle, out Rectangle winRect))
                    {
                        rectangleToDraw = winRect;
                        mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Rectangle from GetWindowRect (handle 0x{applicationStep.WindowHandle:X}): {rectangleToDraw}.");
                    }
                    else
                    {
                        // Fallback to global bounding rectangle
                        rectangleToDraw = applicationStep.GlobalBoundingRectangle;
                        // Also taken when the handle is non-zero but no longer yields a rect.
                        mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: GetWindowRect failed for handle 0x{applicationStep.WindowHandle:X}. Using GlobalBoundingRectangle: {rectangleToDraw}.");
                    }
                }
                // Final fallback to global bounding rectangle if no window handle
                else
                {
                    // Used when the step has no window handle; a default rectangle here leads to
                    // the empty-rect exit below.
                    rectangleToDraw = applicationStep.GlobalBoundingRectangle;
                    mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: WindowHandle is zero. Using GlobalBoundingRectangle: {rectangleToDraw}.");
                }

                // The box window receives these arguments by position: rectangle, step number,
                // highlight color, then text color.
                object[] dialogArguments = [rectangleToDraw, applicationStep.StepNumber, highlightColor, textColor];

                // An empty rect means no source gave anything usable; in that case no box,
                // tracking entry or polling is set up.
                if (rectangleToDraw.IsEmpty)
                {
                    // Clear color to prevent report card highlighting
                    applicationStep.StepColor = Color.Empty;
                    mLogger.LogWarning<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Initial rectangle is empty for Step number: {applicationStep.StepNumber}. Cannot highlight control.");
                    return;
                }

                Window autopilotStepBox = null;
                // Signals once the UI-thread creation attempt ends, whether it produced a window
                // or threw.
                TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

                mUIThreadInvoker.Invoke(() =>
                {
                    try
                    {
                        mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Creating AutopilotStepBoxWindow for Step number: {applicationStep.StepNumber}");
                        // A failure here is logged and leaves autopilotStepBox null, which the
                        // check below turns into an error log rather than a throw.
                        autopilotStepBox = mDialogService.ShowWindow<AutopilotStepBoxWindow>(null, mDIProvider, dialogArguments, windowProps);
                    }
                    catch (Exception e)
                    {
                        mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, $"{methodName}: Error highlighting step control: {e.Message}");
                    }
                    finally
                    {
                        // Set in finally so the Wait below is released even when creation fails.
                        completionSource.SetResult(true);
                    }
                });

                // Blocks the caller until the creation delegate has finished, so autopilotStepBox
                // is settled before it is checked.
                completionSource.Task.Wait();

                if (autopilotStepBox != null)
                {
                    mLogger.LogDebug<StepHighlighter>(StudioLoggerConsts.AUTOPILOT, $"{methodName}: StepBox window created for control: {applicationStep.ControlName}.");

                    mUIThreadInvoker.Invoke(() =>
                    {
                        // Reads the native handle of the box; InsertIntoZOrder rejects a zero
                        // handle.
                        IntPtr windowHandle = new WindowInteropHelper(autopilotStepBox).Handle;
                        // If the box cannot be stacked relative to the app window or the previous
                        // box, it is made topmost instead so it stays visible.
                        if (!InsertIntoZOrder(mHighlightedAppHwnd, windowHandle))
                        {
                            autopilotStepBox.Topmost = true;
                        }

                        // Ensure new highlighting box appears behind any opened popup
                        EnsureHighlightZOrder();
                    });

                    // Start tracking application movement before highlighting appears and draw the highlighting box
                    if (!mCurrentlyTrackingHighlightedApp)
                    {
                        // Polling is started only once per highlighting session;
                        // StopPollingForWindowMovement resets the tracking flag.
                        StartPollingForWindowMovement();
                        mCurrentlyTrackingHighlightedApp = true;
                    }

                    // Track application-specific information for this highlighting window
                    mControlToHighlightBox.Add(autopilotStepBox, applicationStep.WindowHandle);
                    // MoveHighlightBox reads these maps to relocate this particular box after the
                    // window moves.
                    mControlToIdString.Add(autopilotStepBox, applicationStep.Id);
                    // The list is locked because the polling thread copies it under the same lock
                    // before moving boxes.
                    lock (mCurrentHighlightingBoxes)
                    {
                        mCurrentHighlightingBoxes.Add(autopilotStepBox);
                    }
                }
                else
                {
                    mLogger.LogError(StudioLoggerConsts.AUTOPILOT, "Error highlighting step control, no Window created.");
                }
            }
            catch (Exception e)
            {
                // Catches every failure, including Z-order or window-property errors, so a
                // highlighting problem does not propagate to the caller.
                mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, $"Error highlighting step control: {e.Message}");
            }
        }

        /// <summary>
        /// Also called from the polling thread when the target window is gone. With nothing
        /// highlighted, it only resets fields and stops polling.
        /// </summary>
        public void RemoveOverlayHighlights()
        {
            foreach (Window window in mCurrentHighlightingBoxes)
            {
                try
                {
                    // Each close is attempted separately, so one failing window does not stop the
                    // others from closing.
                    mUIThreadInvoker.Invoke(() => { window.Close(); });
                }
                catch (Exception e)
                {
                    mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, "Error closing window.");
                }
            }

            // Resetting the last drawn handle makes the first box of the next session stack
            // against its app window again.
            mLatestDrawnBoxHandle = IntPtr.Zero;
            mHighlightedAppHwnd = IntPtr.Zero;
            lock (mCurrentHighlightingBoxes)
            {
                mCurrentHighlightingBoxes.Clear();
            }
            mControlToHighlightBox.Clear();
            mControlToIdString.Clear();
            mHasScrolledRecently = false;
            mAwaitingStableScroll = false;

            // Adapter cleanup: un-highlight the element and clear adapter references
            if (mCurrentAutopilotInfoProvider != null && !string.IsNullOrEmpty(mHighlightedIdString))
            {
                // Only the last adapter-highlighted Id is un-highlighted, and the provider
                // reference is dropped even if that call throws.
                try
                {
                    mUIThreadInvoker.Invoke(() =>
                    {
                        mCurrentAutopilotInfoProvider.TryUnHighlightElement(mHighlightedIdString);
                    });
                }
                catch (Exception e)
                {
                    mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, "Error removing element highlight during cleanup.");
                }
                mCurrentAutopilotInfoProvider = null;
            }
            
            // This only clears flags. The polling loop notices on its next pass and ends; it is
            // not waited for here.
            StopPollingForWindowMovement();
        }

        /// <summary>
        /// Turns 0x plus six hex digits into a CSS hex color by swapping the prefix for #, so
        /// 0x1A2B3C becomes #1A2B3C. Any other length, prefix or character yields the fixed
        /// fallback string.
        /// </summary>
        private string ConvertToCssColor(string hexColor)
        {
            // Length 8 allows exactly the two-character prefix plus six digits, so shorter forms
            // and forms carrying extra digits fall back.
            if (string.IsNullOrEmpty(hexColor) || hexColor.Length != 8 || hexColor[0] != '0' || (hexColor[1] != 'x' && hexColor[1] != 'X'))
            {
                return "#66CDAA"; // Default fallback
            }

            for (int i = 2; i < hexColor.Length; i++)
            {
                char c = hexColor[i];
                bool isHex = char.IsDigit(c) || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
                if (!isHex)
                {
                    return "#66CDAA"; // Fallback on invalid characters
                }
            }

            // Substring(2) drops the prefix and keeps the six digits exactly as written, with
            // their case unchanged.
            return "#" + hexColor.Substring(2);
        }

        /// <summary>
        /// Moves a highlight box by the specified offset, applying screen scaling for UI_LEVEL highlighting.
        /// Excludes from coverage due to UI thread dependencies and window manipulation.
        /// </summary>
        /// <param name="highlightBox">The window to move</param>
        /// <param name="offsetx">Horizontal offset in pixels</param>
        /// <param name="offsety">Vertical offset in pixels</param>
        [ExcludeFromCodeCoverage]
        private void MoveHighlightBox(Window highlightBox, double offsetx, double offsety)
        {
            // All window changes run on the UI thread, while this method is called from the
            // polling thread.
            mUIThreadInvoker.Invoke(() =>
            {
                // Immediately push the box to the top so it isn't 
                // left behind when the application window scrolls
                highlightBox.Topmost = true;

                // Tracks whether a live position was found; the offsets passed in are used only
                // when neither live source works.
                bool adapterUpdateSucceeded = false;
                // The box is shifted 12 units up and left of the control's corner, so a control at
                // (100,200) puts the box at (88,188); width and height each grow by 12.
                int inflationAmount = 12;
                System.Drawing.Rectangle updatedBounds = default;

                // 1. Process movement and resize via IAutopilotAdapter
                if (mCurrentAutopilotInfoProvider != null &&
                    mControlToIdString.TryGetValue(highlightBox, out string controlRaltarixId) &&
                    !string.IsNullOrEmpty(controlRaltarixId) &&
                    mCurrentAutopilotInfoProvider.GetControlBoundingRectangle(controlRaltarixId, out updatedBounds))
                {
                    highlightBox.Left = updatedBounds.Left - inflationAmount;
                    highlightBox.Top = updatedBounds.Top - inflationAmount;
                    highlightBox.Width = updatedBounds.Width + inflationAmount;
                    highlightBox.Height = updatedBounds.Height + inflationAmount;

                    // The view model gets the bare control size, without the inflation applied to
                    // the window.
                    if (highlightBox.DataContext is AutopilotStepBoxViewModel vm)
                    {
                        vm.RectangleWidth = updatedBounds.Width;
                        vm.RectangleHeight = updatedBounds.Height;
                    }

                    adapterUpdateSucceeded = true;
                }

                // 2. Conditional fallback: Query live window rectangle directly via Win32 API
                if (!adapterUpdateSucceeded &&
                    mControlToHighlightBox.TryGetValue(highlightBox, out IntPtr existingWindow) &&
                    existingWindow != IntPtr.Zero &&
                    mWinApiHelper.GetWindowRect(existingWindow, out Rectangle existingRect))
                {
                    // Only the position is taken from the window rect; the box keeps its current
                    // size.
                    highlightBox.Left = existingRect.Left - inflationAmount;
                    highlightBox.Top = existingRect.Top - inflationAmount;
                    adapterUpdateSucceeded = true;
                }

                // 3. Final fallback to original offset-based tracking when live control resolution fails
                if (!adapterUpdateSucceeded)
                {
                    // Window-rect offsets are scaled by the DPI factor, so a 30-pixel move at 144
                    // DPI shifts the box by 30 × 0.6666667 = 20 units.
                    float screenScalingFactor = GetScreenScalingFactor();
                    highlightBox.Left += offsetx * screenScalingFactor;
                    highlightBox.Top += offsety * screenScalingFactor;
                }

                // Re-show the window immediately after updating its position
                highlightBox.Show();

                // Zero when the box has no native window, in which case the topmost toggle is
                // skipped.
                IntPtr windowHandle = new WindowInteropHelper(highlightBox).Handle;

                if (windowHandle != IntPtr.Zero)
                {
                    // Re-assert z-order
                    IntPtr HWND_TOPMOST = new IntPtr(-1);
                    IntPtr HWND_NOTOPMOST = new IntPtr(-2);
                    const uint flags = Constants.SWP_NOMOVE | Constants.SWP_NOSIZE | Constants.SWP_NOACTIVATE;

                    // Raising the box to topmost and immediately dropping it back leaves it at the
                    // top of the non-topmost windows, in front of the app without staying above
                    // everything.
                    mWinApiHelper.SetWindowPos(windowHandle, HWND_TOPMOST, 0, 0, 0, 0, flags);
                    mWinApiHelper.SetWindowPos(windowHandle, HWND_NOTOPMOST, 0, 0, 0, 0, flags);
                }

                // Clears the Topmost set at the start so the box does not remain above other
                // applications after the move.
                highlightBox.Topmost = false;
            });
        }

        /// <summary>
        /// Hides all currently visible highlighting windows asynchronously on the UI thread.
        /// Excludes from coverage due to UI thread dependencies and window manipulation.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void HideHighlightingWindows()
        {
            // Hidden boxes stay registered, and MoveHighlightBox shows each one again after
            // repositioning it.
            mUIThreadInvoker.Invoke(() =>
            {
                foreach (Window window in mCurrentHighlightingBoxes)
                {
                    window.Hide();
                }
            });
        }

        /// <summary>
        /// Forces a guaranteed synchronous layout update of the highlight overlays to briefly occupy the top of the
        /// Z-Order. This immediately forces Windows DWM to recalculate the visual hierarchy.
        /// Automatically skips update if the target application is not the foreground window or its child window.
        /// </summary>
        private void EnsureHighlightZOrder()
        {
            // There is nothing to order against when no app is being highlighted.
            if (mHighlightedAppHwnd == IntPtr.Zero) return;

            IntPtr activeForegroundWindow = mWinApiHelper.GetForegroundWindow();
            // Comparing root windows lets a child or popup of the app count as foreground too.
            IntPtr rootWindow = mWinApiHelper.GetRootWindow(activeForegroundWindow);
            IntPtr appRootWindow = mWinApiHelper.GetRootWindow(mHighlightedAppHwnd);

            // Skip Z-order reset if the target app hwnd is not the foreground or actively overlapped
            bool isAppActive = (activeForegroundWindow == mHighlightedAppHwnd) ||
                               (rootWindow == appRootWindow) ||
                               (rootWindow == mHighlightedAppHwnd) ||
                               (activeForegroundWindow == appRootWindow);

            if (!isAppActive)
            {
                return;
            }

            const uint flags = Constants.SWP_NOMOVE | Constants.SWP_NOSIZE | Constants.SWP_NOACTIVATE;
            IntPtr HWND_TOPMOST = new IntPtr(-1);
            IntPtr HWND_NOTOPMOST = new IntPtr(-2);

            // Each box gets the same topmost-then-not-topmost toggle used in MoveHighlightBox.
            // Because quiet polls call this method, the boxes are re-raised about every 350 ms
            // while the app is in front.
            mUIThreadInvoker.Invoke(() =>
            {
                foreach (Window window in mCurrentHighlightingBoxes)
                {
                    IntPtr windowHandle = new WindowInteropHelper(window).Handle;
                    if (windowHandle != IntPtr.Zero)
                    {
                        mWinApiHelper.SetWindowPos(windowHandle, HWND_TOPMOST, 0, 0, 0, 0, flags);
                        mWinApiHelper.SetWindowPos(windowHandle, HWND_NOTOPMOST, 0, 0, 0, 0, flags);
                    }
                }
            });
        }

        /// <summary>
        /// Inserts a new window into the Z-order, cascading least recent-most to most recent-most
        /// </summary>
        /// <param name="existingWindow">Reference existing window to maintain highlighting boxes priority</param>
        /// <param name="newWindow">New application window to insert into the z-order</param>
        /// <returns>bool indicating whether new window was successfully inserted into the z-order</returns>
        private bool InsertIntoZOrder(IntPtr existingWindow, IntPtr newWindow)
        {
            string methodName = "StepHighlighter.InsertIntoZOrder";
            // A zero handle fails without touching Z-order, and the caller then makes the box
            // topmost.
            if (existingWindow == IntPtr.Zero || newWindow == IntPtr.Zero)
            {
                mLogger.LogError(StudioLoggerConsts.AUTOPILOT, $"{methodName}: One or both HWNDs are zero. Existing: {existingWindow:X}, New: {newWindow:X}");
                return false;
            }

            mLogger.LogDebug(StudioLoggerConsts.AUTOPILOT, $"{methodName}: Inserting new window into Z-order. Existing: {existingWindow:X}, New: {newWindow:X}, Latest Drawn Handle: {mLatestDrawnBoxHandle:X}");

            try
            {
                const uint flags = Constants.SWP_NOSIZE | Constants.SWP_NOMOVE | Constants.SWP_NOACTIVATE | Constants.SWP_NOOWNERZORDER;

                // The first box is stacked against the app window and each later box against the
                // previously drawn one, which builds the cascade.
                var referenceWindow = mLatestDrawnBoxHandle == IntPtr.Zero ? existingWindow : mLatestDrawnBoxHandle;

                // The flags leave position, size, activation and owner order unchanged, so only
                // the stacking changes.
                var result = mWinApiHelper.SetWindowPos(referenceWindow, newWindow, 0, 0, 0, 0, flags);

                // Recorded even when the call fails, so the next box still stacks against this
                // one.
                mLatestDrawnBoxHandle = newWindow;

                if (!result)
                {
                    mLogger.LogError(StudioLoggerConsts.AUTOPILOT, "Failed to set Z-order for new window.");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, $"Exception while setting Z-order for Highlighting box: {newWindow:X}");
                return false;
            }
        }

        /// <summary>
        /// Starts a background thread to periodically check for window movement and update highlighter position.
        /// </summary>
        private void StartPollingForWindowMovement()
        {
            // A running loop is reused; while the flag is set, a second thread is never started.
            if (mUpdateThreadRunning)
            {
                return;
            }

            // Both rects start equal, so the first poll sees no movement; if the app rect cannot
            // be read, no thread starts.
            if (mWinApiHelper.GetWindowRect(mHighlightedAppHwnd, out Rectangle currentAppRectangle))
            {
                mAppLastStableRect = currentAppRectangle;
                mAppMovementTrackingRect = currentAppRectangle;
            }
            else
            {
                mLogger.LogError(StudioLoggerConsts.AUTOPILOT, $"{nameof(StartPollingForWindowMovement)}: Failed to get initial window rectangle for App Hwnd: {mHighlightedAppHwnd:X}");
                return;
            }

            mLogger.LogInformation(StudioLoggerConsts.AUTOPILOT, $"{nameof(StartPollingForWindowMovement)}: Start Tracking application for movement. App Hwnd: {mHighlightedAppHwnd:X}");
            mUpdateThreadRunning = true;
            // The loop runs about every 350 ms. Movement hides the boxes, the first unchanged poll
            // after movement repositions them, and quiet polls re-raise them.
            mUpdateWindowsThread = mThreadFactory.CreateThread(() =>
            {
                while (mUpdateThreadRunning)
                {
                    try
                    {
                        if (!mWinApiHelper.GetWindowRect(mHighlightedAppHwnd, out Rectangle currentAppWindow))
                        {
                            // Check if the window handle still exists before stopping the background tracker thread.
                            if (!mWinApiHelper.IsValidWindow(mHighlightedAppHwnd))
                            {
                                mLogger.LogInformation(StudioLoggerConsts.AUTOPILOT, $"{nameof(StartPollingForWindowMovement)}: Target application window (Hwnd: {mHighlightedAppHwnd:X}) no longer exists. Removing highlight overlays.");
                                // Called on this thread; it clears the running flag through
                                // StopPollingForWindowMovement before the break.
                                RemoveOverlayHighlights();
                                break;
                            }

                            // If the window is temporarily unresolvable but handle is alive, wait and retry.
                            mPauseService.Sleep(350);
                            continue;
                        }

                        // An invisible app window hides all boxes and ends polling.
                        // mCurrentlyTrackingHighlightedApp stays true, so only
                        // RemoveOverlayHighlights lets a later highlight start a new loop.
                        if (!mWinApiHelper.IsWindowVisible(mHighlightedAppHwnd))
                        {
                            HideHighlightingWindows();
                            mUpdateThreadRunning = false;
                            break;
                        }

                        // Workaround: When Windows minimizes a window, GetWindowRect often returns
                        // coordinates of -32000 instead of marking it as invisible.
                        bool isSimulatedMinimize = currentAppWindow.Left <= -32000 || currentAppWindow.Top <= -32000;

                        // While minimized, boxes are hidden only when the minimized position
                        // changes, and nothing is moved until the window returns.
                        if (isSimulatedMinimize)
                        {
                            if (mAppMovementTrackingRect.Left != currentAppWindow.Left ||
                                mAppMovementTrackingRect.Top != currentAppWindow.Top)
                            {
                                mAppMovementTrackingRect = currentAppWindow;
                                HideHighlightingWindows();
                            }

                            // Sleep in background so we don't spin at 100% CPU while minimized
                            mPauseService.Sleep(350);
                            continue;
                        }

                        // Step A: Detect NEW movement/scroll start
                        if (mAppMovementTrackingRect.Left != currentAppWindow.Left ||
                            mAppMovementTrackingRect.Top != currentAppWindow.Top ||
                            mAppMovementTrackingRect.Right != currentAppWindow.Right ||
                            mAppMovementTrackingRect.Bottom != currentAppWindow.Bottom ||
                            mHasScrolledRecently)
                        {
                            // Recording the new rect means a following poll with the same rect
                            // falls into Step B, so the window must hold still for one interval
                            // before the boxes move.
                            mAppMovementTrackingRect = currentAppWindow;
                            mHasScrolledRecently = false; // Consume the scroll event flag
                            mAwaitingStableScroll = true; // Lock the background thread during animation
                            HideHighlightingWindows();    // Hide UI while actively moving
                        }
                        // Step B: Check for STABLE position (Do NOT modify detection checks)
                        else if (mAppLastStableRect.Left != mAppMovementTrackingRect.Left ||
                                 mAppLastStableRect.Top != mAppMovementTrackingRect.Top ||
                                 mAppLastStableRect.Right != mAppMovementTrackingRect.Right ||
                                 mAppLastStableRect.Bottom != mAppMovementTrackingRect.Bottom ||
                                 mAwaitingStableScroll)
                        {
                            // For vertical-only scrolls, allow a 500ms tolerance to catch settled actual position
                            bool isVerticalScroll = (mAppLastStableRect.Left == mAppMovementTrackingRect.Left) &&
                                                    (mAppLastStableRect.Top == mAppMovementTrackingRect.Top) &&
                                                    ((mAppLastStableRect.Right != mAppMovementTrackingRect.Right) ||
                                                     (mAppLastStableRect.Bottom != mAppMovementTrackingRect.Bottom));

                            // Equal left and top with a different right or bottom means only the
                            // size changed; the extra 500 ms lets it settle before the boxes are
                            // placed.
                            if (isVerticalScroll)
                            {
                                mPauseService.Sleep(500);
                            }

                            // UI is now completely still. Release our lock.
                            mAwaitingStableScroll = false;
                            mHasScrolledRecently = false; // Clear for the next interaction
                            // The next newly drawn box will therefore stack against the app window
                            // again.
                            mLatestDrawnBoxHandle = IntPtr.Zero; // Reset before redrawing

                            // Offset from the last placement: a window moved from left 100 to 160
                            // gives offsetx 60. Only the final fallback in MoveHighlightBox uses
                            // it.
                            double offsetx = mAppMovementTrackingRect.Left - mAppLastStableRect.Left;
                            double offsety = mAppMovementTrackingRect.Top - mAppLastStableRect.Top;

                            // Move highlighter with new coordinates
                            Window[] boxesToMove;
                            lock (mCurrentHighlightingBoxes)
                            {
                                // Copied under the lock so the calling thread can add boxes while
                                // this thread moves them.
                                boxesToMove = mCurrentHighlightingBoxes.ToArray();
                            }
                            foreach (var window in boxesToMove)
                            {
                                MoveHighlightBox(window, offsetx, offsety);
                            }

                            // Both rects are equal again, so the following quiet polls take the
                            // else branch.
                            mAppLastStableRect = currentAppWindow;
                            mAppMovementTrackingRect = currentAppWindow; // Sync the last seen coordinates
                        }
                        else
                        {
                            // Nothing moved, so the boxes are only kept above the app while it is
                            // in front.
                            EnsureHighlightZOrder();
                        }

                        mPauseService.Sleep(350);
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and the loop keeps running.
                        mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, "Error in update windows thread: " + e.Message);
                    }
                }
            });

            mUpdateWindowsThread.IsBackground = true;
            mUpdateWindowsThread.Name = "Step Highlighter Thread";
            mUpdateWindowsThread.Start();
        }

        /// <summary>
        /// Stops the background polling thread if it is currently running
        /// </summary>
        private void StopPollingForWindowMovement()
        {
            if (mUpdateThreadRunning)
            {
                mUpdateThreadRunning = false;
            }

            // Resetting this lets the next drawn box start a new polling loop.
            mCurrentlyTrackingHighlightedApp = false;
        }

        /// <summary>
        /// Gets the screen scaling factor based on the system DPI.
        /// </summary>
        /// <returns>The scaling factor to apply (1.0 for 100%, 0.66666 for 150%, 0.5 for 200%, 0.33 for 300%)</returns>
        private float GetScreenScalingFactor()
        {
            // Reads DpiX from a Graphics created for handle zero; each listed DPI maps to 96
            // divided by that DPI.
            Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
            float dpi = graph.DpiX;

            // Only the listed DPI values are recognized; any other value, such as 216, returns 1
            // and leaves offsets unscaled.
            if (dpi == 96f) return 1f;
            if (dpi == 120f) return 0.8f;
            if (dpi == 144f) return 0.6666667f;
            if (dpi == 168f) return 0.5714286f;
            if (dpi == 192f) return 0.5f;
            if (dpi == 240f) return 0.4f;
            if (dpi == 288f) return 0.33333334f;

            return 1f;
        }
        #endregion
    }
}
