/*
 * Wraps a background STA Thread with cooperative shutdown built on two manual-reset events. Start
 * runs InternalThreadStart, which marks the object running unless termination was already
 * requested, calls the overridable Run loop, and always signals the terminated event on exit. Stop
 * clears Running, which sets the terminate event that Run implementations wait on, then joins with
 * a timeout and throws if the thread does not finish. IsAlive and Join consult the terminated
 * event as well as the Thread itself. Close releases both events, after which those checks report
 * the thread as not alive.
 */
using System;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	/// BaseThread is a base class for all threads
	/// </summary>
	public class BaseThread
	{
		// Thread access.
		protected Thread mThread;

		// Threading delegate
		private ThreadStart mThreadStartDelegate;

		// Controls thread termination
		private ManualResetEvent mRequestTerminateEvent;

		// Indicates whether thread has terminated or not
		private ManualResetEvent mThreadTerminatedEvent;

		// Managed by Running property
		private bool mRunning;
		// 3 second timeout when stopping a thread.
		protected int mStopTimeout = 3000;

		/// <summary>
		/// Constructs a base thread.
		/// </summary>
		/// <param name="name">Name of thread</param>
		public BaseThread(string name)
		{
			mRequestTerminateEvent = new ManualResetEvent(false);
			mThreadTerminatedEvent = new ManualResetEvent(false);

			// Create a Thread, and a ThreadStart
			mThreadStartDelegate = InternalThreadStart;
			mThread = new Thread(mThreadStartDelegate);

			// Change to STA by default
			mThread.SetApartmentState( ApartmentState.STA );

			mThread.Name = name;
			// As a background thread, a running instance does not keep the process alive at exit.
			mThread.IsBackground = true;
		}

		/// <summary>
		/// BaseThread Destructor
		/// </summary>
		~BaseThread()
		{
			try
			{
				// Close sets both events before closing them, so anything still blocked on them is
				// released.
				Close();
			}
			catch(Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.THREADING, "Thread {0} failed to close events.");
				Diagnostic.PublishException(ex);
			}
		}

		/// <summary>
		/// Determines whether this instance and a specified object are the same
		/// type and represent the same value.
		/// </summary>
		/// <param name="obj">Another object to compare to</param>
		public override bool Equals(object obj)
		{
			// Compare to self, then to internal thread object.
			return ReferenceEquals(this, obj) || mThread.Equals(obj);
		}

		/// <summary>
		/// Returns the hashcode for the thread object. It uses the hashcode provided
		/// by the manged Thread object.
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes through the wrapped Thread, which keeps it consistent with Equals also
			// matching that Thread object.
			return mThread.GetHashCode();
		}

		public override string ToString()
		{
			return mThread.ToString();
		}

		/// <summary>
		/// Gets name for internal thread.
		/// </summary>
		public virtual string Name
		{
			get { return mThread.Name; }
		}

		/// <summary>
		/// Thread looping synchronization.  The derived Thread must check for Running to true to continue processing.
		/// </summary>
		protected bool Running
		{
			get 
			{
				lock(this)
				{
					return mRunning;
				}
			}
			set
			{ 
				
				// Monitor locks are re-entrant, so this setter can run from InternalThreadStart
				// while that method already holds lock(this).
				lock(this)
				{
					mRunning = value;
					// Only false has a side effect. Setting true never resets the terminate event,
					// so once termination is requested it stays signalled.
					if (mRunning == false)
					{
						DebugOut("BaseThread.Running set to false, about to set RequestTerminateEvent");
	
						// Signal that thread should terminate.
						if (!mRequestTerminateEvent.Set())
							throw new ThreadStateException(
								mThread.Name + " thread failed to set RequestTerminateEvent.");
					}
				}
			}
		}

		/// <summary>
		/// Access to terminate event wait handle.
		/// </summary>
		protected WaitHandle TerminateEvent
		{
			get { return mRequestTerminateEvent; }
		}

		/// <summary>
		/// Access to terminated wait handle.
		/// </summary>
		public WaitHandle TerminatedEvent
		{
			get { return mThreadTerminatedEvent; }
		}

		/// <summary>
		/// Indicates whether thread is a background thread or not.
		/// </summary>
		public bool IsBackground
		{
			get
			{		
				// Reads false when mThread is null, and the setter silently ignores that case.
				return (mThread != null && mThread.IsBackground);
			}
			set
			{
				if (mThread != null)
					mThread.IsBackground = value;
			}
		}

		/// <summary>
		/// Indicates whether thread is alive or not.
		/// </summary>
		public bool IsAlive
		{
			get
			{
				// After Close the event is null, so the thread is reported as not alive.
				if (mThreadTerminatedEvent == null) return false;
				bool terminateSignaled = mThreadTerminatedEvent.WaitOne(0,true);

				// InternalThreadStart sets the terminated event in its finally block just before
				// the thread exits. The short spin covers the gap until Thread.IsAlive turns
				// false.
				if (terminateSignaled) 
				{
					// Wait for the Thread Alive property to change before returning
					while(mThread.IsAlive)
					{
						Thread.Sleep(0);
					}
				}
				else
				{
					// The thread is dead but has not signalled termination. The finally block gets
					// up to 500 ms to set the event; otherwise this throws.
					if (mThread.IsAlive == false)
					{
						DebugOut("Thread is dead - waiting 1/2 second longer for terminated signal");
						
						// Thread is either aborted with an exception, or a poll operation caused thread termination.
						if (!mThreadTerminatedEvent.WaitOne(500, true))
							throw new ThreadStateException("Thread is dead, but terminated not signaled.");
					}
				}

				return mThread.IsAlive;
			}
		}

		/// <summary>
		/// Initial thread start method.
		/// </summary>
		private void InternalThreadStart()
		{
			try
			{
				DebugOut("BaseThread.InternalThreadStart - About to call Run");
 
				// Checking the terminate event first means a Running = false that arrives before
				// the thread gets here is not overwritten with true. Run's loop then exits at
				// once.
				lock(this)
				{
					if (!mRequestTerminateEvent.WaitOne(0, false))
						Running = true;
				}
				Run();

				DebugOut("BaseThread.InternalThreadStart - Run has exited");
			}
			catch (ThreadInterruptedException)
			{
				DebugOut("ThreadInterruptedException caught");
			}
			catch (ThreadAbortException)
			{
				DebugOut("ThreadAbortException caught");
			}
			catch(Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
			finally
			{
				DebugOut("BaseThread.InternalThreadStart setting TerminatedEvent");

				// After Close the event is null and the signal is skipped.
				if (mThreadTerminatedEvent != null)
				{
					// Always signal that thread is terminated.
					if (!mThreadTerminatedEvent.Set())
						throw new ThreadStateException(
							mThread.Name + " thread failed to set TerminatedEvent.");
				}
			}
		}

		/// <summary>
		/// Internal thread processing loop function.
		/// </summary>
		protected virtual void Run()
		{
			// The wait wakes at least every 5 seconds to re-read Running, and Running = false
			// wakes it at once through the terminate event.
			while (Running == true)
			{
				// Buffer the CPU while waiting for a message
				TerminateEvent.WaitOne(5000, true);			
			}
		}

		protected void DebugOut(string msg)
		{
			int id = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Closes internal events.
		/// </summary>
		protected void Close()
		{		
			// Each event is set before it is closed so that waiters are released. The fields are
			// then nulled, so a later Close, such as the one from the finalizer, does nothing.
			if (mRequestTerminateEvent != null)
			{
				mRequestTerminateEvent.Set();
				mRequestTerminateEvent.Close();
				mRequestTerminateEvent = null;
			}

			if (mThreadTerminatedEvent != null)
			{
				mThreadTerminatedEvent.Set();
				mThreadTerminatedEvent.Close();
				mThreadTerminatedEvent = null;
			}
		}

		/// <summary>
		/// Starts thread
		/// </summary>
		public virtual void Start()
		{
			DebugOut("BaseThread.Start");

			// A Thread that has finished cannot be restarted (Thread.Start throws
			// ThreadStateException), so each instance runs once.
			if (mThread.IsAlive == true) return;
			mThread.Start();
		}

		/// <summary>
		/// Stops thread.
		/// </summary>
		public virtual void Stop(bool force)
		{
			// Cannot call stop on self, this would cause an exception, and leave the thread in a bad state.
			if (Thread.CurrentThread == mThread)
				throw new System.InvalidOperationException("Can't call BaseThread.Stop() on BaseThread");

			DebugOut("BaseThread.Stop");

			// A thread that is not alive returns here without the terminate event being set.
			if (mThread.IsAlive == false) return;
		
			// Let thread know that it's being stopped.
			Running = false;

			// Wait for thread to stop.
			bool stopped = Join(mStopTimeout);

			// Check if thread needs to be forced to stop.
			if (stopped == false) 
			{
				// force only grants a second wait of the same length and does not abort the
				// thread. For example, with mStopTimeout at 3000, Stop(true) waits up to 6000 ms
				// before throwing.
				if (force)
					stopped = Join(mStopTimeout);

				// If after forcing the thread, it still hasn't stopped, throw an exception.
				if (stopped == false) 
					throw new ThreadStateException(mThread.Name + " thread failed to stop.");
			}
			else
			{
				DebugOut("BaseThread.Stop - Join successful");
			}
		}
		
		/// <summary>
		/// Waits for thread to stop.
		/// </summary>
		public void Join()
		{
			// Timeout.Infinite is -1, which becomes a -1 ms TimeSpan that Thread.Join treats as an
			// infinite wait.
			Join(Timeout.Infinite);
		}

		/// <summary>
		/// Waits for thread to stop.
		/// </summary>
		public bool Join(int msTimeout)
		{
			TimeSpan t = TimeSpan.FromMilliseconds(msTimeout);
			return Join(t);
		}

		/// <summary>
		/// Waits for thread to stop.
		/// </summary>
		public bool Join(TimeSpan timeout)
		{
			// Going through IsAlive applies the terminated-event checks above, so this can also
			// throw ThreadStateException.
			if (IsAlive == false)
			{
				return true;
			}
			return mThread.Join(timeout);
		}
	}
} 
