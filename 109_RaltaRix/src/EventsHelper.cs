/*
 * Raises events by calling each handler of a multicast delegate one at a time through reflection.
 * Both Fire overloads ignore a null delegate, take its invocation list and hand every entry to
 * InvokeDelegate, which unwraps the reflection wrapper so callers see each handler's own
 * exception.
 */
using System;
using System.Reflection;

namespace RaltaRix
{
    public class EventsHelper
    {
        /// <summary>
        /// Invoke all registered sinks, which allow exceptions to propogate.
        /// </summary>
        /// <param name="del">The EventHandler to invoke.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        public static void Fire(Delegate del, object sender, EventArgs args)
        {
            // A null delegate means nobody subscribed, so there is nothing to raise.
            if (del == null)
            {
                return;
            }

            var sinks = del.GetInvocationList();

            // If a handler throws, the exception leaves the loop, and the handlers after it in the
            // list are not called.
            foreach (var sink in sinks)
            {
                InvokeDelegate(sink, sender, args);
            }
        }

        public static void Fire(Delegate del, params object[] args)
        {
            if (del == null)
            {
                return;
            }

            var sinks = del.GetInvocationList();

            foreach (var sink in sinks)
            {
                InvokeDelegate(sink, args);
            }
        }

        /// <summary>
        /// Invokes the delegate, re-throwing the inner exception
        /// (if needed).
        /// </summary>
        /// <param name="sink">The sink to invoke.</param>
        /// <param name="args">The arguments passed to the sink.</param>
        private static void InvokeDelegate(Delegate sink, params object[] args)
        {
            try
            {
                sink.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                // DynamicInvoke wraps anything a handler throws in TargetInvocationException;
                // rethrowing InnerException lets callers catch the handler's own exception type.
                throw e.InnerException;
            }
        }
    }
}
