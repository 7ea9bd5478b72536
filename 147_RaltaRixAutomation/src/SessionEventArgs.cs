/*
 * Wraps execution arguments and reads the session id from their local stack.
 */
using System;

namespace RaltaRix.Automation
{
    public class SessionEventArgs : EventArgs
    {
        public Guid SessionId
        {
            get
            {
                // Without execution arguments, the session id is Guid.Empty.
                if (ExecutionArgs == null)
                    return Guid.Empty;

                return ExecutionArgs.LocalStack.SessionId;
            }
        }

        public ExecutionEventArgs ExecutionArgs { get; private set; }

        public SessionEventArgs(ExecutionEventArgs executionArgs)
        {
            ExecutionArgs = executionArgs;
        }
    }
}
