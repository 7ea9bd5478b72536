/*
 * Debugger core contract plus link stop and continue events, the paused link with its args hash,
 * and per-thread call stacks.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	public interface IAutomationDebugger : IDebuggerCore
	{
		event EventHandler<DebugLinkEventArgs> LinkStopped;
		event EventHandler<DebugLinkEventArgs> LinkContinued;

		LinkInfo PausedLink { get; }
		int PausedArgsHashCode { get; }

		LinkInfo[] GetCallStack(int threadId);
	}
}
