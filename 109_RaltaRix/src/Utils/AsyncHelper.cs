/*
 * Runs a delegate with the given arguments on a thread-pool task, either returning at once or
 * blocking until the work ends. Both public methods go through RunDelegate, which wraps the call
 * in a try/catch. Any exception from the delegate is passed to Diagnostic.PublishException instead
 * of escaping the task. Because of that catch, FireAndWait's wait returns normally even when the
 * delegate threw.
 */
using System;
using RaltaRix.Diagnostics;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace RaltaRix.Utils
{
    /// <summary>
    /// This class runs delegates on a background task, either
    /// fire and forget or waiting for completion. Exceptions thrown
    /// by the delegate are published rather than rethrown.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Used when you don't want to wait for the delegate method to finish working.
        /// The delegate is run on a background task.
        /// </summary>
        /// <param name="delegateMethod"></param>
        /// <param name="args"></param>
        public static void FireAndForget(Delegate delegateMethod, params object[] args)
        {
            //We always need to kick off a new task to run our
            //commands on, since we don't know who the caller is.
            //The caller may have fired this with the intention of
            //us running it in parallel to him.
            RunDelegate(delegateMethod, args);
        }

       
        /// <summary>
        /// Used when you WANT to wait for the delegate method to finish working.
        /// The delegate is run on a background task and this method
        /// blocks until that task has completed.
        /// </summary>
        /// <param name="delegateMethod"></param>
        /// <param name="args"></param>
        public static void FireAndWait(Delegate delegateMethod, params object[] args)
        {
            // The task is started before the caller blocks, so the delegate runs on a pool thread
            // rather than on the caller's own thread.
            var task = RunDelegate(delegateMethod, args);
            task.Wait();
        }

        private static Task RunDelegate(Delegate delegateMethod, params object[] args)
        {
            // Task.Run queues the lambda to the thread pool; the delegate and args are captured by
            // the closure until it runs.
            var task = Task.Run(() =>
                                    {
                                        try
                                        {
                                            // DynamicInvoke binds args to the delegate's
                                            // parameters at run time, so a wrong argument count or
                                            // type fails only here, inside the catch. An exception
                                            // thrown by the target method arrives wrapped in
                                            // TargetInvocationException.
                                            delegateMethod.DynamicInvoke(args);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Notes attached to the published exception, recording
                                            // that it was suppressed on a background thread rather
                                            // than shown to the user.
                                            var nv = new NameValueCollection {
                                                { "CR", "CR#25602" },
                                                { "Suppressing Exception", "Exception caught in asynchronous thread and can not alert the user. This may be from exception thrown by call made in a parallel process block, which can not be caught at the automation level and could cause a runtime crash." }
                                            };

                                            Diagnostic.PublishException(ex, nv);
                                        }
                                    });
            // FireAndWait waits on the returned task, while FireAndForget discards it, so nothing
            // observes the completion of fire-and-forget work.
            return task;
        }
    }
}
