using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Tells whether the designer may replace the component a block of the host type stands for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ReplaceableHostAttribute : Attribute
	{
		public ReplaceableHostAttribute(bool replaceable)
		{
			Replaceable = replaceable;
		}

		public bool Replaceable { get; }
	}
}
