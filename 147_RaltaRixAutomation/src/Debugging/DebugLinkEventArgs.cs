/*
 * Event data for a debugger stop on a link: which automation and link, which thread, the step
 * mode, and the related breakpoint. Every value is set once in the constructor, stored without
 * checks, and exposed read-only.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
    public class DebugLinkEventArgs : EventArgs
    {
        public RaltaRix.Design.ComponentIdentity AutomationId { get; }
        public int LinkPartId { get; }

        public int ThreadId { get; }
        public StepMode StepMode { get; }
        public BreakpointInfo Breakpoint { get; }

        public DebugLinkEventArgs(RaltaRix.Design.ComponentIdentity automationId, int linkPartId, int threadId, StepMode stepMode, BreakpointInfo breakpoint)
        {
            this.AutomationId = automationId;
            this.LinkPartId = linkPartId;
            this.ThreadId = threadId;
            this.Breakpoint = breakpoint;
            this.StepMode = stepMode;
        }
    }
}
