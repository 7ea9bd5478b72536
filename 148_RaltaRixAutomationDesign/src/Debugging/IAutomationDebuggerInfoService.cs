/*
 * A service that reports only whether the automation debugger is in playback mode.
 */
namespace RaltaRix.Automation.Design.Debugging
{
    /// <summary>
    /// Represents the service request for the automation debugger.
    /// </summary>

    public interface IAutomationDebuggerInfoService
    {
        bool IsInPlaybackMode { get; }
    }
}
