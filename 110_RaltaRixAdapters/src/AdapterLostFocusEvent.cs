namespace RaltaRix.Adapters
{
	/// <summary>
	/// Represents the method that handles the <see cref="Adapter.AdapterLostFocus">AdapterLostFocus event of
	/// the <see cref="Adapter"/> class./>
	/// </summary>
	public delegate void AdapterLostFocusEventHandler(object sender, AdapterLostFocusEventArgs args);
}
