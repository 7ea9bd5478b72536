/*
 * Declares an event carrying the owner id and event name passed to OnEventFired.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    public interface IScopedEventService
	{
		event EventHandler<ScopedEventArgs> EventFired;

		void OnEventFired(string ownerId, string eventName, EventArgs eventArgs);
	}
}
