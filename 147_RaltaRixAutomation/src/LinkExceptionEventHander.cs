/*
 * Handler signature for link exception events, receiving LinkExceptionEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void LinkExceptionEventHander(object sender, LinkExceptionEventArgs args);
}
