/*
 * Declares profiling hooks on a BaseStack, with start and stop calls bracketing automation runs
 * and individual blocks.
 */
#region
using RaltaRix.Design;

#endregion

namespace RaltaRix.Automation.Profiling;

/// <summary>
/// Provides automation profiling services for automation instances.
/// </summary>
public interface IAutomationProfiler
{
	#region Methods

	void StartProfiling(BaseStack stack);
	void StopProfiling(BaseStack stack);
	void StartProfilingBlock(BaseStack stack);
	/// <summary>
	/// The block's measured execution time is passed in by the caller.
	/// </summary>
	void StopProfilingBlock(BaseStack stack, int executionTime);

	#endregion
}
