using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface ITaskRunner
    {
        ITask Run(System.Action action);
        ITask Run(System.Action action, CancellationToken cancellationToken);

		ITask Run(System.Func<Task> function);
		ITask Run(System.Func<Task> function, CancellationToken cancellationToken);

        ITask Run(System.Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions);

        ITask<TResult> Run<TResult>(System.Func<TResult> function);
        ITask<TResult> Run<TResult>(System.Func<TResult> function, CancellationToken cancellationToken);

        void WaitAll(IEnumerable<ITask> tasks);
        void WaitAll(IEnumerable<ITask> tasks, CancellationToken cancellationToken);

        int WaitAny(IEnumerable<ITask> tasks);
        int WaitAny(IEnumerable<ITask> tasks, CancellationToken cancellationToken);
    }
}
