/*
 * List control target for combo boxes that adds an item count.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Combo Box")]
    public interface IComboBoxTarget : IListControlTarget
    {
        int Count { get; }
    }
}
