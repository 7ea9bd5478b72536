using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Withdraws a <see cref="ProvidesKeyAttribute"/> of the given name that a type inherits from its base.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public class UnProvidesKeyAttribute : Attribute
	{
		public UnProvidesKeyAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public override string ToString()
		{ return this.Name; }
	}
}
