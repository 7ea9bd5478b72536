using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Runs work on the thread pool (<see cref="Task.Run(Action)"/>) and hands it back as <see cref="ITask"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TaskRunner : ITaskRunner
    {
        public ITask Run(Action action) => new TaskWrapper(Task.Run(action));
        public ITask Run(Action action, CancellationToken cancellationToken) => new TaskWrapper(Task.Run(action, cancellationToken));

        public ITask Run(Func<Task> function) => new TaskWrapper(Task.Run(function));
        public ITask Run(Func<Task> function, CancellationToken cancellationToken) => new TaskWrapper(Task.Run(function, cancellationToken));

        public ITask Run(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
            => new TaskWrapper(Task.Factory.StartNew(action, cancellationToken, creationOptions, TaskScheduler.Default));

        public ITask<TResult> Run<TResult>(Func<TResult> function) => new TaskWrapper<TResult>(Task.Run(function));
        public ITask<TResult> Run<TResult>(Func<TResult> function, CancellationToken cancellationToken) => new TaskWrapper<TResult>(Task.Run(function, cancellationToken));

        public void WaitAll(IEnumerable<ITask> tasks) => Task.WaitAll(Tasks(tasks));
        public void WaitAll(IEnumerable<ITask> tasks, CancellationToken cancellationToken) => Task.WaitAll(Tasks(tasks), cancellationToken);

        public int WaitAny(IEnumerable<ITask> tasks) => Task.WaitAny(Tasks(tasks));
        public int WaitAny(IEnumerable<ITask> tasks, CancellationToken cancellationToken) => Task.WaitAny(Tasks(tasks), cancellationToken);

        private static Task[] Tasks(IEnumerable<ITask> tasks) => tasks.Select(t => ((TaskWrapper)t).Task).ToArray();
    }
}
