/*
 * Carries property names given on a class; passing null throws, while no arguments give an empty
 * array.
 */
using System;

namespace RaltaRix
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ResetStateExcludePropertiesAttribute : Attribute
	{
		public ResetStateExcludePropertiesAttribute(params string[] properties)
		{
			Properties = properties ?? throw new ArgumentNullException("properties");
		}

		public string[] Properties { get; }
	}
}
