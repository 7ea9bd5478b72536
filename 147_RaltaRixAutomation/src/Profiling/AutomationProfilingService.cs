/*
 * Keeps one ExecutionInstanceProfile per root stack, so every link of an automator finds the same
 * profile no matter which thread it runs on. StartProfiling creates the profile or adds a
 * reference to it. StopProfiling drops a reference, and when none remain it removes the profile,
 * stamps the total time and passes an AutomationExecutionStats to the statistics service. The
 * block start and stop calls forward to the profile only while it is registered. Every access is
 * serialized by locking the dictionary.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Profiling
{
	/// <summary>
	/// Manages where to start and stop profiling. Any automator with multiple links will have all the links run on the 
	/// same thread. When an automator resumes after waiting for an event link, it may resume on a different thread than
	/// it was started off on. Therefore to manage profiling the same profile must be found for an automator no matter what
	/// thread it is executing on. StartProfiling and StopProfiling methods pin the executing thread to a specific
	/// thread, then record the profile time for that session.
	/// </summary>
	[Service(typeof(IAutomationProfiler))]
	public class AutomationProfilingService : IAutomationProfiler
	{

		private readonly IExecutionStatisticsService mExecutionStatisticsService;
		/// <summary>
		/// The key is the root stack rather than the thread, which is what lets a resumed automator
		/// on another thread reach its profile.
		/// </summary>
		private readonly Dictionary<BaseStack, ExecutionInstanceProfile> mProfileFromLocalStack = new Dictionary<BaseStack, ExecutionInstanceProfile>();

		/// <summary>
		/// Constructor requring execution stat instance.
		/// Args:
		/// executionStatisticsService: execution statistics service.
		/// </summary>
		public AutomationProfilingService(IExecutionStatisticsService executionStatisticsService)
		{
			this.mExecutionStatisticsService = executionStatisticsService;
		}

		/// <summary>
		/// This method starts profiling a stack.
		/// 
		/// IAutomationProfiler interface implementation
		/// </summary>
		public void StartProfiling(BaseStack stack)
		{
			lock (this.mProfileFromLocalStack)
			{
				ExecutionInstanceProfile executionProfile;
				// The profile constructor starts the count at 1, so only later starts increment
				// it. For example, three links starting give a count of 3, and the third matching
				// stop brings it back to 0.
				if (this.mProfileFromLocalStack.TryGetValue(stack.RootStack, out executionProfile))
				{
					// another link in the automator is already started
					executionProfile.IncrementRefCount();
					return;
				}
			
				//  make this executor the root 
				this.mProfileFromLocalStack.Add(stack.RootStack, new ExecutionInstanceProfile(stack.RootStack.Automator));
			}
		}

		/// <summary>
		/// 
		/// IAutomationProfiler interface implementation
		/// </summary>
		public void StopProfiling(BaseStack stack)
		{
			lock (this.mProfileFromLocalStack)
			{
				ExecutionInstanceProfile executionProfile;
				// A stop for a root stack that has no entry is ignored, whether it was never
				// started or has already been recorded.
				if (!this.mProfileFromLocalStack.TryGetValue(stack.RootStack, out executionProfile))
				{
					// this thread was not handling this stack profile
					return;
				}

				executionProfile.DecrementRefCount();
				// The profile is recorded only when the last outstanding start has been matched by
				// a stop.
				if (executionProfile.ReferenceCount <= 0)
				{
					// this should be the root executor stopping
					// record the execution profile and remove it from the dictionary
					this.mProfileFromLocalStack.Remove(stack.RootStack);
					// The total time must be stamped here, before the stats object is built,
					// because the AutomationExecutionStats constructor copies TotalExecutionTime.
					executionProfile.SignalExecutionStopped();
					AutomationExecutionStats stats = new AutomationExecutionStats(executionProfile);
					// AddStats runs while this dictionary lock is held, so the statistics
					// service's own lock is taken inside this one.
					this.mExecutionStatisticsService.AddStats(stats);
				}
			}
		}

		/// <summary>
		/// 
		/// IAutomationProfiler interface implementation
		/// </summary>
		public void StartProfilingBlock(BaseStack stack)
		{
			// Profile an block of code where actual work is done. 
			// This is a performace optimization for executing links. 
			lock (this.mProfileFromLocalStack)
			{
				ExecutionInstanceProfile executionProfile;
				// Block signals for a root stack with no active profile are dropped, so blocks
				// outside a StartProfiling/StopProfiling pair are never recorded.
				if (this.mProfileFromLocalStack.TryGetValue(stack.RootStack, out executionProfile))
				{
					// This can occur if a task engine calls ExecuteAsync and the root 
					// execution goes to sleep.
					executionProfile.SignalBlockStarted();
					return;
				}
			}
		}

		/// <summary>
		/// 
		/// IAutomationProfiler interface implementation
		/// </summary>
		public void StopProfilingBlock(BaseStack stack, int executionTime)
		{
			lock (this.mProfileFromLocalStack)
			{
				ExecutionInstanceProfile executionProfile;
				// The caller measures executionTime and it is added to the profile's BlockTime.
				// The concurrent window is timed inside the profile.
				if (this.mProfileFromLocalStack.TryGetValue(stack.RootStack, out executionProfile))
				{
					// This can occur if a task engine calls ExecuteAsync and the root 
					// execution goes to sleep.
					executionProfile.SignalBlockStopped(executionTime);
					return;
				}
			}
		}
	}
}
