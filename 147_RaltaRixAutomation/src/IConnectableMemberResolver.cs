/*
 * Resolves a member prototype to a concrete reflection member on an instance type.
 */
using System.Reflection;
using System;

namespace RaltaRix.Automation
{
	public interface IConnectableMemberResolver
	{
		MemberInfo ResolveMember(string componentId, Type instanceType, MemberPrototype memberPrototype);
	}

}
