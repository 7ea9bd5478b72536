/*
 * Connectable host that attaches to and detaches from an instance's event and raises
 * EventReceived.
 */
using System;

namespace RaltaRix.Automation
{
	public interface IConnectableEvent : IConnectableHost
	{
		void AttachToInstanceEvent(object instance);
		void DetachFromInstanceEvent(object instance);
		event EventHandler EventReceived;
	}
}
