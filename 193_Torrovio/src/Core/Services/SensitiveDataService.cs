/*
 * Decides whether data handled by a component, connectable, type or member descriptor is
 * sensitive. The simple overloads check the component's Sensitive extended property, a
 * SensitiveAttribute on a type, or whether a descriptor is that property itself. The connectable
 * overload resolves the identity through IComponentIndexService and walks a chain of checks.
 * Hosted services are judged by attribute, parameter proxies and aliased components by recursion,
 * then SensitiveData-typed properties. Last comes the component flag, narrowed by type and member
 * attributes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Defines services related to determining a design components sensitivity
    /// </summary>
	[Service(typeof(ISensitiveDataService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Runtime)]
	public class SensitiveDataService : ISensitiveDataService
	{
        #region Fields
		private readonly IComponentIndexService mComponentIndexService;
        #endregion

        #region Ctors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SensitiveDataService(IComponentIndexService componentIndexService)
        {
            mComponentIndexService = componentIndexService;
        }
        #endregion
        #region ISensitiveDataService members
        /// <summary>
		/// Determine if the component is Sensitive.
		/// </summary>
		/// <param name="component"></param>
		/// <returns>True is the component is Sensitive</returns>
		public bool IsSensitive(IComponent component)
		{
            if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			// Reads the component's Sensitive extended property.
			return ExtendedProperty.GetSensitive(component);
		}

		/// <summary>
		/// Determine if the component is Sensitive.
		/// </summary>
		/// <param name="connectableId">Identity of the connectable.</param>
		/// <param name="memberInfo">Member to examine, or null to use the connectable's member.</param>
		/// <returns>True is the component is Sensitive</returns>
		public bool IsSensitive(ComponentIdentity connectableId, System.Reflection.MemberInfo memberInfo = null)
		{
			// An empty identity is rejected, while an identity that does not resolve to an
			// IConnectableHost is simply not sensitive.
			if (ComponentIdentity.IsNullOrEmpty(connectableId))
			{
				throw new ArgumentNullException("connectableId");
			}

			var connectableHost = mComponentIndexService.GetInstance(connectableId) as IConnectableHost;
			if (connectableHost == null)
			{
				return false;
			}
			var instanceType = connectableHost.InstanceType;
			// An explicit member takes precedence over the host's own member.
			var connectableMemberInfo = memberInfo ?? connectableHost.MemberInfo;

			if (connectableHost.IsHostingService())
			{
				// Hosted services are judged only by attributes, inherited ones included, on the
				// instance type or the member.
				return instanceType.GetCustomAttribute<SensitiveAttribute>(inherit: true) != null
					|| connectableMemberInfo?.GetCustomAttribute<SensitiveAttribute>(inherit: true) != null;
			}

			var instance = mComponentIndexService.GetInstance(connectableHost.InstanceUniqueId);
			if(instance == null)
			{
				// Without a live instance, only a property typed as SensitiveData counts.
				return IsSensitiveDataMember(connectableMemberInfo);
			}

			//Buld-4709
			IParamHost paramHost = null;
			// Automators are checked through their entry-point parameter host; other instances are
			// used directly when they are parameter hosts.
			var automator = instance as IAutomator;
			if (automator != null)
			{
				paramHost = automator.GetEntryPointParamHost();
			}
			else if (instance is IParamHost)
			{
				paramHost = (IParamHost)instance;
			}
			if (paramHost != null && connectableMemberInfo != null)
			{
				// A member name that maps to a parameter proxy leaves the whole decision to the
				// proxy component.
				var paramProxyId = paramHost.GetParamProxyId(connectableMemberInfo.Name);
				if (!ComponentIdentity.IsNullOrEmpty(paramProxyId))
				{
					return IsSensitive(mComponentIndexService.GetInstance(paramProxyId));
				}
			}

            //Buld-4514
            var comp = instance as DesignComponentTypeInfo;
            if (comp != null && connectableMemberInfo != null)
			{
				foreach (var componentInContainer in comp.Container.Components)
				{
					var typeInfo = componentInContainer as ComponentTypeInfo;
					// An aliased component in the same design container whose alias equals the
					// member name decides in its place, and the first such match wins.
					if (typeInfo != null && typeInfo.UseAlias && typeInfo.AliasName == connectableMemberInfo.Name)
					{
						return IsSensitive(mComponentIndexService.GetInstance(typeInfo.UniqueId));
					}
				}
			}
			if (IsSensitiveDataMember(connectableMemberInfo))
			{
				return true;
			}
			//Use the cache as performance GetSensitive can be expensive so do it last.
			var result = IsSensitive(instance);
			// From here on, a true result requires the component itself to be flagged.
			if (!result)
			{
				return false;
			}
			//type result overrides member result below:
			if (instanceType.GetCustomAttribute<SensitiveAttribute>(inherit: true) != null)
			{
				// A SensitiveAttribute on the instance type marks every member as sensitive.
				return true;
			}

			if (connectableMemberInfo == null)
			{
				// There is no member to narrow by, so the component flag stands.
				return result;
			}
			// Otherwise only members that carry SensitiveAttribute directly are sensitive;
			// inherited attributes are not searched here.
			return connectableMemberInfo.GetCustomAttribute<SensitiveAttribute>() != null;
		}

		/// <summary>
		/// Determines if the Type is Sensitive.
		/// </summary>
		/// <param name="type">The Type to examine.</param>
		/// <returns>True is the Type is Sensitive</returns>
		public bool IsSensitive(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			// inherit: true also finds the attribute on base classes.
			var sensitiveAttribute = type.GetCustomAttribute<SensitiveAttribute>(inherit: true);
			return sensitiveAttribute != null;
		}

		/// <summary>
		/// Determine if the MemberDescriptor is Sensitive.
		/// </summary>
		/// <param name="memberDescriptor">The MemberDescirptor</param>
		/// <returns>True if the MemberDescriptor is Sensitive</returns>
		public bool IsSensitive(MemberDescriptor memberDescriptor)
		{
			if (memberDescriptor == null)
			{
				throw new ArgumentNullException("memberDescriptor");
			}
			// True only for the descriptor of the Sensitive extended property itself, compared by
			// name.
			return memberDescriptor.Name == ExtendedProperty.Sensitive;
		}
		#endregion

		#region Helpers
		private bool IsSensitiveDataMember(System.Reflection.MemberInfo memberInfo)
		{
			var propertyInfo = memberInfo as System.Reflection.PropertyInfo;

			// Fields, methods and null give false; a property qualifies when its type is
			// SensitiveData or derives from it.
			return propertyInfo != null && typeof(SensitiveData).IsAssignableFrom(propertyInfo.PropertyType);
		}
		#endregion
	}
}
