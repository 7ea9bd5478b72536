/*
 * Exposes a settable selected item as a string; it derives from no target interface.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IListControlExTarget
    {
        string SelectedItem { get; set; }
    }
}
