namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// The debugger tools view (breakpoints, values, playback) the debugger tools view service shows.
    /// </summary>
    public interface IDebuggerToolsView
    {
    }
}
