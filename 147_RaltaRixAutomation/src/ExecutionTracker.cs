using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RaltaRix.Diagnostics;
using RaltaRix.Automation.Profiling;
using RaltaRix;

namespace RaltaRix.Automation
{
	/// <summary>
	/// An automation service that implements <see cref="IExecutionTracker"/>.
	/// </summary>
	[global::Torrovio.RaltaRix.ServiceAttribute(typeof(global::RaltaRix.Automation.IExecutionTracker), global::Torrovio.RaltaRix.ServiceType.AutoService, global::Torrovio.RaltaRix.SupportedContainers.Automation | global::Torrovio.RaltaRix.SupportedContainers.Designer | global::Torrovio.RaltaRix.SupportedContainers.Studio)]
	[Serializable()]
	public class ExecutionTracker : IExecutionTracker, IDisposable
	{
		#region Private Member Variables

		/// <summary>
		/// A global Execution Id.  An incrementing number.
		/// </summary>
		private static int mExecutionId;

		/// <summary>
		/// Waithandle signaled when all executions have completed.
		/// </summary>
		readonly ManualResetEvent mAllExecutionCompleteWaitHandle = new ManualResetEvent(true);

		/// <summary>
		/// Waithandle used to cancel external wait at end of execution.
		/// </summary>
		readonly AutoResetEvent mStopWaitingHandle = new AutoResetEvent(false);

		/// <summary>
		/// Provides storage per thread so that the automation services can get information
		/// about what automation is being executed..
		/// </summary>
		readonly ExecutionThreadTracker mThreadTracker = new ExecutionThreadTracker();

		/// <summary>
		/// One list of registered args per LocalStack session. A list becoming empty means that
		/// session completed; an empty dictionary means no execution is running.
		/// </summary>
		readonly Dictionary<Guid, List<ExecutionEventArgs>> mArgListFromSessionId = new Dictionary<Guid, List<ExecutionEventArgs>>(5);
		/// <summary>
		/// Keyed by GetHashCode, not by instance. Two args with the same hash code share one entry,
		/// the first one registered stays in Args, and later ones only raise RefCount.
		/// </summary>
		readonly Dictionary<int, ArgInfo> mArgsFromHashCode = new Dictionary<int, ArgInfo>(5);

		/// <summary>
		/// Holds the execution info for each execution.
		/// Tracked by the initiating event args.
		/// </summary>
		readonly SafeDictionary<EventArgs, ExecutionInfo> mExecutionInfoFromEventArgs = new SafeDictionary<EventArgs, ExecutionInfo>();
		private readonly IAutomationProfiler mAutomationProfiler;
		private bool mDisposed ;
		#endregion Private Member Variables

		#region Constructor and Destructor

		/// <summary>
		/// The profiler may be null; profiling is then skipped.
		/// </summary>
		public ExecutionTracker(IAutomationProfiler automationProfiler)
		{						
			mAutomationProfiler = automationProfiler;
		}				
		#endregion Constructor and Destructor

		#region ExecutionInfo Registration and Tracking


		/// <summary>
		/// Retrieves execution info for the given Initiating Event Args.
		/// </summary>
		/// <param name="eventArgs">Initiating EventArgs.</param>
		/// <returns>Execution Info, null if not exists.</returns>
		ExecutionInfo GetExecutionInfo(EventArgs eventArgs)
		{
			// Executions are keyed by the args given to FireEvent, so nested execution args
			// resolve through the innermost level. InnerMostArgs must not be null here.
			var executionArgs = eventArgs as ExecutionEventArgs;
			if (executionArgs != null)
			{
				eventArgs = executionArgs.InnerMostArgs.InitiatingEventArgs;
			}

			// Null when the execution was started from code rather than by FireEvent.
			if (eventArgs == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
					"GetExecutionInfo.  Could not resolve InitiatingEventArgs.  May be EntryPoint invoked thru code instead of an automation.");
				return null;
			}

			ExecutionInfo executionInfo;
			if (!mExecutionInfoFromEventArgs.TryGetValue(eventArgs, out executionInfo))
			{
				return null;
			}

			return executionInfo;
		}
		#endregion ExecutionInfo Registration and Tracking

		#region SessionCompleted Event
		/// <summary>
		/// Class used to support invocation of delegates on ThreadPool threads.
		/// </summary>
		private class InvokeInfo
		{
			/// <summary>
			/// Bundles the three values because QueueUserWorkItem passes only one state object.
			/// </summary>
			public Delegate Delegate { get; private set; }
			public object Sender { get; private set; }
			public EventArgs EventArgs { get; private set; }
			public InvokeInfo(Delegate delg, object sender, EventArgs eventArgs)
			{
				Delegate = delg;
				Sender = sender;
				EventArgs = eventArgs;
			}
		}

		/// <summary>
		/// ThreadPool WaitCallback method.  Called to invoke a delegate.
		/// </summary>
		/// <param name="stateObj"></param>
		void InvokeDelegateProc(object stateObj)
		{
			if (stateObj == null)
			{
				throw new ArgumentNullException("stateObj");
			}

			var inInfo = stateObj as InvokeInfo;
			if (inInfo == null)
			{
				throw new ApplicationException("Expected statObj to be of type InvokeInfo.");
			}

			// Exceptions from the handler are not caught here. DynamicInvoke wraps them in
			// TargetInvocationException, and an unhandled exception on a ThreadPool thread ends
			// the process.
			inInfo.Delegate.DynamicInvoke(new object[] { inInfo.Sender, inInfo.EventArgs });
		}

		/// <summary>
		/// Ocurrs when the main session has completed.
		/// </summary>
		public event SessionEventHandler SessionCompleted;

		/// <summary>
		/// Raises the SessionCompleted event.
		/// </summary>
		/// <param name="executionArgs">Args of the completed session.</param>
		protected void OnSessionCompleted(ExecutionEventArgs executionArgs)
		{
			if (this.SessionCompleted == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
					"SessionCompleted.  No subscribers.  SessionID: " + executionArgs.SessionId.ToString());
			}

			// A separate background thread keeps handlers from running under the lock held by
			// UnregisterArgs, and it does not keep the process alive.
			var thread = new Thread(SendSessionCompletedProc);
			thread.IsBackground = true;
			thread.Priority = ThreadPriority.BelowNormal;
			thread.Start(executionArgs);
		}

		/// <summary>
		/// Thread proc for sending off the SessionCompleted event.
		/// </summary>
		/// <param name="obj"></param>
		void SendSessionCompletedProc(object obj)
		{
			// This thread is started only by OnSessionCompleted, which passes ExecutionEventArgs.
			var executionArgs = (ExecutionEventArgs)obj;
			// Copied to a local so that an unsubscribe after the null check cannot leave a null
			// delegate to invoke.
			var cmp = this.SessionCompleted;
			if (cmp != null)
			{
				cmp(this, new SessionEventArgs(executionArgs));
			}

			//
			// If there was no initiating event args, then this might have been done
			// from a script, so there's nothing to do.
			//
			if ( executionArgs.InitiatingEventArgs == null )
			{
				Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER, "SessionCompleted.  No InitiatingEventArgs.  SessionID: " + executionArgs.SessionId.ToString() + " " + executionArgs.GetHashCode().ToString() );
				return;
			}

			Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
				"SessionCompleted.  SessionID: " + executionArgs.SessionId.ToString());

			//
			// Tracking execution info is only important when this session was triggered
			// from a delegate invocation - and we don't want execution info if it was invoked
			// via a script or another automation.
			//
			lock (mExecutionInfoFromEventArgs)
			{
				ExecutionInfo executionInfo = GetExecutionInfo(executionArgs);

				if (executionInfo == null)
				{
					Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
						"SessionCompleted.  Not trackinging args: " + executionArgs.InitiatingEventArgs.GetHashCode().ToString() );
					return;
				}

				Diagnostic.TraceInfo(TraceCategory.EXECUTION_TRACKER,
					"SessionCompleted.  Trackinging args: " + executionArgs.InitiatingEventArgs.GetHashCode().ToString());

				//
				// Execution info is a synchornized object - there may be multiple
				// sessions for this execution.
				//
				lock (executionInfo)
				{
					Diagnostic.TraceInfo(TraceCategory.EXECUTION_TRACKER,
						string.Format("SessionCompleted.  SessionCount: {0} args: '{1}'",
							executionInfo.SessionIds.Count,
							executionArgs.InitiatingEventArgs.GetHashCode()));

					//
					// Complete the current session so it knows that it is done.
					// Then when we check AllSessionCompleted..it won't include
					// the current session.
					//
					if ( executionArgs.InnerArgs == null )
					{
						// Only args with no InnerArgs complete their session id. Completion at
						// other levels leaves SessionIds unchanged.
						executionInfo.CompleteSession(executionArgs.SessionId);
					}										

					//
					// If this is the last session, then release the waithandle
					// and and remove it from our 'tracking' dictionary.
					//
					if (executionInfo.AllSessionsCompleted)
					{
						// Waiters are released before the entry is dropped. After removal,
						// CancelExecution, EnterWait and RegisterExecution no longer find this
						// execution.
						executionInfo.WaitHandle.Set();
						mExecutionInfoFromEventArgs.Remove(executionInfo.EventArgs);
					}
				}
			}
		}
		#endregion SessionCompleted Event

		#region Argument Tracking


		/// <summary>
		///		Private class used to maintain a reference to an argument hash code while saving a ref count for
		///		the number of instances.
		/// </summary>
		class ArgInfo
		{
			/// <summary>
			///		The event args instance.
			/// </summary>
			public ExecutionEventArgs Args { get; set; }

			/// <summary>
			///		The ref count for the number of instances of the event args instance which resolve to the same hash code.
			///		This maintains a ref count for determining when a session is complete.  When the ref count is zero,
			///		the automation may cleanup.
			/// </summary>
			public int RefCount { get; set; }
		}

		#endregion Argument Tracking

		#region IExecutionTracker Members

		/// <summary>
		 /// Registers the execution lineage with this service.
		 /// </summary>
		 /// <param name="args">Contains the execution history for the automation.</param>
		 /// <remarks>Call this method before starting an execution.</remarks>
		public void RegisterArgs(ExecutionEventArgs args)
		{			
			//
			// Register on thread tracker...
			//
			mThreadTracker.RegisterArgs(args);

			//
			// Register in arg list...
			//
			lock (this)
			{
				// Reset before registering, so a WaitForExecution started after this call blocks
				// until UnregisterArgs empties the session map.
				mAllExecutionCompleteWaitHandle.Reset();
				var current = args;
				// Walks the chain from the outer args through InnerArgs. Each level is counted
				// once here, so UnregisterArgs must receive the same chain to bring every count
				// back to zero.
				while (current != null)
				{		
					Diagnostic.TraceInfo(TraceCategory.EXECUTION_TRACKER, "RegisterArgs: " + current.SessionId.ToString() + "  " + current.GetHashCode().ToString());

					//
					// Register the ArgsInfo details for resolving identity on request.
					//
					ArgInfo argInfo = null;
					mArgsFromHashCode.TryGetValue(current.GetHashCode(), out argInfo);
					if (argInfo == null)
					{
						argInfo = new ArgInfo();
						argInfo.Args = current;
						argInfo.RefCount = 1;
						mArgsFromHashCode.Add(current.GetHashCode(), argInfo);
					}
					else
					{
						argInfo.RefCount++;
					}

					List<ExecutionEventArgs> argList;
					// Profiling starts only when the first args of a session arrives, and stops in
					// UnregisterArgs when the last one leaves.
					if (!mArgListFromSessionId.TryGetValue(current.LocalStack.SessionId, out argList))
					{
						argList = new List<ExecutionEventArgs>();
						mArgListFromSessionId.Add(current.LocalStack.SessionId, argList);

						if (mAutomationProfiler != null)
						{
							mAutomationProfiler.StartProfiling(current.LocalStack);
						}
					}

					// One increment per chain level, matched by one DecrementRefCount in
					// UnregisterArgs.
					current.LocalStack.IncrementRefCount();
					argList.Add(current);
					current = current.InnerArgs;
				}
			}
		}

		/// <summary>
		/// Unregisters execution lineage with this service.
		/// </summary>
		/// <param name="args">Contains the execution history for the automation.</param>
		public void UnregisterArgs(ExecutionEventArgs args)
		{		
			//
			// Unregister on thread tracker...
			//
			mThreadTracker.UnregisterArgs(args);

			lock (this)
			{
				var current = args;
				while (current != null)
				{
					Diagnostic.TraceInfo(TraceCategory.EXECUTION_TRACKER, "UnRegisterArgs: " + current.SessionId.ToString() + "  " + current.GetHashCode().ToString());

					//
					// Remove the ArgsInfo detail for resolving identity for perf bars.
					//
					ArgInfo argInfo = null;
					mArgsFromHashCode.TryGetValue(current.GetHashCode(), out argInfo);
					if (argInfo != null)
					{
						argInfo.RefCount--;
						if (argInfo.RefCount == 0)
						{
							mArgsFromHashCode.Remove(current.GetHashCode());
						}
					}

					// The args must have been registered first; the indexer throws
					// KeyNotFoundException for a session that is not in the map.
					mArgListFromSessionId[current.LocalStack.SessionId].Remove(current);

					current.LocalStack.DecrementRefCount();
					if (mArgListFromSessionId[current.LocalStack.SessionId].Count == 0)
					{
						// Removing the key marks the session as complete, so later levels of the
						// same session will not raise the event twice.
						mArgListFromSessionId.Remove(current.LocalStack.SessionId);

						//
						// Raise the Session Completed event.
						//
						OnSessionCompleted(current);

						//
						// Dispose all execution details tracked by LocalStack..
						//
						if (mAutomationProfiler != null)
						{
							// A profiler failure is logged and swallowed, so the stack root still
							// gets disposed and the all-complete handle still gets set.
							try
							{
								mAutomationProfiler.StopProfiling(current.LocalStack);
							}
							catch (Exception ex)
							{
								Diagnostic.TraceError(TraceCategory.EXECUTION_TRACKER, 
									"Exception thrown stopping profiling on Session Complete.");
								Diagnostic.PublishException(ex);
							}
						}

						//
						// If this is the stack root, then all contexts are complete and
						// all resources held by this thread should be released.
						//
						if (current.StackRoot)
						{							
							// Only the stack root disposes the LocalStack, after its own session
							// has emptied.
							var disp = current.LocalStack as IDisposable;
							if (disp != null)
							{
								try
								{
									disp.Dispose();
								}
								catch ( Exception ex )
								{
									Diagnostic.TraceError(TraceCategory.EXECUTION_TRACKER,
										"Exception thrown disposing execution args on Session Complete.");
									Diagnostic.PublishException(ex);
								}
							}
						}
					}

					current = current.InnerArgs;					

					// Checked after every level, so the handle is set as soon as no session
					// remains.
					if (mArgListFromSessionId.Count == 0)
					{
						mAllExecutionCompleteWaitHandle.Set();
					}
				}				
			}
		}


		/// <summary>
		/// Gets the execution context for the current thread. This method is to serve
		/// <see cref="IDelegateInterceptionLogger"/> implementations so they can
		/// determine when to fire the <see cref="IDelegateInterceptionLogger.OnCompletion"/>
		/// event.
		/// </summary>
		/// <returns>The execution context or <b>null</b> if no execution context located.</returns>
		public ExecutionEventArgs GetCurrentExecutionContext()
		{
			return GetExecutionContext(Thread.CurrentThread.ManagedThreadId);
		}

		/// <summary>
		/// Gets the execution context for the given thread.
		/// </summary>
		/// <returns>The execution context or <b>null</b> if no execution context located.</returns>
		public ExecutionEventArgs GetExecutionContext(int threadId)
		{
			return mThreadTracker.GetExecutionArgs(threadId);
		}

		/// <summary>
		/// Gets the execution args for a particular hash code.
		/// </summary>
		/// <param name="hashCode">The hashCode for the execution args.</param>
		/// <returns>The execution args instance for the hash code.</returns>
		public ExecutionEventArgs GetExecutionArgs(int hashCode)
		{
			ArgInfo first;
			if (mArgsFromHashCode.TryGetValue(hashCode, out first))
			{
				// Returns the first instance registered under this hash code, even if a different
				// instance with the same hash is asked about.
				return first.Args;
			}

			return null;
		}
		#endregion IExecutionTracker Members		

		#region IExecutionHandler Members

		/// <summary>
		/// This method should be called by all event handlers
		/// that are registered with the designer.  It will invoke,
		/// each instance of <see cref="IConnectableEvent"/>,<see cref="IBeforeConnectableEvent"/>,
		/// and <see cref="IAfterConnectableEvent"/> based on the event args and 
		/// returns an <see cref="ExecutionInfo"/>.
		/// </summary>
		/// <param name="eventHandler">Event delegate to invoke.</param>
		/// <param name="sender">The sender triggering the event.</param>
		/// <param name="eventArgs">The event args to be provided in the notification.</param>
		/// <returns>A handle that can be used to monitor automation execution.</returns>
		public ExecutionInfo FireEvent(Delegate eventHandler, object sender, EventArgs eventArgs)
		{
			Diagnostic.TraceVerbose(
					RaltaRix.Diagnostics.TraceCategory.EXECUTION_TRACKER,
					"FireEvent ArgHashCode: " + eventArgs.GetHashCode().ToString());

			if (eventHandler == null)
			{
				throw new System.ArgumentNullException("eventHandler");
			}

			if (eventArgs == null)
			{
				throw new ArgumentNullException("eventArgs");
			}

			// EventArgs.Empty is one shared instance, and executions are keyed by the args
			// instance, so each firing gets its own EventArgs so that concurrent firings with
			// Empty do not share one tracking entry.
			if (eventArgs == EventArgs.Empty)
			{
				eventArgs = new EventArgs();
			}

			//
			// The list of delegates for wait handles and waitable events..
			//
			List<Delegate> okToInvoke = new List<Delegate>();

			//
			// Iterate the logging callbacks...
			//
			List<Delegate> invokeList = new List<Delegate>(eventHandler.GetInvocationList());
			// Walks the invocation list backwards, so direct handlers run and queued listeners are
			// collected in reverse subscription order.
			for (int idx = invokeList.Count - 1; idx >= 0; idx--)
			{
				Delegate delg = invokeList[idx];

				var conn = delg.Target as IBeforeRaiseEvent;

				if (conn != null)
				{
					if (conn.ShouldRaiseEvent(delg.Method, eventArgs))
					{
						foreach (var delg2 in conn.GetInvocationList(delg.Method.Name))
						{
							if (delg2.Target is IConnectableEvent || delg2.Target is IWaitForEvent)
							{
								okToInvoke.Add(delg2);
							}
							else
							{
								delg2.DynamicInvoke(new object[] { sender, eventArgs });
							}
						}
					}

					// The IBeforeRaiseEvent target itself is never invoked or queued. Only the
					// delegates it hands back can run.
					continue;
					
				}

				//
				// IConnectableEvents are inovked on a ThreadPool thread.
				//
				if (delg.Target is IConnectableEvent || delg.Target is IWaitForEvent)
				{
					okToInvoke.Add(delg);
					continue;
				}

				//
				// Invoke all other delegates directly.
				//
				delg.DynamicInvoke(new object[] { sender, eventArgs });
			}
  
			//
			// Create a handle so callers can track the execution state.
			//
			var executionInfo = new ExecutionInfo(eventArgs, Interlocked.Increment(ref mExecutionId), okToInvoke.Count);
			
			// With nothing queued, the info is returned but never tracked, so CancelExecution and
			// RegisterExecution cannot find it.
			if ( okToInvoke.Count == 0 )
			{
				return executionInfo;
			}

			lock (mExecutionInfoFromEventArgs)
			{			
				// Tracked before any work item is queued, so workers that call RegisterExecution
				// or EnterWait find the entry.
				mExecutionInfoFromEventArgs.Add(eventArgs, executionInfo);
			}

			foreach (Delegate delg in okToInvoke)
			{
				Diagnostic.TraceVerbose(
					RaltaRix.Diagnostics.TraceCategory.EXECUTION_TRACKER,
					string.Format("FireEvent() called for method: '{0}'.  Target: '{1}' Invocation Count: '{2}'",
						eventHandler.Method.Name, delg.Target, invokeList.Count));

				//
				// Execute on worker thread.
				//
				ThreadPool.QueueUserWorkItem(InvokeDelegateProc, new InvokeInfo(delg, sender, eventArgs));
			}

			return executionInfo;
		}

		/// <summary>
		/// Checks the event handler to determine if any listener
		/// will raise the event for the given event args.
		/// </summary>
		/// <param name="eventHandler"></param>
		/// <param name="eventArgs"></param>
		/// <returns></returns>
		public bool HasListeners(Delegate eventHandler, EventArgs eventArgs)
		{
			if (eventHandler == null)
			{
				throw new ArgumentNullException("eventHandler");
			}

			//
			// Iterate the logging callbacks...
			//
			var invokeList = new List<Delegate>(eventHandler.GetInvocationList());
			// Only IBeforeRaiseEvent targets count here. Plain delegates that FireEvent would
			// invoke directly do not make this return true.
			for (int idx = 0; idx < invokeList.Count; idx++)
			{
				Delegate delg = invokeList[idx];
				var conn = delg.Target as IBeforeRaiseEvent;
				if (conn != null && conn.ShouldRaiseEvent(delg.Method, eventArgs))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Cancels the execution with the given ID.
		/// </summary>
		/// <param name="executionId">ExecutionId provided by the FireEvent call.</param>
		public void CancelExecution(int executionId)
		{
			lock (mExecutionInfoFromEventArgs)
			{
				ExecutionInfo executionInfo = null;
				// Executions are keyed by args, not id, so cancelling takes a linear scan. An
				// unknown or finished id is ignored.
				foreach (var info in mExecutionInfoFromEventArgs.Values)
				{
					if (info.Id == executionId)
					{
						executionInfo = info;
						break;
					}
				}

				if (executionInfo == null)
				{
					return;
				}

				lock (executionInfo)
				{
					// Canceled is set even when no wait is active, so IsExecutionCanceled reports
					// it later.
					executionInfo.Canceled = true;
					if (executionInfo.CancelableWait != null)
					{
						executionInfo.CancelableWait.CancelWait();
						// Cleared so that a second cancel does not call CancelWait again on the
						// same wait.
						executionInfo.CancelableWait = null;
					}
				}
			}
		}

		/// <summary>
		/// Informs the execution tracker that a cancelable wait
		/// has been entered.  This can be used by the host to notify
		/// the automation of a request to cancel the execution.
		/// </summary>
		/// <param name="cancelableWait"></param>
		public void EnterWait(ICancelableWait cancelableWait)
		{
			if (cancelableWait == null)
			{
				throw new ArgumentNullException("cancelableWait");
			}

			ExecutionEventArgs executionContext = GetExecutionContext(Thread.CurrentThread.ManagedThreadId);
			if (executionContext == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
					string.Format(
					"ExecutionTracker.EnterWait() - Unable to find ExecutionContext for ThreadID: {0}. Not in activity execution.",
					Thread.CurrentThread.ManagedThreadId));

				return;
			}

			ExecutionInfo executionInfo = GetExecutionInfo(executionContext);
			if (executionInfo == null)
			{
				Diagnostic.TraceWarning(TraceCategory.EXECUTION_TRACKER,
					"ExecutionTracker.EnterWait() - Unable to find ExecutionInfo for ExecutionArgs: " + executionContext.SessionId.ToString());
				return;
			}

			// One slot per execution. A wait entered from another session of the same execution
			// replaces this one.
			executionInfo.CancelableWait = cancelableWait;
		}

		/// <summary>
		/// <see cref="EnterWait"/>
		/// </summary>
		public void ExitWait()
		{
			ExecutionEventArgs executionContext = GetExecutionContext(Thread.CurrentThread.ManagedThreadId);
			if (executionContext == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.EXECUTION_TRACKER,
					string.Format(
					"ExecutionTracker.ExitWait() - Unable to find ExecutionContext for ThreadID: {0}. Not in activity execution.",
					Thread.CurrentThread.ManagedThreadId));
				return;
			}

			ExecutionInfo executionInfo = GetExecutionInfo(executionContext);
			if (executionInfo == null)
			{
				Diagnostic.TraceWarning(TraceCategory.EXECUTION_TRACKER,
					"ExecutionTracker.ExitWait() - Unable to find ExecutionInfo for ExecutionArgs: " + executionContext.SessionId.ToString());
				return;
			}

			executionInfo.CancelableWait = null;
		}

		/// <summary>
		/// Determines if the execution associated with the indicated execution
		/// args has been canceled.
		/// </summary>
		/// <param name="executionEventArgs">execution event args generated as a result of FireEvent invocation.</param>
		/// <returns></returns>
		public bool IsExecutionCanceled(ExecutionEventArgs executionEventArgs)
		{
			if (executionEventArgs == null)
			{
				throw new ArgumentNullException("executionEventArgs");
			}

			//
			// The inner most args will be null when we call this method on
			// a stack root.  This occurs as a result of the normal init of
			// automation execution.
			//
			if (executionEventArgs.InnerMostArgs == null)
			{
				return false;
			}

			//
			// May be null in the case where the automation has been executed
			// from code rather than a delegate invocation.
			//
			if (executionEventArgs.InnerMostArgs.InitiatingEventArgs == null)
			{
				return false;
			}

			ExecutionInfo executionInfo = GetExecutionInfo(executionEventArgs);
			if (executionInfo == null)
			{
				return false;
			}

			return executionInfo.Canceled;
		}
		#endregion

		/// <summary>
		/// Returns the host from the call stack, always scanning from
		/// innermost to outermost.
		/// </summary>
		/// <param name="executionArgs">Tracks the call stack.</param>
		/// <param name="connectableHostId">Identity of the host to search for.</param>
		/// <returns>The host, or null if not on the call stack.</returns>
		public IConnectableHost GetHostFromCallStack(ExecutionEventArgs executionArgs, RaltaRix.Design.ComponentIdentity connectableHostId)
		{
			if ( executionArgs == null )
			{
				throw new System.ArgumentNullException("executionArgs");
			}

			if ( RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(connectableHostId))
			{
				throw new System.ArgumentNullException("connectableHostId");
			}

			// Checked first so that a host missing from the stack gives null rather than a
			// GetLocal lookup.
			if ( !executionArgs.LocalStack.ExistsOnStack(connectableHostId))
			{
				return null;
			}

			return executionArgs.LocalStack.GetLocal(connectableHostId) as IConnectableHost;
		}

		/// <summary>
		/// <see cref="IExecutionTracker.RegisterExecution"/>
		/// </summary>
		public void RegisterExecution(EventArgs eventArgs, Guid sessionId)
		{
			lock (mExecutionInfoFromEventArgs)
			{
				ExecutionInfo executionInfo = GetExecutionInfo(eventArgs);
				if (executionInfo == null)
				{
					return;
				}

				lock (executionInfo)
				{
					// The first session resets the handle. It is set again in
					// SendSessionCompletedProc once AllSessionsCompleted holds.
					if (executionInfo.SessionIds.Count == 0)
					{
						executionInfo.WaitHandle.Reset();
					}

					executionInfo.SessionIds.Add(sessionId);
				}
			}
		}

		/// <summary>
		/// <see cref="IExecutionTracker.WaitForExecution"/>
		/// </summary>
		public bool WaitForExecution(bool stopping, int timeout)
		{
			if (stopping)
			{
				// IsStopping is static, so it applies to every instance, and nothing in this class
				// sets it back to false.
				IsStopping = true;
			}

			// Returns true only when all executions completed (index 0); a timeout or
			// StopWaitingForExecution gives false. WaitAny reports the lowest signaled index, so
			// completion wins if both handles are set.
			return WaitHandle.WaitAny(new WaitHandle[] { mAllExecutionCompleteWaitHandle, mStopWaitingHandle }, timeout) == 0;
		}

		/// <summary>
		/// <see cref="IExecutionTracker.IsStopping"/>
		/// </summary>
		public static bool IsStopping
		{
			get;
			private set;
		}

		/// <summary>
		/// <see cref="IExecutionTracker.StopWaitingForExecution"/>
		/// </summary>
		public void StopWaitingForExecution()
		{
			// An AutoResetEvent releases a single waiter; if nobody is waiting it stays set, and
			// the next WaitForExecution returns false at once.
			mStopWaitingHandle.Set();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!mDisposed)
			{
				if (disposing)
				{
					mAllExecutionCompleteWaitHandle.Close();
				}
			}

			mDisposed = true;
		}
		#endregion
	}
}
