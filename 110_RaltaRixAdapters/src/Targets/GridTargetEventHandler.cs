/*
 * Handler signature for grid target cell events, carrying GridEventArgs.
 */
namespace RaltaRix.Adapters.Targets
{
    public delegate void GridTargetEventHandler(object sender, GridEventArgs args);
}
