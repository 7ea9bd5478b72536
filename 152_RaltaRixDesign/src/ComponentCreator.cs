using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Utils;

namespace RaltaRix.Design
{
	/// <summary>
	/// Creates the types, objects and components a deserializer asks for, with the services of a
	/// service provider: types through its <see cref="ITypeResolutionService"/>, components through
	/// its <see cref="IDesignerHost"/> when it has one (so they are sited in the designer), and
	/// unsited otherwise.
	/// </summary>
	public class ComponentCreator : IComponentCreator
	{
		protected readonly IServiceProvider mServiceProvider;
		protected IDesignerHost mDesignerHost;

		public ComponentCreator(IServiceProvider serviceProvider)
		{
			mServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
			mDesignerHost = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
		}

		private ITypeResolutionService TypeResolutionService
		{
			get { return mServiceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService; }
		}

		public virtual Type GetType(string type)
		{
			ITypeResolutionService typeResolution = TypeResolutionService;
			return typeResolution != null ? typeResolution.GetType(type) : Type.GetType(type);
		}

		public virtual Type GetType(string assembly, string typeName)
		{
			AssemblyName assemblyName = new AssemblyName(assembly);
			ITypeResolutionService typeResolution = TypeResolutionService;
			Assembly resolvedAssembly = typeResolution != null ? typeResolution.GetAssembly(assemblyName) : Assembly.Load(assemblyName);
			return resolvedAssembly == null ? null : resolvedAssembly.GetType(typeName);
		}

		public virtual object CreateObject(Type objectClass)
		{
			if (objectClass == null)
			{
				throw new ArgumentNullException(nameof(objectClass));
			}
			if (objectClass == typeof(string))
			{
				return string.Empty;
			}
			return Activator.CreateInstance(objectClass);
		}

		public virtual object CreateObject(Type objectClass, object[] args)
		{
			if (objectClass == null)
			{
				throw new ArgumentNullException(nameof(objectClass));
			}
			if (args == null || args.Length == 0)
			{
				return CreateObject(objectClass);
			}
			return TypeHelper.CreateObject(objectClass, args);
		}

		public virtual object CreateInstanceDescriptor(Type objectClass, MemberInfo member, object[] args, bool isComplete)
		{
			return TypeHelper.CreateInstanceDescriptor(member, args, isComplete);
		}

		public virtual IComponent CreateComponent(Type componentClass)
		{
			return CreateComponent(componentClass, string.Empty);
		}

		public virtual IComponent CreateComponent(Type componentClass, string name)
		{
			if (componentClass == null)
			{
				throw new ArgumentNullException(nameof(componentClass));
			}

			IComponent result;
			if (mDesignerHost != null)
			{
				result = string.IsNullOrWhiteSpace(name)
					? mDesignerHost.CreateComponent(componentClass)
					: mDesignerHost.CreateComponent(componentClass, name);
			}
			else
			{
				result = TypeHelper.CreateComponent(componentClass, name);
			}

			if (result is IDesignComponent)
			{
				((IDesignComponent)result).Initialize();
			}
			return result;
		}

		public virtual IComponent CreateDesignComponent(Type type, string name)
		{
			return CreateComponent(type, name);
		}
	}
}
