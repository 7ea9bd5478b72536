using RaltaRix.Automation.Design.Debugging;

namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// The studio's own (local) automation debugger: the default debugger of the debugger mux.
    /// </summary>
    public interface IStandardAutomationDebugger : IAutomationDebuggerService
    {
    }
}
