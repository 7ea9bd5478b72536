/*
 * Event data for a debugger status change, holding both the status before and the status after it.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	public class DebugStatusEventArgs : EventArgs
	{
		public DebugStatus PreviousStatus { get; }
		public DebugStatus NewStatus { get; }

		public DebugStatusEventArgs(DebugStatus previousStatus, DebugStatus newStatus)
		{
			PreviousStatus = previousStatus;
			NewStatus = newStatus;
		}
	}
}
