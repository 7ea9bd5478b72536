/*
 * Handler signature for the data grid target's cell and selection events, carrying
 * DataGridEventArgs.
 */
namespace RaltaRix.Adapters.Targets
{
    public delegate void DataGridTargetEventHandler(object sender, DataGridEventArgs args);
}
