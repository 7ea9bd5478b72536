using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Marks a component type that passes through to another component and holds no child components
	/// of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ContainsNoChildrenAttribute : Attribute
	{
		public ContainsNoChildrenAttribute()
			: this(true)
		{
		}

		public ContainsNoChildrenAttribute(bool hasNoChildren)
		{
			HasNoChildren = hasNoChildren;
		}

		public bool HasNoChildren { get; }
	}
}
