/*
 * Holds components built at runtime from serialized designs and gives each one a ComponentSite
 * backed by a ServiceContainer chained to the supplied provider. The container registers itself in
 * that service container as IRuntimeContainer and IPathIdentifier, and answers IContainer
 * directly. Add sites a component, runs its post-deserialization hooks, strips non-serializable
 * dynamic properties, registers extender providers and indexes the component by site name. Remove
 * undoes the name entry, the component index entry and the design component id. Dispose tears all
 * of this down, after which the service methods quietly do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Runtime;
using RaltaRix.Diagnostics;
namespace RaltaRix.Serialization.Wrappers
{
	public class RuntimeContainer : IRuntimeContainer, IContainer, IDisposable, IDesignComponentContainer, IServiceContainer, IServiceProvider, IPathIdentifier
	{
		/// <summary>
		/// Throws ServiceNotAvailableException when the provider has no IComponentIndexService, so
		/// a constructed container always holds one until Dispose.
		/// </summary>
		public RuntimeContainer(IServiceProvider serviceProvider, IRuntimeContext runtimeContext)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			mComponentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			if (mComponentIndexService == null)
			{
				throw new ServiceNotAvailableException(typeof(IComponentIndexService));
			}
			// Services not registered here fall back to serviceProvider.
			this.mServiceContainer = new ServiceContainer(serviceProvider);
			this.mServiceContainer.AddService(typeof(IServiceContainer), this.mServiceContainer);
			this.mServiceContainer.AddService(typeof(IRuntimeContainer), this);
			this.mServiceContainer.AddService(typeof(IPathIdentifier), this);
		}

		public IRuntimeContext RuntimeContext
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// The path of the file of the design component held in this container.
		/// </summary>
		public string DesignComponentFilePath { get; set; }

		public IDesignComponent DesignComponent
		{
			get
			{
				return this.mDesignComponent;
			}
		}
		
		/// <summary>
		/// Relies on component.Site already being set, which Add does before calling this. Extender
		/// providers that are inherited read-only are not registered.
		/// </summary>
		private void AddToContainerPostProcess(IComponent component)
		{
			if (component is IExtenderProvider && !TypeDescriptor.GetAttributes(component).Contains(InheritanceAttribute.InheritedReadOnly))
			{
				IExtenderProviderService service = component.Site.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
				if (service != null)
				{
					service.AddExtenderProvider((IExtenderProvider)component);
				}
			}
		}
		
		protected object GetService(Type service)
		{
			return this.mServiceContainer.GetService(service);
		}

		/// <summary>
		/// Controls also get the name in their Name property. This site receives the container
		/// itself where Add passes the service container.
		/// </summary>
		protected ISite CreateSite(IComponent component, string name)
		{
			if (component is Control)
			{
				((Control)component).Name = name;
			}
			return new ComponentSite(component, name, this, this);
		}
		
		public void RemoveService(Type serviceType, bool promote)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.RemoveService(serviceType, promote);
			}
		}
		
		void IServiceContainer.RemoveService(Type serviceType)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.RemoveService(serviceType);
			}
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.AddService(serviceType, callback, promote);
			}
		}

		void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.AddService(serviceType, callback);
			}
		}

		void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.AddService(serviceType, serviceInstance, promote);
			}
		}

		void IServiceContainer.AddService(Type serviceType, object serviceInstance)
		{
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.AddService(serviceType, serviceInstance);
			}
		}

		/// <summary>
		/// IContainer is answered with this container even after Dispose. Every other service
		/// yields null once the service container is gone.
		/// </summary>
		object IServiceProvider.GetService(Type service)
		{
			if (service == typeof(IContainer))
			{
				return this;
			}
			object result = null;
			if (this.mServiceContainer != null)
			{
				result = this.mServiceContainer.GetService(service);
			}
			return result;
		}
		
		/// <summary>
		/// Only components added with a non-empty site name can be found; an unknown name returns
		/// null.
		/// </summary>
		public IComponent GetComponent(string name)
		{
			if (!this.mCompFromName.ContainsKey(name))
			{
				return null;
			}
			return this.mCompFromName[name];
		}
		
		public void Add(IComponent component)
		{
			this.Add(component, string.Empty);
		}
		
		/// <summary>
		/// The last IDesignComponent added becomes DesignComponent. The site is set before the
		/// hooks and extender registration, because those reach services through it. A second
		/// component with the same non-empty site name makes the final Dictionary.Add throw
		/// ArgumentException, after the component is already listed and sited.
		/// </summary>
		public virtual void Add(IComponent component, string name)
		{
			if (component is IDesignComponent)
			{
				this.mDesignComponent = (IDesignComponent)component;
			}
			this.mComponents.Add(component);
			component.Site = new ComponentSite(component, name, this.mServiceContainer, this);
			if (component is IPostRuntimeDeserialization)
			{
				((IPostRuntimeDeserialization)component).OnPostDeserialize(this.mServiceContainer);
			}
			if (component is RaltaRix.DynamicMembers.IDynamicMemberProvider)
			{
				foreach (IDynamicMember dynamicMember in Reflector.GetDynamicMembers(component))
				{
					// Dynamic properties not marked serializable are removed from the provider's
					// members. Every non-null member then gets OnPostDeserialize with the service
					// container.
					if (dynamicMember is DynamicPropertyInfo && !((DynamicPropertyInfo)dynamicMember).IsSerializable)
					{
						((RaltaRix.DynamicMembers.IDynamicMemberProvider)component).DynamicMembers.Remove(dynamicMember);
					}
					if (dynamicMember != null)
					{
						((IPostRuntimeDeserialization)dynamicMember).OnPostDeserialize(this.mServiceContainer);
					}
				}
			}
			this.AddToContainerPostProcess(component);
			if (!string.IsNullOrEmpty(component.Site.Name))
			{
				this.mCompFromName.Add(component.Site.Name, component);
			}
		}

		/// <summary>
		/// Throws for a null or unsited component. The component index service is looked up through
		/// the component's own site, and a missing one is only traced as a warning.
		/// </summary>
		public void Remove(IComponent component)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			if (component.Site == null)
			{
				throw new ApplicationException("Site should not be null");
			}
			if (!string.IsNullOrEmpty(component.Site.Name))
			{
				this.mCompFromName.Remove(component.Site.Name);
			}
			IComponentIndexService componentIndexService = component.Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			if (componentIndexService != null)
			{
				componentIndexService.Remove(component);
			}
			else
			{
				Diagnostic.TraceWarning(TraceCategory.RUNTIME, "RuntimeContainer.Remove() - Could not remove Comp from CompIndexService.  CompIndexService does not exist in Site.");
			}
			this.mComponents.Remove(component);
			if (this.mDesignComponent != null)
			{
				// Clears the removed component's id on the current design component.
				this.mDesignComponent.ForceSetId(component, null);
			}
		}
		
		/// <summary>
		/// Returns a snapshot, so later Add or Remove calls do not change a collection already
		/// handed out.
		/// </summary>
		public ComponentCollection Components
		{
			get
			{
				return new ComponentCollection(this.mComponents.ToArray());
			}
		}
		/// <summary>
		/// Non-design components are unindexed, disposed and unsited first; design components are
		/// disposed only after all of them. The loop runs over a copy of mComponents. Any exception
		/// stops the disposal loop silently, yet the fields and registered services below are still
		/// cleared.
		/// </summary>
		public void Dispose()
		{
			try
			{
				List<IComponent> comps = new List<IComponent>();
				List<IComponent> list = new List<IComponent>(this.mComponents);
				foreach (IComponent component in list)
				{
					if (component is IDesignComponent)
					{
						comps.Add(component);
					}
					else
					{
						if (this.mComponentIndexService != null)
						{
							this.mComponentIndexService.Remove(component);
						}
						component.Dispose();
						component.Site = null;
					}
				}
				foreach (IComponent designComponent in comps)
				{
					designComponent.Dispose();
				}
				this.mComponentIndexService = null;
			}
			catch (Exception)
			{
			}
			this.mDesignComponent = null;
			this.mCompFromName.Clear();
			this.mComponents.Clear();
			if (this.mServiceContainer != null)
			{
				this.mServiceContainer.RemoveService(typeof(IServiceContainer));
				this.mServiceContainer.RemoveService(typeof(IRuntimeContainer));
				this.mServiceContainer.RemoveService(typeof(IPathIdentifier));

				this.mServiceContainer.Dispose();
				this.mServiceContainer = null;
			}
		}
		
		protected ServiceContainer mServiceContainer;
		protected IComponentIndexService mComponentIndexService;
		protected IDesignComponent mDesignComponent;
		/// <summary>
		/// Holds only components whose site name is non-empty.
		/// </summary>
		protected Dictionary<string, IComponent> mCompFromName = new Dictionary<string, IComponent>(25);
		protected List<IComponent> mComponents = new List<IComponent>(25);
	}
}
