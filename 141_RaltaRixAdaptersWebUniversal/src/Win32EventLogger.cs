/*
 * Watches named checklist events on a background thread and writes an Info trace line when each
 * one fires. StartLogging works only when Info tracing is on; it stops any previous thread and
 * starts a new one. AddEvents queues events under a lock on the list and signals the update
 * indicator. The thread merges queued events into its wait set, waits on all of them, and logs and
 * closes each event that fires; on exit it closes everything left. mAllowEvents, guarded by the
 * list lock, controls whether new events are created or queued, and StopLogging clears it and
 * signals the exit indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal
{
	/// <summary>
	/// Helper class that can create CheckListEvent objects and register them for checking
	/// </summary>
	/// <remarks>If the trace log is turned off, the CreateCheckListEvent function will return a null value for auto reset events.</remarks>
	public static class Win32EventLogger
	{
		#region Static elements

		#region Private members

		/// <summary>
		/// Name of the class for logging purposes
		/// </summary>
		private const string CLASS_NAME = nameof(Win32EventLogger);

		/// <summary>
		/// Manual reset event that indicates logging should stop running.  Will target threads that are logging events for the checklist.
		/// </summary>
		private static ManualResetEvent sExitIndicator = new ManualResetEvent(false);
		/// <summary>
		/// Manual reset event that indicates the event list needs to be updated.
		/// </summary>
		private static ManualResetEvent sUpdateIndicator = new ManualResetEvent(false);

		/// <summary>
		/// Thread that logs events to the trace log.
		/// </summary>
		/// <remarks>This thread is created when StartLogging is called.
		/// 
		/// Original comment for posterity:
		///Thread not re-entrant.  Only call StartLogging() again after thread has exited; Otherwise call StopLogging() 
		/// and wait for the thread to stop and then restart.</remarks>
		private static Thread sLoggerThread = null;

		/// <summary>
		/// The Win32 events to log.
		/// </summary>
		private static List<CheckListEvent> sWin32Events = new List<CheckListEvent>();

		/// <summary>
		/// Serializes the stop of prior logging performed by StartLogging.
		/// </summary>
		private static readonly object sStartLock = new object();

		/// <summary>
		/// Flag that indicates if new Win32 events should be logged.
		/// </summary>
		/// <remarks>This flag allows StopLogging to be called before StartLogging and prevent the clean up thread from starting.</remarks>
		private static bool mAllowEvents = false;

		#endregion

		#region Public methods

		/// <summary>
		/// Begins the thread that logs events. 
		/// </summary>
		/// <returns>True if the logger was started; otherwise false.</returns>
		/// <remarks>This function must be called before calling any other functions.</remarks>
		public static bool StartLogging()
		{
			var started = false;

			// No need to do anything if the trace is not logging informative items it won't be used in any way
			if (!RaltaRix.Diagnostics.Diagnostic.IsTrace(TraceLevel.Info))
			{
				// With Info tracing off, this returns false and events stay disallowed, so
				// CreateCheckListEvent returns null for auto-reset events.
				mAllowEvents = false;
			}
			else if (StopPriorLogging())
			{
				// Reset the event indicators
				sExitIndicator.Reset();
				// StopPriorLogging has just set the exit indicator, so both indicators are cleared
				// first; otherwise the new thread would exit or update straight away.
				sUpdateIndicator.Reset();

				// As a background thread it does not keep the process alive.
				sLoggerThread = new Thread(EventLoggerThreadProc)
				{
					IsBackground = true,
					Name = "Win32EventLoggerThread"
				};

				sLoggerThread.Start();
				started = true;
			}
			return started;
		}

		/// <summary>
		/// Stops the logging thread.
		/// </summary>
		/// <remarks>After calling this function any new events will not be logged but previous events will be logged.</remarks>
		public static void StopLogging()
		{
			// Clearing the flag under the list lock orders it with AddEvents' check, so once this
			// lock is released no more events are queued.
			lock (sWin32Events)
			{
				mAllowEvents = false;
			}

			// Set the exit indicator thus provoking the thread to quit.
			sExitIndicator.Set();
		}

		/// <summary>
		/// Adds items to the logging queue.
		/// </summary>
		/// <param name="values"></param>
		public static void AddEvents(params CheckListEvent[] values)
		{
			//Changes the list of events being logged - use lock to keep thread-safe.
			lock (sWin32Events)
			{
				// When allowed, non-null items are queued and the thread is signalled. Otherwise
				// they are closed at once, because no thread will watch them. Nulls are skipped
				// because CreateCheckListEvent can return null.
				if (mAllowEvents)
				{
					foreach (var item in values)
					{
						if (item != null) sWin32Events.Add(item);
					}
					// Signal the thread to update the event list
					sUpdateIndicator.Set();
				}
				else
				{
					// No point in logging these events - they will never signal.
					foreach (var item in values)
					{
						if (item != null) item.Close();
					}
				}
			}
		}

		/// <summary>
		///	Creates a CheckListEvent; returns null for auto reset events if the trace log is off
		/// </summary>
		/// <param name="eventInfix">The event infix.</param>
		/// <param name="eventInfo">The event information - Key is the tag and Value is the description.</param>
		/// <param name="procId">The proc id.</param>
		/// <param name="mode">[optional] The mode defaulting to Auto Reset.</param>
		/// <returns></returns>
		/// <remarks>Unless the mode is ManualReset, this method will return a null reference if the trace log is not logging informative events as those messages are 
		/// the only ones that are translated into the Win32EventLogger log.
		/// 
		/// Also, you MUST call the Close method on the result of this function.  It only needs to be called once, but it needs to be called.</remarks>
		public static CheckListEvent CreateCheckListEvent(string eventInfix, KeyValuePair<string, string> eventInfo, int procId, EventResetMode mode = EventResetMode.AutoReset)
		{
			CheckListEvent item = null;
			// Manual-reset events are always created, but auto-reset ones only while events are
			// allowed. For example, infix "Nav", tag "Start" and process 42 name the event
			// "Nav_Start_42".
			if (mAllowEvents || mode == EventResetMode.ManualReset)
			{
				item = CheckListEvent.CreateCheckListEvent(mode, FormatEventName(eventInfix, eventInfo.Key, procId), eventInfo.Value);
			}
			return item;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Thread procedure.
		/// </summary>
		/// <remarks>This is the entry point for the logging thread.  The thread ID and name are arbitrary.
		/// 
		/// Design:
		/// The loggingThread creates a dictionary of wait handles.  We always wait for notification
		/// signals from the listeningThread.  These events let us know when to exit the loggingThread
		/// or more importantly let us know when the listeningThread has added events to the 
		/// win32Events queue.
		/// 
		/// After the notification event indicates that the win32Events queue has been updated,
		/// we insert those events into the dictionary and continue on our wait for wait handles.
		/// 
		/// If we find a specific handle in the queue we will log it and then delete it from the 
		/// listening thread so that we no longer are looking for the handle.
		/// 
		/// In the event that the listening thread terminates, this thread is signaled to exit.
		/// If there are any entries left in the waitHandles, they are deleted when this thread 
		/// terminates.
		/// </remarks>
		private static void EventLoggerThreadProc()
		{
			const string MY_CLASS = Win32EventLogger.CLASS_NAME + "." + nameof(EventLoggerThreadProc);
			Diagnostic.TraceVerbose(TraceCategory.WEB, MY_CLASS + ": Starting " + sLoggerThread.Name + ".");
			// The wait set is keyed by event name, with the two indicators under fixed keys.
			var waitHandles = new Dictionary<string, WaitHandle>
			{
				// Add the signals that notify us when to update our handle list
				{ "ExitIndicator", sExitIndicator },
				{ "UpdateIndicator", sUpdateIndicator },
			};

			bool loggingNeeded = true;
			try
			{
				do
				{
					//Wait for one of any handles in the dictionary to be signaled
					var handles = waitHandles.Values.ToArray();
					// WaitAny blocks with no timeout, and the index it returns maps back through
					// the same array snapshot.
					var signaledIndex = WaitHandle.WaitAny(handles);
					var signaledHandle = handles[signaledIndex];

					// Determine what to do based on the signal we received.
					if (signaledHandle == sExitIndicator)
					{
						//Stop logging events
						loggingNeeded = false;
					}
					else if (signaledHandle == sUpdateIndicator)
					{
						//Update our dictionary
						UpdateWaitHandles(ref waitHandles);
						// The update indicator is manual-reset, so it must be cleared or WaitAny
						// would keep returning it at once.
						sUpdateIndicator.Reset();
					}
					else
					{
						// This must be one of our CheckList items
						// First log what we have it
						LogEventInformation(signaledHandle as CheckListEvent);

						//Clean the event and remove it from the dictionary
						var cle = signaledHandle as CheckListEvent;
						// A fired event is logged once, then closed and dropped from the wait set.
						// A manual-reset event stays signalled, so leaving it in the set would
						// make WaitAny return it over and over.
						if (cle != null)
						{
							signaledHandle.Close();
							waitHandles.Remove(cle.EventName);
						}
					}
				} while (loggingNeeded);
			}
			catch (Exception e)
			{
				// Any exception ends the loop, and the finally block still cleans up.
				Diagnostic.TraceError(MY_CLASS + ": " + e.GetType() + " exception in " + Win32EventLogger.sLoggerThread.Name + " thread.");
				Diagnostic.PublishException(e);
			}
			finally
			{

				// Before we exit, we need to do a few things.....
				Diagnostic.TraceVerbose(TraceCategory.WEB, MY_CLASS + ": Exiting " + sLoggerThread.Name + ".");

				//Close any remaining wait handles
				foreach (var item in waitHandles.Values)
				{
					// Only checklist events are closed; the indicators are not CheckListEvents and
					// are reused by the next run.
					var cle = item as CheckListEvent;
					if (cle != null)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB, MY_CLASS + ": Never fired " + cle.LogString);
						item.Close();
					}
				}
				//Clear the wait handle list
				waitHandles.Clear();

				//Delete any CheckListEvent items in the win32Events list
				lock (sWin32Events)
				{
					// Events that were queued but never merged are closed too, so the queue is
					// empty when the thread ends.
					foreach (var item in sWin32Events)
					{
						item.Close();
					}
					sWin32Events.Clear();
				}
			}
		}

		/// <summary>
		/// Logs the event information.
		/// </summary>
		/// <param name="logEvent">The log event.</param>
		private static void LogEventInformation(CheckListEvent logEvent)
		{
			const string MY_CLASS = CLASS_NAME + "." + nameof(LogEventInformation);
			// This is logged at Info level, the same level StartLogging requires before it starts
			// the thread.
			Diagnostic.TraceInfo(TraceCategory.WEB, MY_CLASS + ": Fired event " + logEvent.LogString + ".");
		}

		/// <summary>
		/// Updates the wait handles with any new CheckListEvents.
		/// </summary>
		/// <param name="waitHandles">The wait handles.</param>
		private static void UpdateWaitHandles(ref Dictionary<string, WaitHandle> waitHandles)
		{
			const string MY_CLASS = CLASS_NAME + "." + nameof(UpdateWaitHandles);
			List<CheckListEvent> newEvents = null;

			//Build a list of CheckListEvents to insert into the dictionary
			lock (sWin32Events)
			{
				//As a side point, wait abort until less than 64 entries in list so that some work can be done.
				//The 64 handle limit is there to avoid exceptions inside the WaitAny() function.
				if (waitHandles.Count + sWin32Events.Count <= 64)
				{
					// The queue is taken only if it fits within the WaitAny limit of 64 handles,
					// counting the current set including both indicators. For example, 60 handles
					// plus 5 queued events makes 65, so nothing is taken and the events stay
					// queued until a later update.
					newEvents = new List<CheckListEvent>(sWin32Events);
					sWin32Events.Clear();
				}
			}
			if (newEvents != null)
			{
				// As new events are added, add the new WaitHandle to the dictionary
				foreach (CheckListEvent e in newEvents)
				{
					// Only the first event with a given name is watched; a later one with the same
					// name is closed and a warning is traced.
					if (!waitHandles.ContainsKey(e.EventName))
					{
						waitHandles.Add(e.EventName, e);
					}
					else
					{
						//Already had it so delete it.
						e.Close();
						Diagnostic.TraceWarning(TraceCategory.WEB, MY_CLASS + ": CheckListEvent already in collection. " + e.LogString);
					}
				}
			}
		}

		/// <summary>
		/// Formats the event name.
		/// </summary>
		/// <param name="eventInfix">The event infix.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="procId">The proc id.</param>
		/// <returns></returns>
		private static string FormatEventName(string eventInfix, string eventName, int procId)
		{
			// For example, ("Nav", "Start", 42) gives "Nav_Start_42".
			return eventInfix + "_" + eventName + "_" + procId;
		}

		/// <summary>
		/// If the logging thread is still running, kill it.
		/// </summary>
		/// <returns>True is prior logging was stopped; otherwise false.</returns>
		/// <exception cref="System.ApplicationException">Thrown if the logging thread fails to exit.</exception>
		private static bool StopPriorLogging()
		{
			bool stopped = false;

			//If the logging thread is still active - exit it
			lock (sStartLock)
			{
				bool allowEvents;
				lock (sWin32Events)
				{
					// The flag is read under the list lock to match the writers.
					allowEvents = mAllowEvents;
				}
				// While events are allowed, a logger counts as running: nothing is restarted, this
				// returns false, and so a second StartLogging without StopLogging returns false.
				if (!allowEvents)
				{
					Win32EventLogger.StopLogging();

					// This needs to be fast since this is a UI thread
					if (sLoggerThread != null && sLoggerThread.IsAlive)
					{
						// Waits at most 200 ms for the old thread. If it has not exited, the
						// exception propagates out of StartLogging.
						if (sLoggerThread.Join(200) == false)
						{
							throw new ApplicationException("Logger Thread named=" + sLoggerThread.Name + " never finished.");
						}
					}
					stopped = true;
					lock (sWin32Events)
					{
						// Events are re-enabled here, before StartLogging creates the new thread.
						mAllowEvents = true;
					}
				}
			}
			return stopped;
		}

		#endregion

		#endregion
	}
}
