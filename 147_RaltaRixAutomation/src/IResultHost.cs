/*
 * Exposes the component identity of the proxy that holds a result.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IResultHost
	{
		ComponentIdentity GetResultProxyId();
	}
}
