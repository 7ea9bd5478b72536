/*
 * A header data cell, matched and written to JSON exactly as a data cell is.
 */
namespace RaltaRix.Adapters.Web
{
	public sealed class TableSchemaDataHeadCell : TableSchemaDataCell
	{
		#region public methods
		public override object Clone()
		{
			var cloneHeadCell = new TableSchemaDataHeadCell();
			PopulateClone(cloneHeadCell);
			return cloneHeadCell;
		}
		#endregion
	}
}
