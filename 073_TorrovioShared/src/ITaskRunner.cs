/*
 * Contract for starting work as ITask or ITask<TResult>, from actions, functions or Task-returning
 * functions, optionally with cancellation. It can also wait on all or any of a set of tasks.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface ITaskRunner
    {
        ITask Run(global::System.Action action);
        ITask Run(global::System.Action action, CancellationToken cancellationToken);

		/// <summary>
		/// These overloads take a function that returns a Task, yet they still return a non-generic
		/// ITask.
		/// </summary>
		ITask Run(global::System.Func<Task> function);
		ITask Run(global::System.Func<Task> function, CancellationToken cancellationToken);

        /// <summary>
        /// Only the action form accepts TaskCreationOptions together with a token.
        /// </summary>
        ITask Run(global::System.Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions);

        ITask<TResult> Run<TResult>(global::System.Func<TResult> function);
        ITask<TResult> Run<TResult>(global::System.Func<TResult> function, CancellationToken cancellationToken);

        void WaitAll(IEnumerable<ITask> tasks);
        void WaitAll(IEnumerable<ITask> tasks, CancellationToken cancellationToken);

        int WaitAny(IEnumerable<ITask> tasks);
        int WaitAny(IEnumerable<ITask> tasks, CancellationToken cancellationToken);
    }
}
