using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Makes the connectable host that stands for a member (or a host type) on the automation designer: a method
	/// gets a <see cref="ConnectableMethod"/> (a constructor a <see cref="ConnectableConstructor"/>), an event a
	/// <see cref="ConnectableEvent"/>, a property or field a <see cref="ConnectableProperties"/>. A
	/// <see cref="ConnectableTypeAttribute"/> on the member names another host type. The caller primes the host
	/// with its instance and adds it to the design container.
	/// </summary>
	public static class ConnectableHostFactory
	{
		public static ConnectableHost CreateConnectableHost(Type hostType, ComponentIdentity instanceUniqueId, IServiceContainer serviceContainer, IContainer container)
		{
			if (hostType == null)
				throw new ArgumentNullException("hostType");
			if (!typeof(ConnectableHost).IsAssignableFrom(hostType))
				throw new ArgumentException(string.Format("{0} is not a connectable host type.", hostType.FullName), "hostType");
			return (ConnectableHost)Activator.CreateInstance(hostType);
		}

		public static ConnectableHost CreateConnectableHost(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IServiceContainer serviceContainer, IContainer container)
		{
			if (memberInfo == null)
				throw new ArgumentNullException("memberInfo");
			ConnectableTypeAttribute attribute = memberInfo.GetCustomAttribute<ConnectableTypeAttribute>(true);
			if (attribute != null && attribute.Type != null)
				return CreateConnectableHost(attribute.Type, instanceUniqueId, serviceContainer, container);
			return CreateConnectableHostWithoutMemberInfo(memberInfo.MemberType, instanceUniqueId, serviceContainer, container);
		}

		public static ConnectableHost CreateConnectableHostWithoutMemberInfo(MemberTypes memberType, ComponentIdentity instanceUniqueId, IServiceContainer serviceContainer, IContainer container)
		{
			switch (memberType)
			{
				case MemberTypes.Method:
					return new ConnectableMethod();
				case MemberTypes.Constructor:
					return new ConnectableConstructor();
				case MemberTypes.Event:
					return new ConnectableEvent();
				case MemberTypes.Property:
				case MemberTypes.Field:
					return new ConnectableProperties();
				default:
					throw new NotSupportedException(string.Format("No connectable host stands for a {0} member.", memberType));
			}
		}
	}
}
