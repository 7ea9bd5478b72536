/*
 * Supplies a minimal ITypeDescriptorContext for calling type converters or editors outside a
 * property grid. It exposes only an instance and an optional service provider.
 */
using System;
using System.ComponentModel;


namespace RaltaRix.Automation.Design
{
	public class SimpleTypeDescriptorContext : ITypeDescriptorContext
	{
		private IServiceProvider mServiceProvider;
		private object mInstance;

		public SimpleTypeDescriptorContext(IServiceProvider serviceProvider, object instance)
		{
			mServiceProvider = serviceProvider;
			mInstance = instance;
		}

		public object GetService(Type serviceType)
		{
			// A null provider is allowed, and every service lookup then returns null.
			if (mServiceProvider == null)
			{
				return null;
			}

			return mServiceProvider.GetService(serviceType);
		}

		public bool OnComponentChanging()
		{
			// Always approves a change, and OnComponentChanged raises nothing.
			return true;
		}

		public void OnComponentChanged()
		{
		}

		public IContainer Container
		{
			get
			{
				IComponent instance = mInstance as IComponent;
				// Only a sited component has a container.
				if (instance == null || instance.Site == null)
				{
					return null;
				}

				return instance.Site.Container;
			}
		}

		public object Instance
		{
			get
			{
				return mInstance;
			}
		}

		public PropertyDescriptor PropertyDescriptor
		{
			get
			{
				return null;
			}
		}
	}
}
