/*
 * Declares the state and controls of a recording box shown over a target control while recording.
 * A caller initializes it with the target's scaled screen rectangle and with the cancellation
 * source and task of a delayed interrogation. It then reads the original mouse position, the
 * target rectangles, the mode and the change flags to decide how recording proceeds.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using Torrovio.Shared;
using System.Threading;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// The box may dispose the cancellation source handed to Initialize when it closes, so a caller
    /// should not reuse that source afterwards. The task passed with it stays unset until the
    /// delayed interrogation starts. Two rectangles are kept: OriginalTargetScreenRect in desktop
    /// coordinates, and OriginalScaledTargetScreenRect, the scaled one passed to Initialize.
    /// </summary>
    public interface IRecordingBox
    {
        /// <summary>
        /// Initialize the recording box by supplying needed pre-load data and state information.
        /// </summary>
        /// <param name="originalScaledTargetScreenRect">The screen rect of the target.</param>
        /// <param name="delayedInterrogationCancellationTokenSource">The CancelAndDisposeTokenSource, that the recording box can dispose on close.</param>
        /// <param name="delayedInterrogateTask">The instance of the task will be set when the delayed task starts execution. It is unbound until then.</param>
        void Initialize(System.Windows.Rect originalScaledTargetScreenRect, CancellationTokenSource delayedInterrogationCancellationTokenSource, ITask delayedInterrogateTask);

        /// <summary>
        /// Used to close the RecordingBox and stop recording.
        /// </summary>
        bool CloseWindow { get; set; }

        /// <summary>
        /// Cancel the delayed interrogation of the target.
        /// </summary>
        void CancelDelay();

        /// <summary>
        /// Gets or modifies the Mode that the RecordingBox is in automatic or targeted.
        /// </summary>
        ButtonMode Mode { get; set; }

        /// <summary>
        /// Gets the mouse position at which the recording box was created.
        /// </summary>
        System.Drawing.Point OriginalMousePosition { get; }

        /// <summary>
        /// Gets the original target rectangle dimensions in desktop coordinates.
        /// </summary>
        System.Drawing.Rectangle OriginalTargetScreenRect { get; }

        /// <summary>
        /// Gets the original target rectangle dimensions scaled for high resolution screens.
        /// </summary>
        System.Windows.Rect OriginalScaledTargetScreenRect { get; }

        /// <summary>
        /// Gets the Target we are recording on.
        /// </summary>
        IBasicControlTarget Target { get; }

        /// <summary>
        /// The designer that models the target.
        /// </summary>
        IInterrogationTargetDesigner TargetDesigner { get; }

        /// <summary>
        /// Gets True if the mouse has been moved from the original recording location.
        /// </summary>
        bool WindowAtMousePositionHasChanged { get; }

        /// <summary>
        /// Gets true if the foreground process (active window) has changed from
        /// the recording target to the studio, next-window, or another window
        /// of a different window (in a browser of mostly).
        /// </summary>
        bool ForegroundProcessHasChanged { get; }
    }
}
