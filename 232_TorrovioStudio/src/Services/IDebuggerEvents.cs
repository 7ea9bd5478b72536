using System.Windows;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Subscriber contract for debugger view events.
    /// </summary>
    public interface IDebuggerEvents
    {
        /// <summary>
        /// Notifies changing debugger visibility
        /// </summary>
        void NotifyDebuggerVisibilityChanging(Visibility oldVisibility, Visibility newVisibility);
    }
}
