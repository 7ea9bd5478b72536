/*
 * Tracks running executions. Execution args are registered and unregistered, and can be looked up
 * for the current thread, a given thread or a hash code; events fired through the tracker return
 * execution info. Waits are entered and exited around cancelable waits. An execution can be
 * registered to a session, canceled by ID and checked for cancellation, and SessionCompleted
 * signals the end of a session.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IExecutionTracker
	{
		event SessionEventHandler SessionCompleted;
		void RegisterArgs(ExecutionEventArgs args);
		void UnregisterArgs(ExecutionEventArgs args);
		ExecutionEventArgs GetCurrentExecutionContext();
		ExecutionEventArgs GetExecutionContext(int threadId);
		ExecutionEventArgs GetExecutionArgs(int hashCode);
		ExecutionInfo FireEvent(Delegate multicastDelg, object sender, EventArgs eventArgs);
		bool HasListeners(Delegate eventHandler, EventArgs eventArgs);
		void EnterWait(ICancelableWait cancelableWait);
		void ExitWait();
		bool WaitForExecution(bool stopping, int timeout);
		void StopWaitingForExecution();
		void RegisterExecution(EventArgs eventArgs, Guid sessionId);
		void CancelExecution(int executionId);
		bool IsExecutionCanceled(ExecutionEventArgs executionArgs);
		IConnectableHost GetHostFromCallStack(ExecutionEventArgs executionArgs, ComponentIdentity connectableHostId);
	}
}
