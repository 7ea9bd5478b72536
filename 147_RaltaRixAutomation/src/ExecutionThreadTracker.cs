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
                List<ExecutionEventArgs> args1;

                if (!this.mArgListFromThreadId.TryGetValue(managedThreadId, out args1))
                {
                    args1 = new List<ExecutionEventArgs>();
                    this.mArgListFromThreadId.Add(managedThreadId, args1);
                }

                args1.Insert(0, args);

                Stack<int> value;

                if (!this.mThreadStackByExecutionArgs.TryGetValue(args, out value))
                {
                    value = new Stack<int>();
                    this.mThreadStackByExecutionArgs.Add(args, value);
                }

                value.Push(managedThreadId);
            }
        }

        public void UnregisterArgs(ExecutionEventArgs args)
        {
            lock (this)
            {
                Stack<int> value;

                if (!this.mThreadStackByExecutionArgs.TryGetValue(args, out value))
                {
                    throw new ApplicationException("ExecutionArgs were not registered.");
                }

                int threadId = value.Pop();

                if (value.Count == 0)
                {
                    this.mThreadStackByExecutionArgs.Remove(args);
                }

                List<ExecutionEventArgs> args1;

                if (!this.mArgListFromThreadId.TryGetValue(threadId, out args1))
                {
                    throw new ApplicationException("No ExecutionArgs have been registered for this thread.");
                }

                args1.Remove(args);

                if (args1.Count == 0)
                {
                    this.mArgListFromThreadId.Remove(threadId);
                }
            }
        }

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
