/*
 * Runs a caller-supplied unsubscribe action on a new background thread, so a UI Automation handler
 * is never removed on the thread that called in, which may itself be an event callback.
 * Unsubscribe builds a ThreadData record on the calling thread, including an optional element
 * runtime ID, and passes it to the new thread. The thread body logs before and after invoking the
 * action. Any exception the action throws is published through Diagnostic and never reaches the
 * caller, so callers get no signal that the action finished or failed.
 */
using RaltaRix.Diagnostics;
using System;
using System.Threading;
using UIAutomationClient;

namespace Torrovio.UIAutomation
{
    /// <summary>
    /// Provides support to unsubscribe event handlers on a separate thread asynchronously. This avoids UI Automation
    /// crashes when unsubscribing event handlers on the same thread as any event handler is running.
    /// </summary>
    internal static class AsynchronousEventUnsubscription
    {
        #region Class Constants
        private const string ClassName = "AsynchronousEventUnsubscription";
        #endregion

        #region Private Classes
        /// <summary>
        /// Data to be passed in when processing event handler unsubscription on a separate thread
        /// </summary>
        private class ThreadData
        {
            public string EventName;
            /// <summary>
            /// Already formatted for logging: either empty or a leading " for element [..]"
            /// fragment, so it can be appended directly after the event text.
            /// </summary>
            public string ElementDescription;

            public Action UnsubscribeAction;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Unsubscribe the given event handler asynchronously
        /// </summary>
        /// <param name="eventName">Name of event being unsubscribed - Only used for diagnostics
        ///                         purposes</param>
        /// <param name="unsubscribeAction">Action to take to unsubscribe event</param>
        public static void Unsubscribe(string eventName, Action unsubscribeAction)
        {
            // Passing a null element leaves the logged element description empty.
            Unsubscribe(eventName, null, unsubscribeAction);
        }

        /// <summary>
        /// Unsubscribe the given event handler asynchronously
        /// </summary>
        /// <param name="eventName">Name of event being unsubscribed - Only used for diagnostics
        ///                         purposes</param>
        /// <param name="element">Element</param>
        /// <param name="unsubscribeAction">Action to take to unsubscribe event</param>
        public static void Unsubscribe(string eventName, IUIAutomationElement element, Action unsubscribeAction)
        {
            string methodName = ClassName + ".Unsubscribe";

            // The thread body receives its data as a plain object through the parameterized thread
            // start, so it is cast back below.
            Thread thread = new Thread(
                dataObject =>
                {
                    try
                    {
                        ThreadData threadData = dataObject as ThreadData;
                        // Start always passes a ThreadData, so this check only guards the
                        // object-typed parameter.
                        if (threadData == null)
                        {
                            throw new ArgumentException("Parameter is not type ThreadData", nameof(dataObject));
                        }

                        Diagnostic.TraceVerbose(
                            TraceCategory.ADAPTERS,
                            $"{methodName}: Unsubscribing {threadData.EventName} event{threadData.ElementDescription}...");

                        threadData.UnsubscribeAction();

                        Diagnostic.TraceVerbose(
                            TraceCategory.ADAPTERS,
                            $"{methodName}: {threadData.EventName} event unsubscribed " +
                            $"successfully{threadData.ElementDescription}");
                    }
                    catch (Exception exception)
                    {
                        // Exceptions are published instead of rethrown, because an unhandled
                        // exception on a worker thread would end the whole process.
                        Diagnostic.PublishException(exception, null);
                    }
                });

            // A background thread does not keep the process alive, so a pending unsubscription is
            // abandoned if the process is shutting down.
            thread.IsBackground = true;
            // The name carries the event, for example "FocusChanged unsubscription", which
            // identifies the thread in a debugger.
            thread.Name = eventName + " unsubscription";

            // The element's runtime ID is read here, on the calling thread, before the new thread
            // starts; only the unsubscribe action itself runs on the new thread.
            thread.Start(new ThreadData
                         {
                             EventName = eventName,
                             ElementDescription = element != null
                                 ? " for element " + UIAutomationUtilities.RuntimeIdToString(element.GetRuntimeId())
                                 : "",
                             UnsubscribeAction = unsubscribeAction
                         });
        }
        #endregion
    }
}
