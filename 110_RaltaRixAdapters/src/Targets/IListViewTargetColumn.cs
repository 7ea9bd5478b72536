/*
 * A list view column described by its index and text.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IListViewTargetColumn
    {
        int Index { get; }
        string Text { get; }
    }
}
