/*
 * Event data naming the diagnostic task that just completed.
 */
using System;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	public class TaskCompletedEventArgs : EventArgs
	{
		public IDiagnosticTask DiagnosticTask;
	}
}
