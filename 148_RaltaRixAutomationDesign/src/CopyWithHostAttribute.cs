using System;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// On an instance type: copying a block of the type on the automation designer copies the instance too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class CopyWithHostAttribute : Attribute
	{
		public CopyWithHostAttribute() : this(true)
		{
		}

		public CopyWithHostAttribute(bool copy)
		{
			Copy = copy;
		}

		public bool Copy { get; }
	}
}
