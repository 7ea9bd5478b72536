using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// The <see cref="ITask"/> of a <see cref="global::System.Threading.Tasks.Task"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TaskWrapper : ITask
    {
        public TaskWrapper(Task task)
        {
            Task = task ?? throw new ArgumentNullException(nameof(task));
        }

        public Task Task { get; }

        public int Id => Task.Id;
        public TaskStatus Status => Task.Status;
        public bool IsCompleted => Task.IsCompleted;
        public bool IsCanceled => Task.IsCanceled;
        public bool IsFaulted => Task.IsFaulted;

        public Task ContinueWith(Action<Task> continuationAction) => Task.ContinueWith(continuationAction);
        public Task ContinueWith(Action<Task> continuationAction, CancellationToken cancellationToken) => Task.ContinueWith(continuationAction, cancellationToken);
        public Task ContinueWith(Action<Task> continuationAction, TaskScheduler scheduler) => Task.ContinueWith(continuationAction, scheduler);
        public Task ContinueWith(Action<Task> continuationAction, TaskContinuationOptions continuationOptions) => Task.ContinueWith(continuationAction, continuationOptions);
        public Task ContinueWith(Action<Task> continuationAction, CancellationToken cancellationToken, TaskContinuationOptions continuationOptions, TaskScheduler scheduler)
            => Task.ContinueWith(continuationAction, cancellationToken, continuationOptions, scheduler);

        public void Wait() => Task.Wait();
        public void Start() => Task.Start();
        public void RunSynchronously() => Task.RunSynchronously();
    }

    /// <summary>
    /// The <see cref="ITask{T}"/> of a <see cref="Task{TResult}"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TaskWrapper<T> : TaskWrapper, ITask<T>
    {
        public TaskWrapper(Task<T> task)
            : base(task)
        {
        }

        public T Result => ((Task<T>)Task).Result;
    }
}
