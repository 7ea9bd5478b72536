/*
 * Starts a batch of diagnostic tasks on the thread pool, each with its own cancellation source,
 * and tracks them until they finish. ExecuteTasks puts a collection task first, records one
 * TaskInfo per task and hooks each task's completion to OnTaskCompleted, which counts it and
 * raises TaskCompleted. CancelTasks walks the same TaskInfos, and DoCleanUp resets the counters
 * and list for the next run.
 */
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Diagnostics.ProcessService.Tasks;

internal abstract class BaseTaskController : ITaskController
{
	public event EventHandler<TaskCompletedEventArgs> TaskCompleted;

	public int InitialTaskCount { get; set; }

    private readonly IDIContainer mDiContainer;

    protected readonly IFileLoggerService mFileLoggerService;

    protected int CompletedTaskCount { get; set; }

    protected List<TaskInfo> TaskInfos { get; set; }

    protected BaseTaskController(IDIContainer diContainer)
    {
        mDiContainer = diContainer;
        mFileLoggerService = diContainer.GetInstance<IFileLoggerService>();
    }

    public virtual void ExecuteTasks(List<IDiagnosticTask> diagnosticTasks, ITaskResultService taskResultService)
	{
		// Counts the caller's tasks plus the collection task inserted below; three tasks give 4.
		InitialTaskCount = diagnosticTasks.Count + 1;// one extra for the collection task

		var methodName = GetType().Name + ".ExecuteTasks";
		mFileLoggerService.Info($"{methodName}: Starting diagnostics collection. There are {InitialTaskCount} tasks to complete", LogCategories.DataCollection, true);

		var collectionTask = new CollectionTask(this, taskResultService, mDiContainer, mFileLoggerService);
		// Inserts into the caller's own list, so the collection task starts first and the caller
		// sees the extra entry.
		diagnosticTasks.Insert(0, collectionTask);

		TaskInfos = new List<TaskInfo>(diagnosticTasks.Count);
		foreach (var task in diagnosticTasks)
		{
			var taskInfo = new TaskInfo
			{
				DiagnosticTask = task
			};

			var tokenSource = new CancellationTokenSource();
			var cancelToken = tokenSource.Token;
			// Cancelling the source calls the task's CancelTask as well as signalling the token
			// that StartTask receives.
			cancelToken.Register(task.CancelTask);
			taskInfo.CancelToken = tokenSource;

			taskInfo.RunTask = Task.Run(() => task.StartTask(tokenSource.Token));
			// The continuation runs whether the task ends normally, faults or is cancelled, and
			// may run on any thread pool thread, so completions can arrive concurrently.
			taskInfo.RunTask.GetAwaiter().OnCompleted(() => OnTaskCompleted(task));
			TaskInfos.Add(taskInfo);

			// Count is 1 only when the caller passed an empty list; then TaskCompleted is raised
			// once with a null task, right after the collection task starts.
			if (diagnosticTasks.Count == 1)
			{
				TaskCompleted?.Invoke(this, new TaskCompletedEventArgs() { DiagnosticTask = null });
			}
		}

	}

    public virtual void OnTaskCompleted(IDiagnosticTask task)
    {
        CompletedTaskCount++;
        var methodName = nameof(OnTaskCompleted);
        mFileLoggerService.Info($"{methodName}: {task.GetType().Name} has completed: '{task}'", LogCategories.DataCollection);
        TaskCompleted?.Invoke(this, new TaskCompletedEventArgs() { DiagnosticTask = task });
    }

    public void CancelTasks()
    {
        var methodName = GetType().Name + ".CancelTasks";
        mFileLoggerService.Info($"{methodName}: Cancelling all {TaskInfos.Count} tasks for this run", LogCategories.DataCollection);
        foreach (var taskInfo in TaskInfos)
        {
            try
            {
                // A task that is not a DiagnosticTask throws on this cast; the catch logs it and
                // the loop moves on to the next task.
                if (((DiagnosticTask)taskInfo.DiagnosticTask).CanCancel())
                {
                    taskInfo.CancelToken.Cancel();
                    // Cancel was already requested just above; this branch only adds a log line.
                    if (taskInfo.DiagnosticTask is ProcessTask pt && pt.DumpMode == DumpMode.DumpNow)
                    {
                        mFileLoggerService.Debug($"{methodName}: Debugger is set to DumpNow so dump capture begins immediately and will not be canceled", LogCategories.DataCollection);
                    }
                }
            }
            catch (Exception e)
            {
                mFileLoggerService.Error($"{methodName}: Unable to cancel task '{taskInfo.DiagnosticTask}'", e, LogCategories.DataCollection);
            }
        }
    }

    protected internal void DoCleanUp()
    {
        CompletedTaskCount = 0;
        InitialTaskCount = 0;

        TaskInfos.Clear();
    }
}
