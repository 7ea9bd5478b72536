namespace RaltaRix.Adapters
{
	public enum GenericEventsSupport
	{
		/// <summary>
		/// <see cref="Adapter.GenericHandler">GenericHandler</see> receives events from DirectDispatcher.
		/// </summary>
		Direct,
		/// <summary>
		/// <see cref="Adapter.GenericHandler">GenericHandler</see> will receive events from UI Automation.
		/// </summary>
		AutomationEvents,
		/// <summary>
		/// The default a virtual control container gives its child controls: their generic events come
		/// through the container the usual way.
		/// </summary>
		Standard
	}
}
