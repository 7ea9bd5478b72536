using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Table Match Cache
	/// </summary>
	[Serializable]
	public class TableMatchCache : ITableMatchCacheContainer
	{
		private IHtmlTable mTable;
		private IIndexedCollection mHtmlRows;
		private TableMatchCacheRow[] mRows;
		private TableMatchCacheSectionList mTableSections;
		private List<TableMatchCacheSection> mPendingTableSectionMatches;
		private Dictionary<TableMatchCacheRow, TableSchemaRow> mPendingRowMatches;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="table">HTML table</param>
		public TableMatchCache(IHtmlTable table)
		{
			mTable = table;
			mHtmlRows = table.Rows;

			mTableSections = new TableMatchCacheSectionList();
			mRows = new TableMatchCacheRow[mHtmlRows.Count];
			mPendingRowMatches = new Dictionary<TableMatchCacheRow, TableSchemaRow>();
			mPendingTableSectionMatches = new List<TableMatchCacheSection>();
		}

		#region Retreiving Information
		/// <summary>
		/// Get Row.
		/// </summary>
		/// <param name="rowIndex">Row index to retreive</param>
		/// <returns>Row match cache</returns>
		[DebuggerStepThrough]
		public TableMatchCacheRow GetRow(int rowIndex)
		{
			TableMatchCacheRow row = mRows[rowIndex];
			if (row == null)
			{
				row = new TableMatchCacheRow(this, (IHtmlTableRow)mHtmlRows[rowIndex], rowIndex);
				mRows[rowIndex] = row;
			}
			return row;
		}

		/// <summary>
		/// Get Cell.
		/// </summary>
		/// <param name="rowIndex">Row in which Cell resides</param>
		/// <param name="cellIndex">Cell to retrieve</param>
		/// <returns>Cell match cache</returns>
		[DebuggerStepThrough]
		public TableMatchCacheCell GetCell(int rowIndex, int cellIndex)
		{
			return GetRow(rowIndex).GetCell(cellIndex);
		}

		/// <summary>
		/// Row Count.
		/// </summary>
		public int RowCount
		{
			[DebuggerStepThrough]
			get
			{
				return mRows.Length;
			}
		}

		/// <summary>
		/// Enumerable Rows Collection
		/// </summary>
		public IEnumerable<TableMatchCacheRow> Rows
		{
			[DebuggerStepThrough]
			get
			{
				for (int i = 0; i < mRows.Length; i++)
				{
					yield return GetRow(i);
				}
			}
		}

		/// <summary>
		/// Enumerable Table Sections Collection
		/// </summary>
		public TableMatchCacheSectionList TableSections
		{
			[DebuggerStepThrough]
			get
			{
				return mTableSections;
			}
		}

		/// <summary>
		/// Find Table Section by Schema
		/// </summary>
		/// <param name="schema">Schema</param>
		/// <returns>TableMatchCacheSection</returns>
		public TableMatchCacheSection FindTableSectionBySchema(TableSchemaSection schema)
		{
			return FindTableSectionBySchema(schema, mTableSections);
		}

		/// <summary>
		/// Find Matching Cache Cell
		/// </summary>
		/// <param name="schema">Schema</param>
		/// <returns>Match Cell</returns>
		public TableMatchCacheCell FindMatchingCacheCell(TableSchemaCell schema)
		{
			for (int i = 0; i < RowCount; i++)
			{
				TableMatchCacheRow cacheRow = GetRow(i);
				for (int j = 0; j < cacheRow.CellCount; j++)
				{
					TableMatchCacheCell cell = cacheRow.GetCell(j);
					if (cell.Schema == schema)
						return cell;
				}
			}
			return null;
		}

		/// <summary>
		/// Find Matching Cache Row.
		/// </summary>
		/// <param name="schema">Schema.</param>
		/// <returns>Row cache.</returns>
		public TableMatchCacheRow FindMatchingCacheRow(TableSchemaRow schema)
		{
			for (int i = 0; i < RowCount; i++)
			{
				TableMatchCacheRow cacheRow = GetRow(i);
				if (cacheRow.Schema == schema)
					return cacheRow;
			}
			return null;
		}

		/// <summary>
		/// Find First Instance of Table Section
		/// </summary>
		/// <param name="cellSchema">Cell Schema</param>
		/// <returns>Table Match Cache</returns>
		public TableMatchCacheSection FindFirstInstanceOfTableSection(TableSchemaCell cellSchema)
		{
			TableMatchCacheCell cell = FindMatchingCacheCell(cellSchema);
			if (cell != null)
				return FindFirstInstanceOfTableSection(cell.Row.Schema);
			return null;
		}

		/// <summary>
		/// Find First Instance of Table Section
		/// </summary>
		/// <param name="rowSchema">Row Schema</param>
		/// <returns>Table Match Cache</returns>
		public TableMatchCacheSection FindFirstInstanceOfTableSection(TableSchemaRow rowSchema)
		{
			TableMatchCacheRow row = FindMatchingCacheRow(rowSchema);
			if (row != null)
				return FindFirstInstanceOfTableSection(row.TableSection);
			return null;
		}

		/// <summary>
		/// Find First Instance of Table Section
		/// </summary>
		/// <param name="tableSection">Table Section</param>
		/// <returns>Table Match Cache</returns>
		public TableMatchCacheSection FindFirstInstanceOfTableSection(TableMatchCacheSection tableSection)
		{
			TableSchemaSection tableSchemaSection = null;
			if (tableSection != null)
				tableSchemaSection = tableSection.Schema;
			return FindTableSectionBySchema(tableSchemaSection);
		}

		/// <summary>
		/// First Row Index.
		/// </summary>
		public int FirstRowIndex
		{
			[DebuggerStepThrough]
			get { return 0; }
		}

		/// <summary>
		/// Last Row Index.
		/// </summary>
		public int LastRowIndex
		{
			[DebuggerStepThrough]
			get { return RowCount - 1; }
			[DebuggerStepThrough]
			set { }
		}
		#endregion

		#region Manipulating Rows
		/// <summary>
		/// UnMatch
		/// </summary>
		public void UnMatch()
		{
			ClearPendingMatches();
			mTableSections.Clear();
			foreach (TableMatchCacheRow row in Rows)
			{
				row.UnMatch();
				row.TableSection = null;
			}
		}

		/// <summary>
		/// Add RowMatch
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="schema">Schema</param>
		[DebuggerStepThrough]
		public void AddRowMatch(TableMatchCacheRow row, TableSchemaRow schema)
		{
			mPendingRowMatches.Add(row, schema);
		}

		/// <summary>
		/// Add Table Section Match
		/// </summary>
		/// <param name="tableSection">Table Section</param>
		[DebuggerStepThrough]
		public void AddTableSectionMatch(TableMatchCacheSection tableSection)
		{
			mPendingTableSectionMatches.Add(tableSection);
		}

		/// <summary>
		/// Clear Pending Matches
		/// </summary>
		public void ClearPendingMatches()
		{
			mPendingRowMatches.Clear();
			mPendingTableSectionMatches.Clear();
		}

		/// <summary>
		/// Apply Pending Matches
		/// </summary>
		public void ApplyPendingMatches()
		{
			foreach (KeyValuePair<TableMatchCacheRow, TableSchemaRow> pendingRowMatch in mPendingRowMatches)
			{
				pendingRowMatch.Key.Match(pendingRowMatch.Value);
				pendingRowMatch.Key.TableSection = null;
			}
			mTableSections.AddRange(mPendingTableSectionMatches);
			foreach (TableMatchCacheSection pendingTableSection in mPendingTableSectionMatches)
			{
				pendingTableSection.ApplyPendingMatches();
			}
			mPendingRowMatches.Clear();
			mPendingTableSectionMatches.Clear();
		}
		#endregion

		#region Updating Table Targets
		/// <summary>
		/// Apply MatchCacheToTable.
		/// Rebuilds the TableSectionTargets collection in response to this match cache.
		/// </summary>
		public void ApplyMatchCacheToTable()
		{
			HtmlTableElement tableElement = mTable as HtmlTableElement;
			if (tableElement == null)
				throw new InvalidOperationException("ApplyMatchCacheToTable cannot be called when using an out of process table proxy.");
			tableElement.TableSectionTargets.Clear();
			UpdateTableElementTargets(this, tableElement);
		}

		private static TableMatchCacheSection FindTableSectionBySchema(TableSchemaSection schema, IEnumerable<TableMatchCacheSection> tableSections)
		{
			foreach (TableMatchCacheSection tableSectionMatchCache in tableSections)
			{
				if (tableSectionMatchCache.Schema == schema)
					return tableSectionMatchCache;
				TableMatchCacheSection found = FindTableSectionBySchema(schema, tableSectionMatchCache.TableSections);
				if (found != null)
					return found;
			}
			return null;
		}

		private int UpdateTableElementTargets(ITableMatchCacheContainer container, ITarget parentTarget)
		{
			int startRow = container.FirstRowIndex;
			HtmlTableElement tableElement = mTable as HtmlTableElement;
			if (tableElement == null)
				throw new InvalidOperationException("UpdateTableElementTargets cannot be called when using an out of process table proxy.");

			foreach (TableMatchCacheSection tableSectionMatchCache in container.TableSections)
			{
				UpdateRowAndCellTargets(parentTarget, startRow, tableSectionMatchCache.FirstRowIndex - 1);
				TableSectionTarget tableSection = (TableSectionTarget)tableElement.TargetContainer.CreateTarget(typeof(TableSectionTarget));
				tableSection.Initialize(tableElement, tableSectionMatchCache.FirstRowIndex, parentTarget, tableSectionMatchCache.Schema);
				tableSection.LastRowIndex = tableSectionMatchCache.LastRowIndex;

				if (parentTarget is TableSectionTarget)
					((parentTarget as TableSectionTarget)).Targets.Add(tableSection);
				else
					tableElement.TableSectionTargets.Add(tableSection);
				startRow = UpdateTableElementTargets(tableSectionMatchCache, tableSection);
			}
			startRow = UpdateRowAndCellTargets(parentTarget, startRow, container.LastRowIndex) + 1;
			return startRow;
		}

		private int UpdateRowAndCellTargets(ITarget parentTarget, int firstRow, int lastRow)
		{
			TableSectionTarget tableSection = parentTarget as TableSectionTarget;
			for (int i = firstRow; i <= lastRow; i++)
			{
				TableMatchCacheRow currentRowMatchCache = GetRow(i);
				HtmlTableRowElement currentRowTarget = currentRowMatchCache.Row as HtmlTableRowElement;
				if (currentRowTarget == null)
					throw new InvalidOperationException("UpdateRowAndCellTargets cannot be called when using an out of process table proxy.");
				
				currentRowTarget.RowSchema = currentRowMatchCache.Schema;
				currentRowTarget.TableSectionTarget = tableSection;
				if (tableSection != null)
					tableSection.Targets.Add(currentRowTarget);

				for (int j = 0; j < currentRowMatchCache.CellCount; j++)
				{
					TableMatchCacheCell cellMatchCache = currentRowMatchCache.GetCell(j);
					HtmlTableCellElement cellTarget = cellMatchCache.Cell as HtmlTableCellElement;
					if (cellTarget == null)
						throw new InvalidOperationException("UpdateRowAndCellTargets cannot be called when using an out of process table proxy.");
					cellTarget.CellSchema = cellMatchCache.Schema;
					if (cellTarget.CellSchema is TableSchemaDataCell)
					{
						currentRowTarget.DataCells.Add(cellTarget);
						if (tableSection != null)
							tableSection.DataCellTargets.Add(cellTarget);
					}
					else
					{
						currentRowTarget.MatchCells.Add(cellTarget);
						if (tableSection != null)
							tableSection.MatchCellTargets.Add(cellTarget);
					}
				}
			}
			return lastRow;
		}
		#endregion

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns>String</returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			return "TableMatchCache: RowCount:" + RowCount.ToString();
		}
	}
}
