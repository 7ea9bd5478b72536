using System;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Event data of a PropertyChanged event: the old and the new value of the property.
	/// </summary>
	public class PropertyChangedEventArgs : EventArgs
	{
		public object OldValue { get; private set; }
		public object NewValue { get; private set; }

		public PropertyChangedEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}
}
