/*
 * Creates components for an Automator's data fittings by instantiating the class directly and
 * giving each one a LocalComponentSite tied to that automator.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Creates components used for data-fittings for instances.
	/// </summary>
	public class LocalComponentCreator : ComponentCreator
	{
		private Automator mAutomator;

		public LocalComponentCreator(Automator automator) : base(automator.Site)
		{
			this.mAutomator = automator;
		}

		public override IComponent CreateComponent(Type componentClass, string name)
		{
            // Both public and non-public parameterless constructors are accepted.
            IComponent? comp = (IComponent?)Activator.CreateInstance(componentClass, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null);
			comp!.Site = new LocalComponentSite(this.mAutomator, comp);
			// The new site's name starts out null, so appending gives exactly "Local".
			comp.Site.Name += "Local";			
		    return comp;
		}
	}
}
