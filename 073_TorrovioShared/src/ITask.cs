/*
 * Contract that mirrors the status members and the continuation, wait and start methods of
 * System.Threading.Tasks.Task, so work can be held behind an interface. ITask<T> adds Result on
 * top of the same members.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Shared
{
    public interface ITask
    {
        int Id { get; }
        TaskStatus Status { get; }
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        bool IsFaulted { get; }

        /// <summary>
        /// Continuations receive the underlying Task, not the ITask, and each overload returns a
        /// Task. The last overload combines token, options and scheduler in one call.
        /// </summary>
        Task ContinueWith(global::System.Action<Task> continuationAction);
        Task ContinueWith(global::System.Action<Task> continuationAction, CancellationToken cancellationToken);
        Task ContinueWith(global::System.Action<Task> continuationAction, TaskScheduler scheduler);
        Task ContinueWith(global::System.Action<Task> continuationAction, TaskContinuationOptions continuationOptions);
        Task ContinueWith(global::System.Action<Task> continuationAction, CancellationToken cancellationToken, TaskContinuationOptions continuationOptions, TaskScheduler scheduler);
        void Wait();
        void Start();
        void RunSynchronously();
    }

    public interface ITask<T> : ITask
    {
        T Result { get; }
    }
}
