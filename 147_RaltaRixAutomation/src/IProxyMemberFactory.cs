/*
 * Creates a reflection member of a given kind and name for a connectable host.
 */
using System.Reflection;

namespace RaltaRix.Automation
{
	public interface IProxyMemberFactory
	{
		MemberInfo CreateMember(IConnectableHost connectableHost, string memberName, MemberTypes memberType);
	}
}
