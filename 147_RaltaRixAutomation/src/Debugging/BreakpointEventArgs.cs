/*
 * Event data carrying one breakpoint; the constructor rejects null, so Breakpoint is never null.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	public class BreakpointEventArgs : EventArgs
	{
		public BreakpointInfo Breakpoint { get; }

		public BreakpointEventArgs(BreakpointInfo breakpoint)
		{
			Breakpoint = breakpoint ?? throw new ArgumentNullException(nameof(breakpoint));
		}
	}
}
