/*
 * Handler signature for execution events such as IConnectableHost.ExceptionThrown, receiving
 * ExecutionEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void ExecutionEventHandler(object sender, ExecutionEventArgs e);
}
