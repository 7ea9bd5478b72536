/*
 * Turns one finished ExecutionInstanceProfile into an automation-type stats record, and lets
 * records for the same automation be merged. The constructor copies the profile's block time into
 * LinkTime, its total time into the total, and its concurrent block time into the exclusive time.
 * Add merges the shared base counters first and then adds the link time. The service accumulates
 * these records per interval bucket.
 */
using System;
using System.Linq;
using System.Threading;


namespace RaltaRix.Automation.Profiling
{
	/// <summary>
	/// This class has methods and properties that provide stats about the execution of an automator.
	/// </summary>
	public class AutomationExecutionStats : ExecutionStats
	{
		private ExecutionStats.StatTypes mStatType = ExecutionStats.StatTypes.Automation;
		private int mLinkTime;

		/// <summary>
		/// StatsType property provides the type of execution stat from the possible stats types.
		/// </summary>
		public override ExecutionStats.StatTypes StatType
		{
			get
			{
				return mStatType;
			}
		}
		/// <summary>
		/// LinkTime property provides the amount of time spent in the execution of link.
		/// </summary>
		public int LinkTime
		{
			get
			{
				return mLinkTime;
			}
		}

		/// <summary>
		/// Constructor to provide the execution profile.
		/// </summary>
		/// <param name="executionProfile">Execution profile.</param>
		public AutomationExecutionStats(ExecutionInstanceProfile executionProfile) : base((ulong)executionProfile.RootAutomationId.ExtractHash, executionProfile.RootAutomationName)
		{
			if (executionProfile == null)
			{
				throw new ArgumentNullException("executionProfile");
			}
			this.mLinkTime = executionProfile.BlockTime;
			this.mTotalExecutionTime = executionProfile.TotalExecutionTime;
			// The wall time during which at least one block was running becomes the exclusive
			// time, which ToString labels "Exclusive Link Time".
			this.mExclusiveExecutionTime = executionProfile.ConcurrentBlockTime;
			this.mStatType = ExecutionStats.StatTypes.Automation;
			this.StartTime = executionProfile.StartTime;
		}

		/// <summary>
		/// This method add a stat to current execution profile.
		/// </summary>
		/// <param name="statsToAdd">Stats to add.</param>
		public override void Add(ExecutionStats statsToAdd)
		{
			// base.Add throws if the ids differ, and otherwise sums total time, exclusive time and
			// execution count. Only after that is the subtype checked, and link time is the one
			// extra field merged here.
			base.Add(statsToAdd);
			AutomationExecutionStats stats = statsToAdd as AutomationExecutionStats;
			if (stats == null)
			{
				throw new ApplicationException("statsToAdd are not of type: " + typeof(AutomationExecutionStats).Name);
			}

			// The increment is atomic, so concurrent merges into the same record do not lose link
			// time.
			Interlocked.Add(ref this.mLinkTime, stats.LinkTime);
		}

		/// <summary>
		/// This methos convrts an execution stats into a string.
		/// </summary>
		/// <returns>String version of Execution Stats</returns>
		public override string ToString()
		{
			string statsString = "Execution Stats - Automation: '{0}' Total Time: {1} Link time: {2} Exclusive Link Time: {3}";
			// For example, a record named 'Invoice' with totals 1200, 800 and 650 renders as
			// "Execution Stats - Automation: 'Invoice' Total Time: 1200 Link time: 800 Exclusive
			// Link Time: 650".
			return String.Format(statsString, this.ExecutingObjectName, this.TotalExecutionTime, this.LinkTime, this.ExclusiveExecutionTime);
		}
	}
}
