/*
 * Delegate for the process created and destroyed events, carrying IProcessEventArgs.
 */
namespace RaltaRix.Server.Events
{
	public delegate void ProcessEventHandler(object sender, IProcessEventArgs eventArgs);
}
