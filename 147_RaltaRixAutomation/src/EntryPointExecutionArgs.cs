/*
 * Carries the state of one entry-point call through an execution chain: which entry point ran, the
 * method and args that called it, and later the exit point reached, a result value and unit-test
 * data. Each instance links to its caller's args through the base class's inner-args chain. The
 * two static lookups walk that chain inward from any args to find the nearest entry-point args,
 * either for a specific entry point or for any entry point.
 */
using RaltaRix;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    public class EntryPointExecutionArgs : ExecutionEventArgs
    {
        public ExecutionEventArgs CallingExecutionArgs
        {
            get;
        }

        public ConnectableMethod CallingMethod
        {
            get;
        }

        /// <summary>
        /// Set only from within this assembly; the constructors leave it null.
        /// </summary>
        public ExitPoint ExitPointExecuted { get; internal set; }

        public EntryPoint EntryPoint
        {
            get;
        }

        public object ResultValue { get; set; }

        /// <summary>Property is used to collect unit test data on EntryPoint execution.
        /// </summary>
        public Torrovio.RaltaRix.Models.UnitTestResult UnitTestResult { get; set; }

        /// <summary>
        /// callingExecutionArgs is kept as CallingExecutionArgs and is also passed to the base as
        /// the inner args, which lets the static lookups reach it.
        /// </summary>
        public EntryPointExecutionArgs(EntryPoint entryPoint, KeyContainer keyContainer, ConnectableMethod callingMethod, ExecutionEventArgs callingExecutionArgs, LocalStack localStack)
            : base(keyContainer, localStack, callingExecutionArgs)
        {
            EntryPoint = entryPoint;
            CallingMethod = callingMethod;
            CallingExecutionArgs = callingExecutionArgs;
        }

        public EntryPointExecutionArgs(EntryPoint entryPoint, KeyContainer keyContainer, ConnectableMethod callingMethod, ExecutionEventArgs callingExecutionArgs, System.EventArgs initiatingEventArgs, LocalStack localStack)
            : base(keyContainer, localStack, callingExecutionArgs, initiatingEventArgs)
        {
            EntryPoint = entryPoint;
            CallingMethod = callingMethod;
            CallingExecutionArgs = callingExecutionArgs;
        }

        /// <summary>
        /// Returns the first args in the chain, starting with args itself, whose entry point
        /// compares equal with ==. Returns null when args is null or nothing matches.
        /// </summary>
        public static EntryPointExecutionArgs GetEntryPointArgs(ExecutionEventArgs args, EntryPoint entryPoint)
        {
            for (var a = args; a != null; a = a.InnerArgs)
            {
                var entryPointArgs = a as EntryPointExecutionArgs;

                if ((entryPointArgs != null) && (entryPointArgs.EntryPoint == entryPoint))
                {
                    return entryPointArgs;
                }
            }

            return null;
        }

        /// <summary>
        /// Like the overload above, but returns the nearest entry-point args for any entry point.
        /// </summary>
        public static EntryPointExecutionArgs GetEntryPointArgs(ExecutionEventArgs args)
        {
            for (var a = args; a != null; a = a.InnerArgs)
            {
                var entryPointArgs = a as EntryPointExecutionArgs;

                if (entryPointArgs != null)
                {
                    return entryPointArgs;
                }
            }

            return null;
        }
    }
}
