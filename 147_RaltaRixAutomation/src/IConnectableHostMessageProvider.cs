/*
 * Exposes a read-only message text for a connectable host.
 */
namespace RaltaRix.Automation
{
	public interface IConnectableHostMessageProvider
	{
		string Message { get; }
	}
}
