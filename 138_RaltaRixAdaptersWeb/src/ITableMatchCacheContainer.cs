// The match-cache container of a table or table section that TableMatchCache,
// TableMatchCacheSection, TableSchemaMatcher and the schema matches use, with the members they call.
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The match cache of a table or of one of its sections: the rows it spans and the sections matched in it.
	/// </summary>
	public interface ITableMatchCacheContainer
	{
		TableMatchCacheSectionList TableSections { get; }

		int FirstRowIndex { get; }

		int LastRowIndex { get; set; }

		void AddRowMatch(TableMatchCacheRow row, TableSchemaRow schema);

		void AddTableSectionMatch(TableMatchCacheSection tableSection);

		void ClearPendingMatches();

		void ApplyPendingMatches();
	}
}
