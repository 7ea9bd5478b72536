/*
 * Stores stats records grouped by executing object id. Within each group, a new record is merged
 * into an existing one that has the same half-hour CollectionInterval and the same Status, and
 * otherwise it is appended. GetAllStats copies the grouping into a new dictionary and can
 * optionally empty the store. Both methods lock the same dictionary.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Utils;

namespace RaltaRix.Automation.Profiling
{
	/// <summary>
	/// This class offers the functionality of adding, retrieveing and clearing of execution stats.
	/// </summary>
	[Service(typeof(IExecutionStatisticsService))]
	public class ExecutionStatisticService : IExecutionStatisticsService
	{
		private readonly Dictionary<object, List<ExecutionStats>> mStatsById = new Dictionary<object, List<ExecutionStats>>();

		/// <summary>
		/// This method adds stats to current execution statistics.
		/// </summary>
		/// <param name="stats">stats to add</param>
		public void AddStats(ExecutionStats stats)
		{
			if (null == stats)
			{
				throw new ArgumentNullException("stats");
			}

			lock (this.mStatsById)
			{
				List<ExecutionStats> statList;
				// For example, two runs of one automation starting at 10:05 and 10:20 UTC with
				// equal Status merge into one record, while a run at 10:35 becomes a second entry
				// in the list.
				if (this.mStatsById.TryGetValue(stats.ExecutingObjectId, out statList))
				{
					//  dictionary entry already created for this stat 
					// find the list
					foreach (ExecutionStats existingStat in statList)
					{
						//  compare by collection interval and status
						if (System.DateTime.Compare(existingStat.CollectionInterval, stats.CollectionInterval) == 0
								&& existingStat.Status == stats.Status)
						{
							// Merging changes the record already stored, so the incoming record is
							// not kept.
							existingStat.Add(stats);
							return; // return if we added it to a bucket
						}
					}

					//  add because we did not find a bucket in the same collection interval
					statList.Add(stats);
				}
				else
				{
					// create new dictionary entry
					statList = new List<ExecutionStats>();
					statList.Add(stats);
					this.mStatsById.Add(stats.ExecutingObjectId, statList);
				}
			}
		}

		/// <summary>
		/// This method returns collected execution stats.
		/// </summary>
		/// <param name="clearStats">Boolean flag to clear stats.</param>
		/// <returns>Execution stats obtained by a Dictionary, having keys as object and values as list of type ExecutionStats.</returns>
		public Dictionary<Object, List<ExecutionStats>> GetAllStats(bool clearStats)
		{
			Dictionary<Object, List<ExecutionStats>> allStats = new Dictionary<Object, List<ExecutionStats>>();
			lock (this.mStatsById)
			{
				foreach (KeyValuePair<object, List<ExecutionStats>> kvPair in this.mStatsById)
				{
					// Only the dictionary is new, and the lists are the stored ones. Unless the
					// store is cleared, later AddStats calls still append to or merge into the
					// lists the caller received.
					allStats.Add(kvPair.Key, kvPair.Value);
				}

				if (clearStats)
				{
					// Clearing drops only the store's references, so the returned lists stay with
					// the caller.
					this.mStatsById.Clear();
				}
			}

			return allStats;
		}
	}
}
