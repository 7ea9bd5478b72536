/*
 * Handler signature for IExecutionTracker.SessionCompleted, receiving SessionEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void SessionEventHandler(object sender, SessionEventArgs args);
}
