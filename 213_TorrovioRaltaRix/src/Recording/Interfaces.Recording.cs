/*
 * Recording contracts: a control that reports whether it is matched and can activate its target,
 * and a target that can show itself and come to the front.
 */
namespace Torrovio.RaltaRix.Recording
{
    /// <summary>
    /// Indicates that the Controls of the Form support Recording driven by application
    /// automation events.
    /// </summary>
    public interface IRecordableControl
    {
        bool IsMatched { get; }
        void ActivateTarget();
    }

    /// <summary>
    /// The interface for awaiting control and form recording.
    /// </summary>
    public interface IRecordableTarget
    {
        /// <summary>
        /// Shows the form and activates it for recording.
        /// </summary>
        void ActivateAndBringToFront();
    }
}
