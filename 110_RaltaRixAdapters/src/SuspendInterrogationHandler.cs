/*
 * Handler that returns an ISuspendResumer; if several handlers are attached, the invoker receives
 * only the last one's result.
 */
namespace RaltaRix.Adapters
{
    public delegate ISuspendResumer SuspendInterrogationHandler(SuspendInterrogationEventArgs args);
}
