/*
 * Adds a completion event on top of the base controller: each finished task is counted under a
 * lock, and when the count reaches the expected total, AllTasksCompleted fires and the counters
 * and task list are reset.
 */
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared;
using System;

namespace Torrovio.Diagnostics.ProcessService.Tasks;

internal class AsyncTaskController : BaseTaskController
{
	public event EventHandler<EventArgs> AllTasksCompleted;

	protected object TaskCompletedLock = new object();

	public AsyncTaskController(IDIContainer diContainer) : base(diContainer)
	{
	}

    /// <summary>
    /// Serializes the task completion operation to prevent race conditions
    /// </summary>
    public override void OnTaskCompleted(IDiagnosticTask task)
    {
        lock (TaskCompletedLock)
        {
            base.OnTaskCompleted(task);
            // The event fires before DoCleanUp, so handlers still see the counts and task list of
            // the finished run.
            if (CompletedTaskCount == InitialTaskCount)
            {
                AllTasksCompleted?.Invoke(this, EventArgs.Empty);
                DoCleanUp();
            }
        }
    }
}
