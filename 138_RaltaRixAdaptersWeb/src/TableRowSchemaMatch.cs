/*
 * Records a pending pairing of one cache row with one schema row, together with the container it
 * belongs to. ApplyMatch hands the pair to the container's AddRowMatch instead of matching the row
 * directly, so for a TableMatchCacheSection the row is matched only when that section's
 * ApplyPendingMatches runs.
 */
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents a match instance between a schema row and 
    ///  a cache row.
	/// </summary>
	internal class TableRowSchemaMatch : ITableSchemaMatch
    {
        private TableSchemaRow mSchema;
        private TableMatchCacheRow mRow;
		private ITableMatchCacheContainer mContainer;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="row"></param>
        /// <param name="container"></param>
        public TableRowSchemaMatch(TableSchemaRow schema, TableMatchCacheRow row, ITableMatchCacheContainer container)
        {
            mSchema = schema;
            mRow = row;
			mContainer = container;
        }

        #region ITableSchemaMatch impl

        /// <summary>
        /// Applies the match to the cache.
        /// </summary>
        public void ApplyMatch()
        {
            mContainer.AddRowMatch(mRow, mSchema);
        }

        /// <summary>
        /// Gets the index of the last row represented by this match.
        /// </summary>
        public int LastRowIndex
        {
            // A row match covers a single row, so its last row is the row's own Index.
            get { return mRow.Index; }
        }
        #endregion
	}
}
