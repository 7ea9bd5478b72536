/*
 * Calls each subscriber of an EventHandler separately, so one failing handler does not stop the
 * others. The arguments are checked first. Then every delegate in the invocation list is invoked
 * in order, and any exception it throws is passed to the caller's exceptionAction instead of
 * propagating.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of ISafeEventInvoker which serves to allow the invoking of events safely.
    /// </summary>
    [Service(typeof(ISafeEventInvokerService), ServiceType.Singleton, SupportedContainers.Anywhere)]
    public class SafeEventInvokerService:ISafeEventInvokerService
    {
        /// <summary>
        /// Invokes the specified event handler and catches any unhandled exceptions.
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="args">Event arguments</param>
        /// <param name="handle">Event Handler</param>
        /// <param name="exceptionAction">Delegate which will handle any exceptions raised.</param>
        public void Invoke(EventHandler handle,object sender,EventArgs args, Action<Exception> exceptionAction)
        {
            // sender, args and exceptionAction must be non-null; a null handle is allowed and
            // means there is nothing to invoke.
            if(sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if(args == null)
            {
                throw new ArgumentNullException("args");
            }

            if(exceptionAction == null)
            {
                throw new ArgumentNullException("exceptionAction");
            }

            #region Invoke the Events

            if(handle != null)
            {
                // Each subscriber is its own entry in the invocation list, taken in subscription
                // order.
                Delegate[] invokedEvents = handle.GetInvocationList();
                foreach(Delegate invokedEvent in invokedEvents)
                {
                    try
                    {
                        // DynamicInvoke wraps exceptions thrown by the handler in
                        // TargetInvocationException, so that wrapper is what exceptionAction
                        // receives.
                        invokedEvent.DynamicInvoke(sender,args);
                    }
                    catch(Exception ex)
                    {
                        // If exceptionAction itself throws, the exception escapes and the
                        // remaining handlers are not called.
                        exceptionAction(ex);
                    }
                }
            }

            #endregion
        }
    }
}
