/*
 * Debugger run state: stopped, running or paused, as reported by DebugStatusEventArgs.
 */
namespace RaltaRix.Automation.Debugging
{
	public enum DebugStatus
	{
		Stopped,
		Running,
		Paused
	}
}
