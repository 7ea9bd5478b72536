/*
 * Lists where an adapter's GenericHandler gets generic control events: directly, from UI
 * Automation, through a virtual control's container, natively via a container, out of process
 * through a broker, from a virtual control plus MSAA, or not at all.
 */
namespace RaltaRix.Adapters
{
	/// <summary>
	/// Several values describe the child controls of a virtual control container, so the
	/// container's setting decides how its children's events arrive.
	/// </summary>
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
		Standard,
		/// <summary>
		/// <see cref="Adapter.GenericHandler">GenericHandler</see> receives the events a virtual control raises
		/// through its container, as a control that cannot dispatch them directly does.
		/// </summary>
		Virtual,
		/// <summary>
		/// The controls of a container raise their events natively (a browser extension, say), and the container
		/// passes them on to the <see cref="Adapter.GenericHandler">GenericHandler</see>.
		/// </summary>
		Native,
		/// <summary>
		/// No generic events: the child controls of a virtual control container raise none.
		/// </summary>
		None,
		/// <summary>
		/// The controls' generic events are raised out of process, in the application the container's broker
		/// runs in (the SAP GUI), and reach the <see cref="Adapter.GenericHandler">GenericHandler</see> through the broker.
		/// </summary>
		OutOfProcess,
		/// <summary>
		/// The child controls' generic events come both from the virtual control through its container and from
		/// Microsoft Active Accessibility (MSAA).
		/// </summary>
		VirtualAndMsaa
	}
}
