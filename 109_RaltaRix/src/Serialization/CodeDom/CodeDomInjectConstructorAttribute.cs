/*
 * Marks a property with a single inherited flag, Inject, fixed at construction; the attribute
 * takes no action itself.
 */
using System;
namespace RaltaRix.Serialization.CodeDom
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class CodeDomInjectConstructorAttribute : Attribute
	{
		public readonly bool Inject;
		public CodeDomInjectConstructorAttribute(bool inject)
		{
			this.Inject = inject;
		}
	}
}
