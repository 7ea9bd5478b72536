using System;
using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// The site of a runtime clone of a component. A clone carries the unique id of the
	/// prototype it was cloned from, and knows the design component the prototype belongs to.
	/// </summary>
	public class ClonedInstanceSite : ISite
	{
		private readonly IServiceProvider mServiceProvider;

		public ClonedInstanceSite(IComponent component, string name, IServiceProvider serviceProvider, IContainer container,
			IDesignComponent designComponent, bool designMode)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}

			Component = component;
			Name = name;
			mServiceProvider = serviceProvider;
			Container = container;
			DesignComponent = designComponent;
			DesignMode = designMode;
			UniqueId = ComponentIdentity.Empty;
		}

		/// <summary>
		/// The unique id the clone goes by: the one of its prototype.
		/// </summary>
		public ComponentIdentity UniqueId { get; set; }

		/// <summary>
		/// The design component that holds the prototype.
		/// </summary>
		public IDesignComponent DesignComponent { get; }

		public IComponent Component { get; }

		public IContainer Container { get; }

		public bool DesignMode { get; }

		public string Name { get; set; }

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(ISite))
				return this;

			return mServiceProvider?.GetService(serviceType);
		}

		/// <summary>
		/// The unique id of <paramref name="component"/>: the id its clone site carries, or else
		/// its UniqueId extended property.
		/// </summary>
		public static ComponentIdentity GetUniqueId(IComponent component)
		{
			ClonedInstanceSite site = component?.Site as ClonedInstanceSite;
			if (site != null)
				return site.UniqueId;

			return ComponentIdentity.GetUniqueId(component);
		}
	}
}
