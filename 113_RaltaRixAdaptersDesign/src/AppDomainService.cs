/*
 * Creates a new application domain whose base directory is the application path, then builds an
 * instance of a named type inside it. A private MarshalByRefObject helper is created in the new
 * domain and unwrapped as a proxy, so its assembly load and activation run in that domain. If
 * creating the helper or the instance throws, the domain is unloaded before the exception is
 * rethrown.
 */
#region Using Directives
using System;
using System.Reflection;

using RaltaRix;
using Torrovio.RaltaRix;
#endregion

namespace RaltaRix.Adapters.Design
{
	[Service(typeof(IAppDomainService), ServiceType.Application, SupportedContainers.Studio)]
	public class AppDomainService : IAppDomainService
	{
		private class InstanceCreator : MarshalByRefObject
		{
			/// <summary>
			/// Returns null when the type is not found in the loaded assembly; the result crosses
			/// back by remoting, so its type must be serializable or a MarshalByRefObject.
			/// </summary>
			public object CreateInstance(string instanceAssemblyName, string instanceTypeName)
			{
				Assembly instanceAssembly = Assembly.Load(instanceAssemblyName);
				if (instanceAssembly == null)
					return null;

				Type instanceType = instanceAssembly.GetType(instanceTypeName, false);
				if (instanceType == null)
					return null;

				return Activator.CreateInstance(instanceType);
			}
		}

		public bool CreateDomain(string domainName, string instanceAssemblyName, string instanceTypeName, out AppDomain appDomain, out object instance)
		{
			if (string.IsNullOrEmpty(domainName))
				throw new ArgumentNullException("domainName");
			if (string.IsNullOrEmpty(instanceAssemblyName))
				throw new ArgumentNullException("instanceAssemblyName");
			if (string.IsNullOrEmpty(instanceTypeName))
				throw new ArgumentNullException("instanceTypeName");

			AppDomainSetup appDomainSetup = new AppDomainSetup
			{
				ApplicationBase = EnvironmentProperties.ApplicationPath
			};
			appDomain = AppDomain.CreateDomain(domainName, null, appDomainSetup);

			try
			{
				// The helper's own assembly must be resolvable from the new domain's
				// ApplicationBase.
				var instanceCreator = (InstanceCreator)appDomain.CreateInstanceAndUnwrap(typeof(InstanceCreator).Assembly.FullName, typeof(InstanceCreator).FullName);

				instance = instanceCreator.CreateInstance(instanceAssemblyName, instanceTypeName);
			}
			catch
			{
				AppDomain.Unload(appDomain);
				throw;
			}

			// When this returns false, the domain stays loaded and the caller owns it through the
			// out parameter.
			return appDomain != null && instance != null;
		}
	}
}
