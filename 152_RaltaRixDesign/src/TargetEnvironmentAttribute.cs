using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells the environment a value of a start method enumeration is meant for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TargetEnvironmentAttribute : Attribute
	{
		public TargetEnvironmentAttribute(TargetEnvironment targetEnvironment)
		{
			TargetEnvironment = targetEnvironment;
		}

		public TargetEnvironment TargetEnvironment { get; }
	}
}
