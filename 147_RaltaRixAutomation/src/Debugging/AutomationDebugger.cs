/*
 * Pauses running automations at their links for the studio debugger and lets the user resume or
 * step them. Each automation thread calls the public Interrupt, which starts a dedicated task
 * running InterruptProc and then waits for it. That task calls the protected Interrupt, which
 * keeps a stack of event links for each thread, takes a one-slot semaphore so that only one thread
 * is inside at a time, and decides whether to stop. The decision uses a forced break, breakpoints,
 * a run-to target or the step mode, and a stopped link then blocks on a shared event until a
 * command or a detach sets it. Unwind and the blocking-wait pair pop the stacks and pass the
 * semaphore on when the stepping thread leaves a frame or blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Torrovio.Shared;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using System.Threading.Tasks;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation.Debugging
{
	/// <summary>
	/// Registered as a singleton, so every automation thread in the studio shares this one instance
	/// and its state.
	/// </summary>
	[global::Torrovio.RaltaRix.Service(typeof(IAutomationDebugger), global::Torrovio.RaltaRix.ServiceType.Singleton, global::Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class AutomationDebugger : IAutomationDebugger, IDebuggerCore, IInterruptService, IDisposable
	{

		public event EventHandler<DebugLinkEventArgs> LinkStopped;
		public event EventHandler<DebugLinkEventArgs> LinkContinued;
		public event EventHandler<ThreadEventArgs> ContextExited;
		public event EventHandler<ThreadEventArgs> ContextEntered;
		public event EventHandler<DebugStatusEventArgs> StatusChanged;
		public event EventHandler<ThreadEventArgs> ThreadStarted;
		public event EventHandler<ThreadEventArgs> ThreadExited;
		public event EventHandler Paused;
		public event EventHandler Resumed;
		public event EventHandler Attached;
		public event EventHandler Detached;
		public event EventHandler EditingEnabledChanged;
		public event EventHandler ExecutionStarted;
		public event EventHandler ExecutionCompleted;

		private const int WAIT_DURATION = 250;
		private const int DEFAULT_EVAL_TIMEOUT = 250;

		/// <summary>
		/// Maps a managed thread id to that thread's stack of links. The map is also the lock
		/// object for every access to it, and a non-empty map means automations are executing.
		/// </summary>
		private readonly Dictionary<int, ThreadInfo> mThreadInfoFromID = new Dictionary<int, ThreadInfo>();
		/// <summary>
		/// Set by Resume, the step commands and detach to release the link paused in the protected
		/// Interrupt. Being auto-reset, each Set frees a single waiter.
		/// </summary>
		private readonly AutoResetEvent mInterruptEvent = new AutoResetEvent(false);
		private readonly IBreakpointService mBreakpointService;
		private readonly IRunToInterruptService mRunToBreakpointManager;
		private readonly ILogger mLogger;
		private readonly ISafeEventInvokerService mSafeEventInvokerService;
		/// <summary>
		/// Set by Pause so that the next link to get past the semaphore stops whatever its
		/// breakpoints say. It is cleared once that link has paused.
		/// </summary>
		private bool mForceBreak;
		private StepMode mStepMode;
		/// <summary>
		/// The thread that keeps the semaphore from one interrupt to the next while stepping, or -1
		/// when no thread does. The protected Interrupt releases the semaphore on exit only when
		/// this is -1.
		/// </summary>
		private int mStepThreadId = -1;
		/// <summary>
		/// Call-stack depth of the paused thread when the step began. StepOut stops only at this
		/// depth or shallower, and Unwind passes the semaphore on once the stepping thread drops
		/// below it.
		/// </summary>
		private int mStepStackFrameCount;
		/// <summary>
		/// Automation of the paused link when the step began. Step stops only at event links of
		/// this automation or of the calling one below.
		/// </summary>
		private ComponentIdentity mStepAutomationId = ComponentIdentity.Empty;
		/// <summary>
		/// Next distinct automation below the paused link, as found by GetCallingAutomationId. It
		/// is Empty when there is none.
		/// </summary>
		private ComponentIdentity mStepCallingAutomationId = ComponentIdentity.Empty;
		/// <summary>
		/// Has a count of 1 with a maximum of 1. It is created on Attach and released and dropped
		/// on detach.
		/// </summary>
		private Semaphore mSemaphore;
		private bool mEditingEnabled;



		public AutomationDebugger(IBreakpointService breakpointService, IRunToInterruptService runToBreakpointManager, ILogger logger, ISafeEventInvokerService safeEventInvokerService)
		{
			mBreakpointService = breakpointService;
			mRunToBreakpointManager = runToBreakpointManager;
			mLogger = logger;
			mSafeEventInvokerService = safeEventInvokerService;
			// This cap applies to the whole process. Every link stopped in Interrupt holds one
			// dedicated thread, not a pool thread, for as long as it stays paused.
			System.Threading.ThreadPool.SetMaxThreads(50, 50);

		}

		#region IAutomationDebugger implementation

		#region Properties



		public bool IsAttached { get; private set; }

		public bool IsPaused { get; private set; }

		/// <summary>
		/// True from a thread's first interrupt until the Unwind that empties its stack, for any
		/// thread.
		/// </summary>
		public bool IsExecuting
		{
			get
			{
				bool result;
				lock (mThreadInfoFromID)
				{
					result = mThreadInfoFromID.Count > 0;
				}
				return result;
			}
		}

		/// <summary>
		/// Reports false whenever the debugger is detached, even if the flag is still set.
		/// </summary>
		public bool EditingEnabled
		{
			get
			{
				if (!IsAttached)
					return false;
				else
					return mEditingEnabled;
			}
		}

		public DebugStatus Status { get; private set; }

		public int PausedArgsHashCode { get; private set; }

		public LinkInfo PausedLink { get; private set; }

		/// <summary>
		/// Stays at -1 until the first stop, so that first stop raises ContextExited with -1.
		/// </summary>
		public int PausedThreadId { get; private set; } = -1;

		public bool StepBackSupported
		{
			get
			{
				return false;
			}
		}

		#endregion Properties

		#region Methods

		private void DisconnectLinks()
		{
		}

		private void ApplyChanges()
		{
		}

		/// <summary>
		/// Raises ThreadExited even when the id was not tracked, and raises ExecutionCompleted once
		/// the last thread is gone. Both handlers run while the map's lock is held.
		/// </summary>
		private void RemoveThreadInfo(int threadId)
		{
			lock (mThreadInfoFromID)
			{
				if (mThreadInfoFromID.ContainsKey(threadId))
					mThreadInfoFromID.Remove(threadId);

				OnThreadExited(threadId);

				if (mThreadInfoFromID.Count == 0)
					OnExecutionCompleted();
			}
		}

		/// <summary>
		/// With createIfNeeded false, an untracked id gives null. With true, a new entry is added
		/// and ThreadStarted is raised, plus ExecutionStarted when it is the first tracked thread,
		/// all under the lock.
		/// </summary>
		private ThreadInfo GetThreadInfo(int threadId, bool createIfNeeded)
		{
			lock (mThreadInfoFromID)
			{
				if (mThreadInfoFromID.ContainsKey(threadId))
					return mThreadInfoFromID[threadId];
				else if (!createIfNeeded)
					return null;

				ThreadInfo threadInfo = new ThreadInfo(threadId);
				mThreadInfoFromID[threadId] = threadInfo;

				OnThreadStarted(threadId);

				if (mThreadInfoFromID.Count == 1)
					OnExecutionStarted();

				return threadInfo;
			}
		}

		/// <summary>
		/// IsAttached is cleared before the event is set, so the released Interrupt sees the detach
		/// and returns. The semaphore is released and dropped here and a new one is created on Attach.
		/// </summary>
		private void PerformDetach()
		{
			IsAttached = false;
			mInterruptEvent.Set();
			mStepMode = StepMode.None;
			mStepThreadId = -1;
			mStepStackFrameCount = 0;
			mStepAutomationId = ComponentIdentity.Empty;
			lock (mThreadInfoFromID)
			{
				// The map is emptied without ThreadExited or ExecutionCompleted being raised.
				mThreadInfoFromID.Clear();
			}
			if (mSemaphore != null)
			{
				try
				{
					// Release throws SemaphoreFullException when no thread holds the semaphore,
					// and that case is ignored.
					mSemaphore.Release();
				}
				catch (SemaphoreFullException)
				{
				}
				mSemaphore = null;
			}
		}

		/// <summary>
		/// Records where a step starts: the calling automation, the stack depth, the automation of
		/// the paused link, and the paused thread as the stepping thread. That thread then keeps
		/// the semaphore it holds. It only finds a calling automation while paused, because
		/// GetCallStack is empty otherwise.
		/// </summary>
		private void SetStepInfo(out ComponentIdentity callingAutomationId)
		{
			callingAutomationId = GetCallingAutomationId(PausedThreadId, out mStepStackFrameCount);
			mStepCallingAutomationId = callingAutomationId;
			mStepAutomationId = PausedLink.AutomationId;
			mStepThreadId = PausedThreadId;
		}

		/// <summary>
		/// Returns a copy in pop order, so index 0 is the innermost link. It is empty when nothing
		/// is paused or the thread is untracked.
		/// </summary>
		public LinkInfo[] GetCallStack(int threadId)
		{
			if (!IsPaused)
				return new LinkInfo[0];

			ThreadInfo threadInfo = GetThreadInfo(threadId, false);
			if (threadInfo == null)
				return new LinkInfo[0];

			LinkInfo[] result = new LinkInfo[threadInfo.CallStack.Count];
			threadInfo.CallStack.CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Returns a snapshot, so callers can enumerate it without holding the lock.
		/// </summary>
		public IEnumerable<int> GetActiveThreads()
		{
			lock (mThreadInfoFromID)
				return new List<int>(mThreadInfoFromID.Keys);
		}

		#endregion Methods

		#region Commands



		/// <summary>
		/// Answering No leaves everything paused and unchanged. Otherwise the step state is cleared
		/// so the released link runs freely, and EditingEnabledChanged is raised only after the
		/// link has been released.
		/// </summary>
		public void Resume()
		{
			bool isAutomationDebuggerStateChanged = false;
			if (EditingEnabled)
			{
				String message = "Continuing after making modifications will cause automations to reload.  Do you wish to continue?";
				DialogResult result = MessageBox.Show(message, "AutomationDebugger", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result == DialogResult.No)
					return;
				ApplyChanges();
				mEditingEnabled = false;
				isAutomationDebuggerStateChanged = true;
			}

			if (IsPaused)
			{
				IsPaused = false;
				mStepMode = StepMode.None;
				mStepThreadId = -1;
				mInterruptEvent.Set();
			}

			if (isAutomationDebuggerStateChanged)
				OnEditingEnabledChanged();
		}

		/// <summary>
		/// The released thread stops next at an event link of the stepped automation or of its
		/// caller, and it keeps the semaphore in between.
		/// </summary>
		public void Step()
		{
			if (IsPaused)
			{
				ComponentIdentity callingId;
				SetStepInfo(out callingId);
				mStepMode = StepMode.Step;
				mInterruptEvent.Set();
			}
		}

		public void StepBack()
		{
			// No longer support Step back because the debugger does not provide the needed support.
			throw new NotImplementedException();
		}

		/// <summary>
		/// IsPaused and the Paused event change at once, before any link has actually stopped. The
		/// next link to get past the semaphore then stops because of mForceBreak.
		/// </summary>
		public void Pause()
		{
			if (IsPaused)
				return;

			mForceBreak = true;
			IsPaused = true;
			OnPaused();
		}

		public void Attach()
		{
			if (!IsAttached)
			{
				// Reset drops a Set left over from an earlier session, so the first stop after
				// attaching really waits.
				mInterruptEvent.Reset();
				mSemaphore = new Semaphore(1, 1);
				IsAttached = true;
				OnAttached();
			}
		}

		public void Detach()
		{
			if (IsAttached)
			{
				PerformDetach();
				OnDetached();
			}
		}

		/// <summary>
		/// Stops at the very next link of any automation. If the link being left was interrupted
		/// with restrictStepInto, the protected Interrupt downgrades the mode to Step.
		/// </summary>
		public void StepInto()
		{
			if (IsPaused)
			{
				ComponentIdentity callingId;
				SetStepInfo(out callingId);
				mStepMode = StepMode.StepInto;
				mInterruptEvent.Set();
			}
		}

		/// <summary>
		/// From an event link with no distinct caller, the mode becomes None and execution runs on.
		/// With a caller, for example a stack of A, A, B, the thread stops at B's next event link
		/// at depth 3 or less. From a non-event link it acts like Step.
		/// </summary>
		public void StepOut()
		{
			if (IsPaused)
			{
				if (PausedLink.IsEventLink)
				{
					ComponentIdentity callingId;
					SetStepInfo(out callingId);
					// We don't need to step out of a step member automation - we need to run to the top
					// most root.  Step member and branch control automations are hooked up some what differently.
					// They are callbackless since we need to step back into branch/member automation
					// execution when the automation finishes processing. 
					// Step Out is often requested in these two cases when the user really
					// wants to find out what the result value was.
					// In these cases, what we really want to do is run to the outer most root.
					if (callingId == ComponentIdentity.Empty)
						mStepMode = StepMode.None;
					else
						mStepMode = StepMode.StepOut;
				}
				else
					mStepMode = StepMode.Step;
				mInterruptEvent.Set();
			}
		}

		/// <summary>
		/// Only allowed while attached and with nothing executing. After the user confirms, it
		/// pauses and turns editing on, and Resume turns editing off after its own prompt.
		/// </summary>
		public void EnableEditing()
		{
			if (!IsAttached)
				return;

			lock (mThreadInfoFromID)
			{
				if (mThreadInfoFromID.Count > 0)
					return;
			}

			DialogResult result = MessageBox.Show("Modifying automations while a project is running requires the loaded automations to be suspended." + Environment.NewLine +
				Environment.NewLine + "Do you wish to continue?", BrandingResourceManager.GetStudioName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (result != DialogResult.Yes)
				return;

			DisconnectLinks();
			Pause();
			mEditingEnabled = true;
			OnEditingEnabledChanged();
		}

		public EvalResult Evaluate(ComponentIdentity connectableHostId, String propertyName, int executionArgsHashCode)
		{
			return null;
		}

		public bool Modify(ComponentIdentity connectableHostId, String propertyName, Object value, int executionArgsHashCode)
		{
			// No Support
			throw new NotImplementedException();
		}

		#endregion Commands

		#region IInterruptService Members

		/// <summary>
		/// Treats the id as the link part id of an event link with a zero args hash, not a first
		/// link, and with no step-into restriction.
		/// </summary>
		public void Interrupt(IInterruptable interruptible, int executionId)
		{
			Interrupt(interruptible, executionId, true, 0, false, false);
		}

		public void Interrupt(IInterruptable interruptible, int linkPartId, bool isEventLink, int executionArgsHashCode, bool isFirstLink, bool restrictStepInto)
		{
			if (interruptible == null)
				throw new ArgumentNullException("interruptible");

			// ThreadId is read here on the automation thread. InterruptProc runs on another thread
			// that has a different id.
			InterruptInfo info = new InterruptInfo()
			{
				Interruptible = interruptible,
				LinkPartId = linkPartId,
				ThreadId = Thread.CurrentThread.ManagedThreadId,
				ArgsHashCode = executionArgsHashCode,
				IsFirstLink = isFirstLink,
				IsEventLink = isEventLink,
				RestrictStepInto = restrictStepInto,
				WaitEvent = new AutoResetEvent(false)
			};

			// Interrupts on the same interruptible run one at a time. IsInterrupted stays true
			// until the task has finished and set WaitEvent.
			lock (interruptible)
			{
				interruptible.IsInterrupted = true;
				try
				{
					Task.Factory.StartNew(() => InterruptProc(info), TaskCreationOptions.LongRunning);
					// The automation thread blocks here until InterruptProc sets WaitEvent, and
					// IsInterrupted stays true for that whole time.
					ThreadHelper.WaitWithoutUIBlock(info.WaitEvent);
				}
				finally
				{
					interruptible.IsInterrupted = false;
				}
			}
		}


		/// <summary>
		/// Carries the arguments of one interrupt to the task thread, together with the event that
		/// releases the waiting automation thread.
		/// </summary>
		private class InterruptInfo
		{
			public IInterruptable Interruptible { get; set; }
			public int LinkPartId { get; set; }
			public bool IsEventLink { get; set; }
			public int ThreadId { get; set; }
			public int ArgsHashCode { get; set; }
			public bool IsFirstLink { get; set; }
			public bool RestrictStepInto { get; set; }
			public AutoResetEvent WaitEvent { get; set; }
		}

		/// <summary>
		/// Called as each event link finishes. That link must be on top of its thread's stack, or
		/// an ApplicationException is thrown. Nothing happens when the debugger is detached or the
		/// thread is untracked.
		/// </summary>
		public void Unwind(ComponentIdentity automationId, int linkPartId, int threadId)
		{
			if (!IsAttached)
				return;

			ThreadInfo threadInfo = GetThreadInfo(threadId, false);
			if (threadInfo != null)
			{
				if (threadInfo.CallStack.Count == 0)
					throw new ApplicationException("Unwind called, but callstack is empty for ThreadId: " + threadId.ToString());

				LinkInfo linkInfo = threadInfo.CallStack.Peek();

				if (linkInfo.AutomationId != automationId || linkInfo.PartId != linkPartId)
				{
					string msg = "Unwind was called for AutomationId: {0} LinkPartID: {1}, but AutomationId: {2} LinkPartID: {3} tops the stack.";
					throw new ApplicationException(String.Format(msg, automationId, linkPartId, linkInfo.AutomationId, linkInfo.PartId));
				}

				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Popping thread off stack.  AutomationId='{0}' ThreadId='{1}', LinkId='{2}'", automationId, threadId, linkPartId));
				threadInfo.CallStack.Pop();

				if (threadInfo.CallStack.Count > 0)
				{
					// The stepping thread has returned below the depth where its step began, so it
					// gives up the semaphore and stops counting as the stepping thread. For
					// example, a step begun at depth 3 releases the semaphore when this pop leaves
					// depth 2.
					if ((threadId == mStepThreadId) && (threadInfo.CallStack.Count < mStepStackFrameCount))
					{
						mStepThreadId = -1;
						Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Unwind() Releasing Semaphore before thread change - AutxID: {0} PartId: {1} ThreadID: {2}", automationId, linkPartId, threadId));
						mSemaphore.Release();
					}

				}
				else if (threadInfo.CallStack.Count == 0)
				{
					// The thread finished its outermost link. A stepping thread passes the
					// semaphore on, and dropping the entry may raise ExecutionCompleted.
					if (threadId == mStepThreadId)
					{
						mStepThreadId = -1;
						Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Unwind() Releasing Semaphore - AutxID: {0} PartId: {1} ThreadID: {2}", automationId, linkPartId, threadId));
						mSemaphore.Release();
					}
					Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("No more links.  Removing ThreadInfo.  AutomationId='{0}' ThreadId='{1}', LinkId='{2}'", automationId, threadId, linkPartId));
					RemoveThreadInfo(threadId);
				}
			}
		}

		/// <summary>
		/// The stepping thread is about to block, so it releases the semaphore so that other
		/// threads are not held behind it. Errors are traced because a detach may have left the
		/// semaphore full.
		/// </summary>
		public void EnterBlockingWait(int threadId)
		{
			if (!IsAttached)
				return;

			if (threadId != mStepThreadId)
				return;

			mStepThreadId = -1;
			Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"EnterBlockingWait() Releasing Semaphore - ThreadID: {threadId}");
			try
			{
				if (mSemaphore != null)
				{
					mSemaphore.Release();
				}
			}
			catch (Exception ex)
			{
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, "EnterBlockingWait() release: " + ex.Message);
			}
		}

		/// <summary>
		/// Reverses EnterBlockingWait. While stepping is active, a thread other than the stepping
		/// one waits here for the semaphore. If the debugger is still attached and stepping, that
		/// thread then becomes the stepping thread, so its next interrupts skip the wait. An error
		/// on acquiring is traced and ends the call.
		/// </summary>
		public void ExitBlockingWait(int threadId)
		{
			if (!IsAttached)
				return;

			if ((mStepMode == StepMode.None) || (mStepThreadId == threadId))
				return;

			Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"ExitBlockingWait() Try Acquiring Semaphore - ThreadID: {threadId}");
			try
			{
				if (mSemaphore != null)
				{
					mSemaphore.WaitOne();
				}
			}
			catch (Exception ex)
			{
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, "ExitBlockingWait() acquire: " + ex.Message);
				return;
			}
			if (IsAttached && (mStepMode != StepMode.None))
			{
				mStepThreadId = threadId;
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"ExitBlockingWait() Reacquired Semaphore - ThreadID: {threadId}");
			}

		}

		#endregion

		/// <summary>
		/// Runs on the task thread for every link. The order is: track the link, take the
		/// semaphore, decide whether to stop, stop and wait, then release or keep the semaphore.
		/// </summary>
		protected void Interrupt(ComponentIdentity automationId, int linkPartId, bool isEventLink, int threadId, int executionArgsHashCode, bool isFirstLink, bool restrictStepInto)
		{
			if (!IsAttached)
				return;

			Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Interrupt() - AutxID: {automationId} PartId: {linkPartId} ThreadID: {threadId}");
			LinkInfo thisLinkInfo = new LinkInfo(automationId, isEventLink, linkPartId, executionArgsHashCode);

			// A first link that arrives while no thread is tracked starts a new run, so a step
			// mode left over from the previous run is dropped.
			if (isFirstLink && mStepMode != StepMode.None && mThreadInfoFromID.Count == 0)
				mStepMode = StepMode.None;

			// Only event links are pushed, and Unwind pops them. Other links can stop without
			// changing the stack.
			ThreadInfo threadInfo = GetThreadInfo(threadId, true);
			if (isEventLink)
			{
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Pushing link onto stack.  AutomationId='{automationId}' ThreadId='{threadId}', LinkId='{linkPartId}'");
				threadInfo.CallStack.Push(thisLinkInfo);
			}

			// The local copy keeps the instance that was acquired, so the finally block releases
			// that one even after a detach has set the field to null.
			Semaphore semaphore = mSemaphore;
			// A stepping thread already holds the semaphore from its previous interrupt, so
			// waiting again would deadlock it.
			if (mStepThreadId != threadId)
			{
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Interrupt() Try Acquiring Semaphore - AutxID: {0} PartId: {1} ThreadID: {2}", automationId, linkPartId, threadId));
				semaphore.WaitOne();
			}
			try
			{
				Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Interrupt() Entered Semaphore - AutxID: {automationId} PartId: {linkPartId} ThreadID: {threadId} StepMode: {mStepMode}");

				// A detach that happened while this thread waited for the semaphore ends the call
				// here, and the finally block releases the semaphore.
				if (!IsAttached)
					return;

				BreakpointInfo breakpointInfo = mBreakpointService.GetBreakpoint(automationId, linkPartId);
				if (breakpointInfo != null)
					Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Interrupt() Link HAS Breakpoint - AutxID: {automationId} PartId: {linkPartId} ThreadID: {threadId} Enabled: {breakpointInfo.Enabled}");
				else
					Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Interrupt() Link HAS NO Breakpoint - AutxID: {automationId} PartId: {linkPartId} ThreadID: {threadId}");


				// A forced break or an enabled breakpoint always stops. Otherwise a matching
				// run-to target stops with no breakpoint reported. Otherwise the step mode
				// decides, and StepInto stops at any link.
				if (!mForceBreak)
				{
					if ((breakpointInfo == null) || (!breakpointInfo.Enabled))
					{
						if (mRunToBreakpointManager.ShouldInterrupt(automationId, linkPartId))
						{
							mRunToBreakpointManager.Clear();
							breakpointInfo = null;
						}
						else
						{
							if (mStepMode == StepMode.None)
							{
								// Forgetting the stepping thread makes the finally block release
								// the semaphore, so other threads can run.
								mStepThreadId = -1;
								return;
							}
							else if (mStepMode == StepMode.Step)
							{
								// Links skipped under Step leave mStepThreadId unchanged, so the
								// stepping thread keeps the semaphore and other threads stay
								// blocked.
								if (!isEventLink || ((automationId != mStepAutomationId) && (automationId != mStepCallingAutomationId)))
									return;
							}
							else if (mStepMode == StepMode.StepOut)
							{
								// Stops only at an event link of the calling automation, on the
								// stepping thread, no deeper than where the step began. With a
								// step begun at depth 3, the caller's link at depth 4 passes and
								// one at depth 3 stops.
								if (!isEventLink ||
									(automationId != mStepCallingAutomationId) ||
									threadId != mStepThreadId ||
									(threadInfo.CallStack.Count > mStepStackFrameCount)
									)
									return;
							}
						}
					}
				}

				int oldPausedThreadId = PausedThreadId;
				IsPaused = true;
				PausedLink = thisLinkInfo;
				PausedThreadId = threadId;
				PausedArgsHashCode = executionArgsHashCode;

				// On the first stop the old id is -1, so ContextExited(-1) is raised and then
				// ContextEntered. Later stops on the same thread raise neither event.
				if (oldPausedThreadId != PausedThreadId)
				{
					OnContextExited(oldPausedThreadId);
					OnContextEntered(threadId);
				}

				// OnPaused sets the same status again, and OnStatusChanged ignores that.
				OnStatusChanged(DebugStatus.Paused);
				OnLinkStopped(automationId, linkPartId, threadId, mStepMode, breakpointInfo, executionArgsHashCode);
				OnPaused();

				mForceBreak = false;
				// Blocks here, still holding the semaphore, until a command or a detach sets the
				// event.
				mInterruptEvent.WaitOne();

				if (!IsAttached)
					return;

				// We do not want to remain in Step into mode when Break on Entry is active
				if (mStepMode == StepMode.StepInto && restrictStepInto)
					mStepMode = StepMode.Step;

				IsPaused = false;

				if (!IsAttached)
					return;

				// After a step command this thread becomes the stepping thread, so the finally
				// block keeps the semaphore. After Resume, mStepThreadId is already -1, so the
				// semaphore is released.
				if (mStepMode != StepMode.None)
					mStepThreadId = threadId;
				OnResumed();
				OnLinkContinued(automationId, linkPartId, threadId, mStepMode, breakpointInfo, executionArgsHashCode);
			}
			finally
			{
				if (IsAttached)
				{
					// Only a thread that is not stepping gives the semaphore up here. A stepping
					// thread carries it into its next interrupt.
					if (mStepThreadId == -1)
					{
						Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Interrupt() Releasing Semaphore - AutxID: {0} PartId: {1} ThreadID: {2}", automationId, linkPartId, threadId));
						semaphore?.Release();
					}
					else
						Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, string.Format("Leaving Interrupt() but not releasing Semaphore - AutxID: {0} PartId: {1} ThreadID: {2}", automationId, linkPartId, threadId));
				}
				else
				{
					Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, $"Interrupt() AutomationDebugger is detached, try release Semaphore");
					// After a detach the semaphore may already be at its maximum count of 1,
					// so the release can throw. The error is only traced.
					try
					{
						semaphore?.Release();
					}
					catch (Exception ex)
					{
						Diagnostic.TraceInfo(TraceCategory.DEBUGGER, "Releasing semaphore at completion of Interrupt: " + ex.Message);
					};
				}

			}
		}

		/// <summary>
		/// Reads the paused stack from the innermost link outward and returns the first automation
		/// that differs from the innermost one, with the depth in stackFrameCount. A stack of A, A,
		/// B, C gives B and 4. A stack of A, A gives Empty and 2, and a thread that is not paused
		/// gives Empty and 0.
		/// </summary>
		protected ComponentIdentity GetCallingAutomationId(int threadId, out int stackFrameCount)
		{
			LinkInfo[] callStack = GetCallStack(threadId);
			stackFrameCount = callStack.Length;
			if (stackFrameCount <= 1)
				return ComponentIdentity.Empty;

			ComponentIdentity automationId = callStack[0].AutomationId;
			for (int x = 1; x < callStack.Length; x++)
			{
				if (!automationId.Equals(callStack[x].AutomationId))
					return callStack[x].AutomationId;
			}
			return ComponentIdentity.Empty;
		}

		/// <summary>
		/// One thread's stack of event links. The protected Interrupt pushes onto it and Unwind
		/// pops from it.
		/// </summary>
		private class ThreadInfo
		{

			public ThreadInfo(int threadId)
			{
				Id = threadId;
				CallStack = new Stack<LinkInfo>();
			}

			public int Id { get; }

			public Stack<LinkInfo> CallStack { get; }
		}
		#endregion

		#region Event Handlers

		protected void OnEditingEnabledChanged()
		{
			EditingEnabledChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnThreadStarted(int threadId)
		{
			ThreadStarted?.Invoke(this, new ThreadEventArgs(threadId));
		}

		protected void OnThreadExited(int threadId)
		{
			ThreadExited?.Invoke(this, new ThreadEventArgs(threadId));
		}

		protected void OnContextEntered(int threadId)
		{
			ContextEntered?.Invoke(this, new ThreadEventArgs(threadId));
		}

		protected void OnContextExited(int threadId)
		{
			ContextExited?.Invoke(this, new ThreadEventArgs(threadId));
		}

		protected void OnLinkStopped(ComponentIdentity automationId, int linkPartId, int threadId, StepMode stepMode, BreakpointInfo breakpoint, int executionArgsHashCode)
		{
			LinkStopped?.Invoke(this, new DebugLinkEventArgs(automationId, linkPartId, threadId, stepMode, breakpoint));
		}

		protected void OnLinkContinued(ComponentIdentity automationId, int linkPartId, int threadId, StepMode stepMode, BreakpointInfo breakpoint, int executionArgsHashCode)
		{
			LinkContinued?.Invoke(this, new DebugLinkEventArgs(automationId, linkPartId, threadId, stepMode, breakpoint));
		}

		/// <summary>
		/// Resumed is raised before the status becomes Running.
		/// </summary>
		protected void OnResumed()
		{
			Resumed?.Invoke(this, EventArgs.Empty);
			OnStatusChanged(DebugStatus.Running);
		}

		protected void OnAttached()
		{
			Attached?.Invoke(this, EventArgs.Empty);
			OnStatusChanged(DebugStatus.Running);
		}

		/// <summary>
		/// The run-to target is cleared first. Detached is raised through the safe invoker, so a
		/// failing handler is logged instead of being thrown here, and then the status becomes
		/// Stopped.
		/// </summary>
		protected void OnDetached()
		{
			mRunToBreakpointManager.Clear();

			mSafeEventInvokerService.Invoke(Detached, this, EventArgs.Empty,
				exception =>
				{
					mLogger.LogError<AutomationDebugger>(TraceCategory.DEBUGGER, exception, "Exception while propagating Debugger Detached event:");
				});

			OnStatusChanged(DebugStatus.Stopped);
		}

		protected void OnPaused()
		{
			Paused?.Invoke(this, EventArgs.Empty);
			OnStatusChanged(DebugStatus.Paused);
		}

		/// <summary>
		/// Raises StatusChanged only on a real change and passes both the old and the new value.
		/// </summary>
		protected void OnStatusChanged(DebugStatus newStatus)
		{
			if (newStatus == Status)
				return;
			DebugStatus oldStatus = Status;
			Status = newStatus;
			StatusChanged?.Invoke(this, new DebugStatusEventArgs(oldStatus, newStatus));
		}

		protected void OnExecutionStarted()
		{
			ExecutionStarted?.Invoke(this, EventArgs.Empty);
		}

		protected void OnExecutionCompleted()
		{
			ExecutionCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Stores the target and releases the paused link. The next link that the run-to service
		/// reports a match for stops in the protected Interrupt and clears the target.
		/// </summary>
		public void RunToLink(string automationId, int linkPartId)
		{
			mRunToBreakpointManager.SetLink(new ComponentIdentity(automationId), linkPartId);
			Resume();
		}

		/// <summary>
		/// Works like RunToLink, with the target given as an automation and a host block.
		/// </summary>
		public void RunToBlock(string automationId, string hostId)
		{
			mRunToBreakpointManager.SetBlock(new ComponentIdentity(automationId), new ComponentIdentity(hostId));
			Resume();
		}

		#endregion





		#region Implicit InterruptProc

		/// <summary>
		/// Disposed interruptibles are skipped. Any exception is traced and dropped, and WaitEvent
		/// is set in every case so the automation thread waiting in the public Interrupt goes on.
		/// </summary>
		private void InterruptProc(InterruptInfo info)
		{
			if (!info.Interruptible.IsDisposed)
				try
				{
					Interrupt(
						info.Interruptible.DesignComponentId, info.LinkPartId, info.IsEventLink, info.ThreadId, info.ArgsHashCode, info.IsFirstLink, info.RestrictStepInto
					);
				}
				catch
				{
					Diagnostic.TraceVerbose(TraceCategory.DEBUGGER, "Exception calling interrupting link.  Runtime may have been stopped while paused.");
				}
			info.WaitEvent.Set();
		}


		#endregion

		#region IDisposable Members

		/// <summary>
		/// Detaches without raising Detached or StatusChanged, unlike Detach.
		/// </summary>
		public void Dispose()
		{
			PerformDetach();
		}

		#endregion

	}
}
