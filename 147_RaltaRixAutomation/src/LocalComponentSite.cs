/*
 * Provides an ISite for components made by LocalComponentCreator, forwarding service requests and
 * the container to the owning Automator's site. It keeps its own name and always reports that it
 * is not in design mode. The site is bound to one automator and one component at construction, and
 * the automator's Site must be set whenever GetService or Container is read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Automation
{
	/// <summary>
	///		Site for components created locally for an <see cref="Automator"/>.
	/// </summary>
	public class LocalComponentSite : ISite
	{
		private Automator mAutomator;
		private IComponent mComponent;
		// ISite.Name
		private string mName;

		public LocalComponentSite(Automator automator, IComponent component)
		{
			this.mAutomator = automator;
			this.mComponent = component;
		}

		/// <summary>
		///		ISite.GetService
		/// </summary>
		/// <param name="serviceType">type of service to return</param>
		/// <returns>IServiceProvider</returns>
		public object? GetService(Type serviceType)
		{
			// Each request is resolved through the automator's site as it is at call time.
			return this.mAutomator.Site.GetService(serviceType);
		}

		/// <summary>
		///		ISite.Component
		/// </summary>
		/// <returns>Component</returns>
		public IComponent Component
		{
			get { return this.mComponent; }
		}

		/// <summary>
		///		ISite.Container
		/// </summary>
		/// <returns>IContainer</returns>
		public IContainer? Container
		{
			get { return this.mAutomator.Site.Container; }
		}

		/// <summary>
		///		ISite.DesignMode, always false
		/// </summary>
		/// <returns>false - not in design mode</returns>
		public bool DesignMode
		{
			get { return false; }
		}

		/// <summary>
		///		ISite.Name
		/// </summary>
		/// <returns>name of this site</returns>
		public string Name
		{
			// Null until set; LocalComponentCreator leaves it as "Local".
			get { return this.mName; }
			set { this.mName = value; }
		}
	}
}
