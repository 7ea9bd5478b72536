/*
 * A data cell: in Simple mode, empty expected text accepts any cell content.
 */
namespace RaltaRix.Adapters.Web
{
	public class TableSchemaDataCell : TableSchemaCell
	{
		#region public methods
		public override object Clone()
		{
			var clone = new TableSchemaDataCell();
			PopulateClone(clone);
			return clone;
		}
		#endregion
	}
}
