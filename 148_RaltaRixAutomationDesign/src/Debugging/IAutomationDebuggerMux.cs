/*
 * Because the mux is itself an IAutomationDebuggerService, callers can hold it in place of one
 * fixed debugger. Which debugger is current can then change through the alternate-debugger pair of
 * methods.
 */
using RaltaRix.Automation.Debugging;
using Torrovio.RaltaRix.Models;

namespace RaltaRix.Automation.Design.Debugging
{
    /// <summary>
    /// Provides a mechanism for switching between local and remote debuggers.
    /// </summary>
    public interface IAutomationDebuggerMux : IAutomationDebuggerService
    {        
        /// <summary>
        /// Gets the current debugger.
        /// </summary>
        IAutomationDebuggerService CurrentDebugger { get; }

        /// <summary>
        /// SetAlternateDebugger and ClearAlternateDebugger form a pair: one installs an alternate
        /// debugger and the other removes it.
        /// </summary>
        void SetAlternateDebugger(IAutomationDebuggerService debugger);
        void ClearAlternateDebugger();
    }
}
