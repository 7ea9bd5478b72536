using System;

namespace RaltaRix.Reflection
{
	/// <summary>
	/// Says whether the ResetState system member may reset a component of the marked class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ResettableAttribute : Attribute
	{
		public ResettableAttribute(bool canReset)
		{
			CanReset = canReset;
		}

		public bool CanReset { get; }
	}
}
