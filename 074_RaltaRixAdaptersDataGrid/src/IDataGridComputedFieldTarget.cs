namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by a DataGrid child target that shows a computed field (a value the grid computes,
	/// not a column of its data)
	/// </summary>
	public interface IDataGridComputedFieldTarget
	{
	}
}
