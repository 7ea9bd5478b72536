/*
 * Provides the header kind of match cell, which differs from its base only in how it clones.
 */
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// A <c>TableSchemaCell</c> containing header information.
	/// </summary>
	public sealed class TableSchemaMatchHeadCell : TableSchemaMatchCell
	{
		/// <summary>
		/// Creates a clone of this <c>TableSchemaMatchHeadCell</c> instance.
		/// </summary>
		/// <returns>The clone of this <c>TableSchemaMatchHeadCell</c></returns>
		public override object Clone()
		{
			TableSchemaMatchHeadCell clone = new TableSchemaMatchHeadCell();
			// Creating the concrete head-cell type first keeps the copy a head cell, and
			// PopulateClone then fills it in.
			PopulateClone(clone);
			return clone;
		}

	}

}
