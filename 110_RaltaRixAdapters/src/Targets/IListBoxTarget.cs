/*
 * List box target that adds multiple selection through SelectedIndices and SetSelected, and
 * clicks, double clicks or scrolls to an item by index.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("List Box")]
    public interface IListBoxTarget : IListControlTarget
    {
        bool MultiSelect { get; }
        int Count { get; }
        int[] SelectedIndices { get; set; }
        void SetSelected(int index, bool value);
        void PerformClick(int index);
        void PerformDoubleClick(int index);
        void EnsureVisible(int index);
    }
}
