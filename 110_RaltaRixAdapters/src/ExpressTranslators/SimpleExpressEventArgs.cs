/*
 * Immutable event data naming an intercepted event and carrying the handle of the target that
 * raised it; only the constructor sets the values.
 */
using System;

namespace RaltaRix.Adapters.ExpressTranslators
{
	/// <summary>
	/// A simple <see cref="EventArgs"/> implementation for attaching to 
	/// Express managed target events.
	/// </summary>
	public class SimpleExpressEventArgs : EventArgs
	{
		/// <summary>
		/// The name of the event intercepted.
		/// </summary>
		public string EventName { get; private set; }

		/// <summary>
		/// The unique object handle of the <see cref="IExpressTarget"/> that has raised the event.
		/// </summary>
		public ulong ObjectHandle { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleExpressEventArgs"/> class.
		/// </summary>
		/// <param name="eventName">The name of the event intercepted.</param>
		/// <param name="objectHandle">The unique object handle of the Express target that's raising the event.</param>
		/// <exception cref="ArgumentNullException">eventName is null.</exception>
		public SimpleExpressEventArgs(string eventName, ulong objectHandle)
		{
			// Only null is rejected; an empty event name is accepted.
			if (eventName == null)
				throw new ArgumentNullException("eventName");

			EventName = eventName;
			// Any handle value, zero included, is stored unchecked.
			ObjectHandle = objectHandle;
		}
	}
}
