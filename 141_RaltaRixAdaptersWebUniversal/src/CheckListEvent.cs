/*
 * Wraps a named system event so that a checklist item can be waited on and logged. The factory
 * first tries to open an existing event of the same name and always builds a new instance. When an
 * event of that name already exists, it switches the new instance onto that event's handle and
 * carries its signalled state over. LogString pairs the name with a description for use in trace
 * messages.
 */
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal
{
	/// <summary>
	/// A WaitHandle that is associated with a CheckList item.
	/// </summary>
	/// <remarks>This class also reuses a WaitHandle of the same name
	/// that may already exist on the system.</remarks>
	public class CheckListEvent : EventWaitHandle
	{
		/// <summary>
		/// Gets the name of the event.
		/// </summary>
		/// <value>The name of the event.</value>
		public string EventName { get; }

		/// <summary>
		/// Gets the log string.
		/// </summary>
		/// <value>The log string.</value>
		public string LogString { get; }

		/// <summary>
		/// Initializes a new instance of the CheckListEvent class.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="description">The description.</param>
		/// <param name="createdNew">if set to <c>true</c> [created new].</param>
		private CheckListEvent(EventResetMode mode, string eventName, string description, bool createdNew = true)
			: base(false, mode, eventName, out createdNew)
		{
			EventName = eventName;
			// For example, the name "Nav_Start_42" with the description "page loaded" gives
			// "Nav_Start_42: page loaded".
			LogString = eventName + ": " + description;
		}

		/// <summary>
		/// Creates a CheckListEvent.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="description">The description.</param>
		/// <returns></returns>
		public static CheckListEvent CreateCheckListEvent(EventResetMode mode, string eventName, string description)
		{
			const string MY_CLASS = nameof(CheckListEvent) + "." + nameof(CreateCheckListEvent);

			// Look for existing
			var existing = EventWaitHandle.TryOpenExisting(eventName, out var hEvent);

			// Create a new one assuming we don't have an existing one.
			var newCle = new CheckListEvent(mode, eventName, description);

			// When an event of this name already exists, the new instance takes over the opened
			// object's SafeWaitHandle, so from then on it waits on and signals that existing
			// event.
			if (existing)
			{
				// Reuse the wait handle
				newCle.SafeWaitHandle = hEvent.SafeWaitHandle;
				// WaitOne(0) polls without blocking. On an auto-reset event a successful poll
				// consumes the signal, which is why Set is called to put it back.
				if (hEvent.WaitOne(0))
				{
					//A previous version was signalled so fire this one too.
					newCle.Set();
				}
				else
				{
					// Only a warning is traced here; the instance is still returned and is
					// unsignalled.
					Diagnostic.TraceWarning(TraceCategory.WEB, MY_CLASS + ": Existing CheckListEvent has not fired yet. " + newCle.LogString);

				}
			}
			// The instance is returned on every path, and the caller is responsible for closing
			// it.
			return newCle;
		}

	}
}
