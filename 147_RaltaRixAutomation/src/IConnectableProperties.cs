/*
 * Connectable host for properties, with their default values stored as one string.
 */
namespace RaltaRix.Automation
{
	public interface IConnectableProperties : IConnectableHost
	{
		string DefaultValues { get; set; }
	}
}
