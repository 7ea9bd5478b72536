/*
 * Internal suspend states; a default-initialized SuspendState is Resumed, since Resumed is zero.
 */
namespace RaltaRix.Adapters.Design
{
    internal enum SuspendState
    {
        Resumed = 0,
        Suspending = 1,
        Suspended = 2,
        Resuming = 3
    }
}
