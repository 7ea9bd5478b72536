using RaltaRix;

namespace RaltaRix.Interactions.Controls
{
	#region Event Delegates

	/// <summary>
	/// A delegate for handling PropertyChanged events.
	/// </summary>
	public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs args);

	#endregion
}
