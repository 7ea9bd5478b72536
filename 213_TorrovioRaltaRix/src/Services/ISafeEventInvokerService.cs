/*
 * Declares invoking an event handler with a callback that receives exceptions.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    public interface ISafeEventInvokerService
	{
		void Invoke(EventHandler handle, object sender, EventArgs args, Action<Exception> exceptionAction);
	}
}
