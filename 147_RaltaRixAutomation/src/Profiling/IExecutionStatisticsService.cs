#region
using System.Collections.Generic;
#endregion
namespace RaltaRix.Automation.Profiling;

/// <summary>
/// Provides access to automation execution statistics.
/// </summary>
public interface IExecutionStatisticsService
{
	#region Methods

	/// <summary>
	/// Adds execution statistics to the internal queue.
	/// </summary>
	void AddStats(ExecutionStats stats);

	/// <summary>
	/// Gets a dictionary of all execution statistics arranged by an optional key.
	/// Default key is an empty string.
	/// </summary>
	/// <param name="clearStats">If true, subsequent calls will be sorted only by the execution stats that begin on or after the time the most recent call sequence was requested.</param>
	Dictionary<object, List<ExecutionStats>> GetAllStats(bool clearStats);

	#endregion
}
