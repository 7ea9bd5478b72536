using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Event data of a component dictionary: the id and the type of the component that was added
	/// to or removed from it.
	/// </summary>
	public class ComponentIdDictionaryEventArgs : EventArgs
	{
		public ComponentIdDictionaryEventArgs(ComponentIdentity componentId, Type componentType)
		{
			ComponentId = componentId;
			ComponentType = componentType;
		}

		public ComponentIdentity ComponentId { get; private set; }

		public Type ComponentType { get; private set; }
	}
}
