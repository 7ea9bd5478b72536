using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Marks a member that takes its value from a single input link.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class SingleInputAttribute : Attribute
	{
	}
}
