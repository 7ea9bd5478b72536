using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Tells a properties block to set a default value typed in for the property on the instance too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class PushDefaultValueToInstanceAttribute : Attribute
	{
		public PushDefaultValueToInstanceAttribute()
			: this(true)
		{
		}

		public PushDefaultValueToInstanceAttribute(bool pushDefaultValue)
		{
			PushDefaultValue = pushDefaultValue;
		}

		public bool PushDefaultValue { get; }
	}
}
