/*
 * Tracks which execution args are active on which managed threads, so the current args for a
 * thread can be looked up. RegisterArgs puts args at the front of the calling thread's list and
 * pushes that thread id onto a per-args stack. UnregisterArgs pops the most recently pushed thread
 * id for those args and removes the args from that thread's list, so each register needs one
 * matching unregister. All access locks on the instance.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    public class ExecutionThreadTracker
    {
        private readonly Dictionary<int, List<ExecutionEventArgs>> mArgListFromThreadId = new Dictionary<int, List<ExecutionEventArgs>>(5);
        private readonly Dictionary<ExecutionEventArgs, Stack<int>> mThreadStackByExecutionArgs = new Dictionary<ExecutionEventArgs, Stack<int>>();

        public ExecutionThreadTracker()
        {
        }

        public void RegisterArgs(ExecutionEventArgs args)
        {
            var managedThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            lock (this)
            {
                List<ExecutionEventArgs> argList;

                if (!this.mArgListFromThreadId.TryGetValue(managedThreadId, out argList))
                {
                    argList = new List<ExecutionEventArgs>();
                    this.mArgListFromThreadId.Add(managedThreadId, argList);
                }

                // Newest first, so GetExecutionArgs returns the most recently registered args for
                // the thread. The same args registered twice on one thread appears twice.
                argList.Insert(0, args);

                Stack<int> threadStack;

                if (!this.mThreadStackByExecutionArgs.TryGetValue(args, out threadStack))
                {
                    threadStack = new Stack<int>();
                    this.mThreadStackByExecutionArgs.Add(args, threadStack);
                }

                threadStack.Push(managedThreadId);
            }
        }

        public void UnregisterArgs(ExecutionEventArgs args)
        {
            lock (this)
            {
                Stack<int> threadStack;

                if (!this.mThreadStackByExecutionArgs.TryGetValue(args, out threadStack))
                {
                    throw new ApplicationException("ExecutionArgs were not registered.");
                }

                // The thread used here is the one that last registered these args, not the
                // caller's thread. Args registered on one thread can therefore be unregistered
                // from another.
                int threadId = threadStack.Pop();

                if (threadStack.Count == 0)
                {
                    this.mThreadStackByExecutionArgs.Remove(args);
                }

                List<ExecutionEventArgs> argList;

                if (!this.mArgListFromThreadId.TryGetValue(threadId, out argList))
                {
                    throw new ApplicationException("No ExecutionArgs have been registered for this thread.");
                }

                // Removes only the first occurrence, which is the most recent insert of these args
                // on that thread.
                argList.Remove(args);

                if (argList.Count == 0)
                {
                    this.mArgListFromThreadId.Remove(threadId);
                }
            }
        }

        /// <summary>
        /// Returns null for a thread with nothing registered. Empty lists are removed on
        /// unregister, so an empty list here is reported as an error.
        /// </summary>
        public ExecutionEventArgs GetExecutionArgs(int threadId)
        {
            lock (this)
            {
                List<ExecutionEventArgs> args;

                if (!this.mArgListFromThreadId.TryGetValue(threadId, out args))
                {
                    return null;
                }

                if (args.Count == 0)
                {
                    throw new ApplicationException("The ExecutionArg list for a thread should never be empty.");
                }

                return args[0];
            }
        }
    }
}
