/*
 * Wraps a candidate table section match from the match cache together with the container it would
 * join. The container receives nothing until ApplyMatch passes it the section, so candidates that
 * are never applied leave it unchanged. LastRowIndex reads straight from the section.
 */
using System.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// A simple class to manage <c>TableSection</c> schema matches.
	/// </summary>
	internal class TableSectionSchemaMatch : ITableSchemaMatch
	{
		private TableMatchCacheSection mSection;
		private ITableMatchCacheContainer mContainer;

		/// <summary>
		/// Creates an instance of the schema match object.
		/// </summary>
		public TableSectionSchemaMatch(TableMatchCacheSection section, ITableMatchCacheContainer container)
		{
			mSection = section;
			mContainer = container;
		}

		/// <summary>
		/// Asks the container to add a new match when we want to commit it.
		/// </summary>
		public void ApplyMatch()
		{
			mContainer.AddTableSectionMatch(mSection);
		}

		/// <summary>
		/// The index of the last row that was part of this <c>TableSectionTarget</c>.
		/// </summary>
		/// <exclude />
		public int LastRowIndex
		{
			[DebuggerStepThrough]
			get
			{
				return mSection.LastRowIndex;
			}
		}
	}


}
