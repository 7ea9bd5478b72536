using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Marks an execution event whose links pass custom context keys to the blocks downstream
	/// (the loop's yielded item, for example).
	/// </summary>
	[AttributeUsage(AttributeTargets.Event, AllowMultiple = false, Inherited = true)]
	public class ProvideCustomKeysEventAttribute : Attribute
	{
		public ProvideCustomKeysEventAttribute(bool providesCustomKeys)
		{
			ProvidesCustomKeys = providesCustomKeys;
		}

		public bool ProvidesCustomKeys { get; private set; }
	}
}
