using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Updater.Utils
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the asynchronous work on the thread pool and blocks until it ends. Cancelling the token
        /// ends the wait with a <see cref="TaskCanceledException"/>.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func, CancellationToken token)
        {
            var task = Task.Run(func, token);
            try
            {
                task.Wait(token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                throw new TaskCanceledException(task);
            }

            return task.Result;
        }
    }
}
