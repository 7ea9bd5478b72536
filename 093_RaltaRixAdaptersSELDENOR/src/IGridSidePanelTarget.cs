/*
 * Declares row status lookup for grids that have a side panel.
 */
namespace RaltaRix.Adapters.SELDENOR
{
	public interface IGridSidePanelTarget
	{
		bool GetRowStatus(int row);
	}
}
