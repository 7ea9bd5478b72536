/*
 * Looks up the remoting proxy object for a given component identity.
 */
using RaltaRix.Design;
using Torrovio.Shared.Remoting.Common;

namespace RaltaRix.Automation
{
	public interface IContextProxyDictionary
	{
		IProxyObject GetProxy(ComponentIdentity compId);
	}
}
