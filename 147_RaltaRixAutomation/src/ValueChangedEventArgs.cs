using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Carries the value a fitting had and the value it now has.
	/// </summary>
	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; }

		public object NewValue { get; }
	}
}
