/*
 * Task controller that starts the tasks through its base class, then blocks the caller until every
 * task's RunTask finishes before calling DoCleanUp.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{

	internal class SyncTaskController : BaseTaskController
	{
		public SyncTaskController(IDIContainer diContainer) : base(diContainer)
		{
		}

		public override void ExecuteTasks(List<IDiagnosticTask> diagnosticTasks, ITaskResultService taskResultService)
		{
			base.ExecuteTasks(diagnosticTasks, taskResultService);
			// SyncTaskController waits for all tasks to complete before cleaning up
			List<Task> tasksToWaitFor = new List<Task>(TaskInfos.Count);
			foreach (TaskInfo taskInfo in TaskInfos)
			{
				tasksToWaitFor.Add(taskInfo.RunTask);
			}
			// If any task faulted or was canceled, WaitAll throws AggregateException and DoCleanUp
			// is not reached.
			Task.WaitAll(tasksToWaitFor.ToArray());
			DoCleanUp();
		}
	}
}
