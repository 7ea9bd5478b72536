using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// The site that the RaltaRix containers (runtime, isolated and design component containers, and
	/// the automation designer before it hands a component to its host) give a component. Services
	/// come from the service provider it was made with. It is in design mode when that provider
	/// holds a designer host, and in build mode when the build that loads the component says so.
	/// </summary>
	public class ComponentSite : ISite
	{
		private readonly IServiceProvider mServiceProvider;

		public ComponentSite(IComponent component, string name, IServiceProvider serviceProvider, IContainer container)
		{
			Component = component;
			Name = name;
			mServiceProvider = serviceProvider;
			Container = container;
		}

		public IComponent Component { get; }

		public IContainer Container { get; }

		public string Name { get; set; }

		/// <summary>
		/// True while the component is loaded to build the project rather than to run or design it.
		/// </summary>
		public bool BuildMode { get; set; }

		public bool DesignMode
		{
			get { return mServiceProvider?.GetService(typeof(IDesignerHost)) != null; }
		}

		public object GetService(Type serviceType)
		{
			return mServiceProvider?.GetService(serviceType);
		}

		/// <summary>
		/// True if <paramref name="component"/> is sited in design mode.
		/// </summary>
		public static bool InDesignMode(IComponent component)
		{
			return component?.Site != null && component.Site.DesignMode;
		}

		/// <summary>
		/// True if <paramref name="component"/> sits on a <see cref="ComponentSite"/> in build mode.
		/// </summary>
		public static bool InBuildMode(IComponent component)
		{
			return component?.Site is ComponentSite site && site.BuildMode;
		}

		/// <summary>
		/// True if <paramref name="component"/> is sited, and neither designed nor built: it runs.
		/// </summary>
		public static bool InRuntimeMode(IComponent component)
		{
			return component?.Site != null && !component.Site.DesignMode && !InBuildMode(component);
		}
	}
}
