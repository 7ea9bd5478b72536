/*
 * Accumulates timing for one run of a root automator. It tracks the wall time from construction
 * until SignalExecutionStopped, the sum of the block times callers report, and the wall time
 * during which at least one block was active. The reference count starts at 1 for the creating
 * start, and AutomationProfilingService increments and decrements it. Block signals lock the
 * instance itself, because overlapping blocks share a start time and a counter.
 */
using System;

using RaltaRix.Utils;
using RaltaRix.Design;

namespace RaltaRix.Automation.Profiling
{
	/// <summary>
	/// ExecutionInstanceProfile class is used to record execution metrics of an automator and its links.
	/// Managed by AutomationProfilingService
	/// </summary>
	public class ExecutionInstanceProfile
	{
		/// <summary>
		/// The count starts at 1 because the profile is created by the first StartProfiling call
		/// for its root stack.
		/// </summary>
		private int mRefCount = 1;
		private DateTime mInitialBlockStartTime;
		/// <summary>
		/// This counts the blocks between start and stop. While it is above zero, overlapping
		/// blocks share the single window that began at mInitialBlockStartTime.
		/// </summary>
		private int mActiveBlockCount;
		private readonly DateTime mStartTime;
		
		/// <summary>
		/// Creates an ExecutionInstanceProfile instance based on the root automator.
		/// </summary>
		/// <param name="rootAutomator">Automator from which execution instance profile is to be created.</param>
		public ExecutionInstanceProfile(Automator rootAutomator)
		{
			if (null == rootAutomator)
				throw new ArgumentNullException("rootAutomator");

			// This is local time from DateTime.Now. ExecutionStats.CollectionInterval later
			// converts it to UTC to choose a bucket.
			this.mStartTime = DateTime.Now;
			this.RootAutomationName = rootAutomator.Name;
			this.RootAutomationId = rootAutomator.UniqueId;
		}

		/// <summary>
		/// RootAutomatorName property gets the automation name for an automator.
		/// </summary>
		public string RootAutomationName
		{
			get;
			private set;
		}
		
		/// <summary>
		/// RootAutomatorId property gets the automation id for an automator.
		/// </summary>
		public ComponentIdentity RootAutomationId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// BlockTIme property gets execution time for a particular profile.
		/// </summary>
		public int BlockTime
		{
			get;
			private set;
		}
		
		/// <summary>
		/// ConcurrentBlockTime property gets shared execution time for a particular profile.
		/// </summary>
		public int ConcurrentBlockTime
		{
			get;
			private set;
		}

		/// <summary>
		///  TotalExecutionTime property gets total executiontime for a particular profile.
		/// </summary>
		public int TotalExecutionTime
		{
			get;
			private set;
		}
		
		/// <summary>
		/// ReferenceCount property gets the reference count.
		/// </summary>
		public int ReferenceCount
		{
			get
			{
				return this.mRefCount;
			}
		}

		/// <summary>
		/// StartTime property gets the start time of a profile
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return this.mStartTime;
			}
		}

		/// <summary>
		/// Increments the current reference count of a profile.
		/// </summary>
		public void IncrementRefCount()
		{
			System.Threading.Interlocked.Increment(ref this.mRefCount);
		}

		/// <summary>
		/// Decrements the current reference count of a profile.
		/// </summary>
		public void DecrementRefCount()
		{
			System.Threading.Interlocked.Decrement(ref this.mRefCount);
		}

		/// <summary>
		/// Signals the start of the execution block.
		/// </summary>
		public void SignalBlockStarted()
		{
			lock (this)
			{
				// Only the first of a set of overlapping blocks opens the window, so later starts
				// do not move its beginning.
				if (this.mActiveBlockCount == 0)
				{
					// reset
					this.mInitialBlockStartTime = System.DateTime.Now;
				}
				this.mActiveBlockCount++;
			}
		}

		/// <summary>
		/// Signals the end of the execution block
		/// </summary>
		/// <param name="blockExecutionTime">Execution time for the current execution block.</param>
		public void SignalBlockStopped(int blockExecutionTime)
		{
			lock (this)
			{
				// A stop with no matching start throws before any counter changes.
				if (this.mActiveBlockCount == 0)
				{
					throw new ApplicationException("Received more block stops than starts.");
				}

				this.mActiveBlockCount--;

				// For example, A starts at 0 ms, B starts at 100 ms, A stops at 300 ms reporting
				// 300, and B stops at 500 ms reporting 400. ConcurrentBlockTime grows by 500,
				// while BlockTime becomes 700.
				if (this.mActiveBlockCount == 0)
				{
					// capture the time that all of the executions were going on simultaneously
					this.ConcurrentBlockTime += System.Convert.ToInt32(System.DateTime.Now.Subtract(this.mInitialBlockStartTime).TotalMilliseconds);
				}

				this.BlockTime += blockExecutionTime;
			}
		}

		/// <summary>
		/// Signals the end of the execution.
		/// </summary>
		public void SignalExecutionStopped()
		{
			// Convert.ToInt32 rounds the elapsed milliseconds and throws OverflowException past
			// int range, which is about 24.8 days. This runs without the instance lock.
			this.TotalExecutionTime += System.Convert.ToInt32(System.DateTime.Now.Subtract(this.mStartTime).TotalMilliseconds);
		}
	}
}
