/*
 * Connectable host that stands in for a type named by ProxiedTypeName text.
 */
namespace RaltaRix.Automation
{
	public interface IConnectableTypeProxy : IConnectableHost
	{
		string ProxiedTypeName { get; set; }
	}

}
