/*
 * Singleton facade that forwards step, resume and stop commands to IDebuggerService without adding
 * any logic, and reports whether the debugger is active.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IAutomationDebuggerBridge), ServiceType.Singleton, SupportedContainers.Studio)]
    public class AutomationDebuggerBridge : IAutomationDebuggerBridge
    {
        private readonly IDebuggerService mDebuggerService;

        public AutomationDebuggerBridge(IDebuggerService debuggerService)
        {
            this.mDebuggerService = debuggerService;
        }

        /// <summary>
        /// Any debugger state other than Inactive counts as debugging.
        /// </summary>
        public bool IsDebugging => this.mDebuggerService.State != DebuggerState.Inactive;

        public void Stop()
        {
            this.mDebuggerService.Stop();
        }

        public void Resume()
        {
            this.mDebuggerService.Resume();
        }

        public void StepInto()
        {
            this.mDebuggerService.StepInto();
        }

        public void StepOver()
        {
            this.mDebuggerService.StepOver();
        }

        public void StepOut()
        {
            this.mDebuggerService.StepOut();
        }
    }
}
