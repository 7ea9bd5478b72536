using System;
using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// Event data of a component dictionary that also hands on the component itself.
	/// </summary>
	public class ComponentDictionaryEventArgs : ComponentIdDictionaryEventArgs
	{
		public ComponentDictionaryEventArgs(IComponent component, ComponentIdentity componentId, Type componentType)
			: base(componentId, componentType)
		{
			Component = component;
		}

		public IComponent Component { get; private set; }
	}
}
