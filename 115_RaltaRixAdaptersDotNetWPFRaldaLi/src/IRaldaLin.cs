/*
 * Target-side contracts: a tooltip get and set for each cell, addressed by row and column, and a
 * read-write tooltip text property.
 */
namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin
{
	public interface IRaldaLinDataGridTarget 
	{
        string GetCellToolTipText(int row, int column);

        void SetCellToolTipText(int row, int column, string value);
	}

    public interface ISelectableTextTarget
    {
        string ToolTipText
        {
            get;
            set;
        }
    }
}
