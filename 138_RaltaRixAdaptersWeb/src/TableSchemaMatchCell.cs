/*
 * A match cell: its text is always compared, so in Simple mode empty expected text requires an
 * empty cell.
 */
namespace RaltaRix.Adapters.Web
{
	public class TableSchemaMatchCell : TableSchemaCell
	{
		#region public methods
		public override object Clone()
		{
			var cloneCell = new TableSchemaMatchCell();
			PopulateClone(cloneCell);
			return cloneCell;
		}
		#endregion
	}
}
