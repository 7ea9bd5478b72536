using System.Windows.Controls;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Debugger view service
    /// </summary>
    public interface IDebuggerViewService
    {
        /// <summary>
        /// Gets subscription
        /// </summary>
        ISubscriberService<IDebuggerEvents> Subscription { get; }

        /// <summary>
        /// Gets debugger tools view
        /// </summary>
        ContentControl GetDebuggerToolsView();
    }
}
