using System.Windows.Controls;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Represents the debugger view service
    /// </summary>
    public interface IDebuggerViewService
    {
        /// <summary>Gets the event subscription service.</summary>
        /// <value>The subscription.</value>
        ISubscriberService<IDebuggerEvents> Subscription { get; }

        /// <summary>Gets the debugger tools view.</summary>
        /// <returns>The debugger tools view.</returns>
        ContentControl GetDebuggerToolsView();
    }
}
