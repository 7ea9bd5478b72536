/*
 * Check box inside a grid cell, read and set by row and column, sharing the Check Box event name.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Check Box")]
    public interface IGridCellCheckBoxTarget : IControlTarget
    {
        bool GetChecked(int row, int column);
        void SetChecked(int row, int column, bool value);
    }
}
