using System.Windows;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Exposes methods for monitoring debugger events.
    /// </summary>
    public interface IDebuggerEvents
    {
        /// <summary>Notifies the debugger visibility changing.</summary>
        /// <param name="oldVisibility">The old visibility.</param>
        /// <param name="newVisibility">The new visibility.</param>
        void NotifyDebuggerVisibilityChanging(Visibility oldVisibility, Visibility newVisibility);
    }
}
