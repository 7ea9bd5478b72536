/*
 * Holds the state behind a recording box window and answers whether the situation it was opened
 * for still holds. Setup takes two calls in order. InitializeDialog takes the mouse point, target
 * rectangle, target, designer and button mode from an object array. Initialize then takes the
 * scaled rectangle and the pending delayed interrogation, and records the window handle and
 * process found under the stored mouse point. The two change-check properties later re-query
 * IWindowProcessIdService against those baselines. CancelDelay stops and clears the pending
 * interrogation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Windows;
using RaltaRix;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using Torrovio.Applications.Recording.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.Logging;
using Point = System.Drawing.Point;

namespace Torrovio.Applications.Recording.ViewModels
{
    /// <summary>
    /// View model for the recording box
    /// </summary>
    [RaltaRix.Service(typeof(RecordingBoxViewModel), RaltaRix.ServiceType.Provided, RaltaRix.SupportedContainers.Other)]
    public class RecordingBoxViewModel : BindableBase, IRecordingBox, IDialogInitializer
    {
        #region Construction/Destruction
        /// <summary>
        /// Both services stay null with the parameterless constructor, so Initialize and the two
        /// change checks need the constructor that takes them.
        /// </summary>
        private readonly IWindowProcessIdService mWindowProcessIdService;
        private readonly ILogger mLogger;
        private bool mCloseWindow;
        private ButtonMode mButtonMode;
        /// <summary>
        /// These hold the cancellation source and task for a pending delayed interrogation;
        /// Initialize supplies them and CancelDelay clears them.
        /// </summary>
        private CancellationTokenSource mDelayedInterrogationCancellationTokenSource;
        private ITask mDelayedInterrogateTask;
        /// <summary>
        /// These are baselines captured by Initialize: the window handle and owning process id
        /// found at OriginalMousePosition.
        /// </summary>
        private IntPtr mOriginalWindowAtMousePosition;
        private int mOriginalWindowPID;

        private const string CLASS_NAME = nameof(RecordingBoxViewModel);

        ///<summary>
        ///Default Ctor to support MS Theme Metadata
        ///</summary>
        [ExcludeFromCodeCoverage]
        public RecordingBoxViewModel()
        { }

        ///<summary>
        ///public Ctor
        ///</summary>
        public RecordingBoxViewModel(IWindowProcessIdService windowProcessIdService, ILogger logger)
        {
            mWindowProcessIdService = windowProcessIdService;
            mLogger = logger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Validates and Initializes the Dialog
        /// </summary>
        /// <param name="arguments"></param>
        public void InitializeDialog(object arguments)
        {
            // Any argument that is not an object[] is rejected here, so a non-null value of
            // another type also raises ArgumentNullException.
            if (arguments == null || (arguments as object[]) == null)
            {
                throw new ArgumentNullException(nameof(arguments), "Not an object[]");
            }
            var objects = (object[])arguments;
            // Exactly five items are required, in this fixed order: Point, Rectangle,
            // IBasicControlTarget, IInterrogationTargetDesigner, ButtonMode. An example is new
            // object[] { new Point(10, 20), new Rectangle(0, 0, 100, 50), target, designer, mode
            // }. Any other item count throws ArgumentException.
            if (objects.Length != 5)
            {
                throw new ArgumentException("Insufficient arguments arguments");
            }

            Point pointOriginalMousePosition;
            // Point and Rectangle here are System.Drawing value types, so the is check matches
            // only a boxed value of exactly that type, and a System.Windows.Point fails it.
            if (objects[0] is Point)
            {
                pointOriginalMousePosition = (Point)objects[0];
            }
            else
            {
                throw new ArgumentException("Not a Point arguments");
            }

            Rectangle rectOriginalTargetScreenRect;
            if (objects[1] is Rectangle)
            {
                rectOriginalTargetScreenRect = (Rectangle)objects[1];
            }
            else
            {
                throw new ArgumentException("Not a Rectangle arguments");
            }

            if (!(objects[2] is IBasicControlTarget basicControlTarget))
            {
                throw new ArgumentException("Not a IBasicControlTarget arguments");
            }
            if (!(objects[3] is IInterrogationTargetDesigner interrogationTargetDesigner))
            {
                throw new ArgumentException("Not a IInterrogationTargetDesigner arguments");
            }

            ButtonMode buttonMode;
            if (objects[4] is ButtonMode)
            {
                buttonMode = (ButtonMode)objects[4];
            }
            else
            {
                throw new ArgumentException("Not a ButtonMode arguments");
            }

            // Properties are assigned only after every item has passed its check, so a rejected
            // array leaves the previous state untouched.
            OriginalMousePosition = pointOriginalMousePosition;
            OriginalTargetScreenRect = rectOriginalTargetScreenRect;
            Target = basicControlTarget;
            TargetDesigner = interrogationTargetDesigner;
            Mode = buttonMode;
        }

        /// <summary>
        /// Used to Evaluate Validity
        /// </summary>
        /// <param name="originalScaledTargetScreenRect"></param>
        /// <param name="delayedInterrogationCancellationTokenSource"></param>
        /// <param name="delayedInterrogateTask"></param>
        public void Initialize(Rect originalScaledTargetScreenRect, CancellationTokenSource delayedInterrogationCancellationTokenSource, ITask delayedInterrogateTask)
        {
            // Both delay objects are required; the rectangle is a struct and needs no null check.
            if (delayedInterrogationCancellationTokenSource == null)
            {
                throw new ArgumentNullException(nameof(delayedInterrogationCancellationTokenSource));
            }
            if (delayedInterrogateTask == null)
            {
                throw new ArgumentNullException(nameof(delayedInterrogateTask));
            }
            OriginalScaledTargetScreenRect = originalScaledTargetScreenRect;
            mDelayedInterrogationCancellationTokenSource = delayedInterrogationCancellationTokenSource;
            mDelayedInterrogateTask = delayedInterrogateTask;

            // This reads OriginalMousePosition, so InitializeDialog must run first; otherwise the
            // baseline is taken at the default point (0, 0).
            mOriginalWindowAtMousePosition = mWindowProcessIdService.GetWindowAtPoint(OriginalMousePosition);
            mOriginalWindowPID = mWindowProcessIdService.GetWindowAtPointProcessId(OriginalMousePosition);
        }

        /// <summary>
        /// Gets a boolean value indicating if the window should close
        /// </summary>
        /// <remarks>
        /// Used to inform the window to close itself if the owner window has closed
        /// </remarks>
        public bool CloseWindow
        {
            get => mCloseWindow;
            // Notifies on every assignment, even when the value is unchanged.
            set
            { mCloseWindow = value; RaisePropertyChanged(nameof(CloseWindow)); }
        }

        /// <summary>
        /// Mode determining which button(s) the window should display.
        /// </summary>
        public ButtonMode Mode
        {
            get => mButtonMode;
            set
            {
                mButtonMode = value;
                RaisePropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Gets the current position of the mouse.
        /// </summary>
        public Point OriginalMousePosition { get; private set; }

        /// <summary>
        /// Gets the current target's bounding rectangle
        /// </summary>
        public Rectangle OriginalTargetScreenRect
        {
            get; private set;
        }
        /// <summary>
        /// Gets the current target's bounding rectangle
        /// </summary>
        public Rect OriginalScaledTargetScreenRect
        {
            // This is the WPF Rect set by Initialize, while OriginalTargetScreenRect is the
            // System.Drawing rectangle from InitializeDialog.
            get; private set;
        }
        /// <summary>
        /// Provides the current Target
        /// </summary>
        public IBasicControlTarget Target
        {
            get; private set;
        }
        /// <summary>
        /// Provides the current TargetDesigner
        /// </summary>
        public IInterrogationTargetDesigner TargetDesigner
        {
            get; private set;
        }

        /// <summary>
        /// Get a boolean value indicating if the window beneath the mouse has changed from the window below the mouse when the RecordingBoxWindow loaded
        /// </summary>
        public bool WindowAtMousePositionHasChanged
        {
            get
            {
                // The result is not cached: each read queries the window under the original point
                // again and compares handles. For example, a baseline of 0x1A0 and a current
                // handle of 0x2B0 give true and a debug log entry.
                var windowAtMousePos = mWindowProcessIdService.GetWindowAtPoint(OriginalMousePosition);
                var mParentChanged = windowAtMousePos != mOriginalWindowAtMousePosition;

                if (mParentChanged)
                {
                    mLogger.LogDebug<RecordingBoxViewModel>(IntegrationLoggerConsts.RECORDING,
                        $"{CLASS_NAME}.{nameof(WindowAtMousePositionHasChanged)} - WindowFromPoint at {OriginalMousePosition} " +
                        $"changed from {mOriginalWindowAtMousePosition} to {windowAtMousePos}");
                }
                return mParentChanged;
            }
        }

        /// <summary>
        /// Get a boolean value indicating if the foreground process changed since the RecordingBoxWindow initialized  
        /// </summary>
        public bool ForegroundProcessHasChanged
        {
            get
            {
                // True when the process recorded by Initialize is no longer in the foreground, as
                // reported by IsProcessInForeground with its second argument set to true.
                var result = !mWindowProcessIdService.IsProcessInForeground(mOriginalWindowPID, true);
                if (result)
                {
                    // The current foreground process id is fetched only to build this log message.
                    mLogger.LogDebug<RecordingBoxViewModel>(IntegrationLoggerConsts.RECORDING,
                        $"{CLASS_NAME}.{nameof(ForegroundProcessHasChanged)} - Foreground process id " +
                        $"changed from {mOriginalWindowPID} to {mWindowProcessIdService.GetForegroundWindowProcessId()}");
                }
                return result;
            }
        }

        /// <summary>
        /// Cancel any delays.
        /// </summary>
        public void CancelDelay()
        {
            // Cancels first so the delayed task can observe cancellation, then blocks until the
            // task finishes; any exception thrown by Wait is discarded.
            mDelayedInterrogationCancellationTokenSource?.Cancel();
            try
            {
                mDelayedInterrogateTask?.Wait();
            }
            catch
            {
            }

            // Clearing both references turns later calls into no-ops through the null-conditional
            // operators, so CancelDelay may be called repeatedly.
            mDelayedInterrogationCancellationTokenSource = null;
            mDelayedInterrogateTask = null;
        }
        #endregion



    }
}
