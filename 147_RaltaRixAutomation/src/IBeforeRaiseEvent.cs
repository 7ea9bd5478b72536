/*
 * Hook consulted before an event is raised: it can veto the event and can supply the invocation
 * list for a named handler.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation
{
	public interface IBeforeRaiseEvent
	{
		// Bool return to stop event being raised.
		bool ShouldRaiseEvent(MethodInfo methodInfo, EventArgs args);

		// Support RaltaRix event aggregated event bubbling.
		ICollection<Delegate> GetInvocationList(string eventHandlerName);
	}
}
