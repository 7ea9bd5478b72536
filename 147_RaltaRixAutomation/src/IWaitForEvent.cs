/*
 * Cancelable event wait with a timeout, a default timeout and a cancel handle, plus events for
 * setup start, timeout and processing start.
 */
using System;
using System.Threading;

using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IWaitForEvent : IConnectableEvent, ICancelableWait
	{
		int Timeout { get; }

		int DefaultTimeout { get; }

		 AutoResetEvent CancelWaitHandle { get; }

		 event ExecutionEventHandler StartingSetup;
		 event ExecutionEventHandler TimedOut;
		 event EventHandler ProcessEventStarted;

		 void OnStartingSetup(object sender, ExecutionEventArgs e);
	}
}
