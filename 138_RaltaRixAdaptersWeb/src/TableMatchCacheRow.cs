/*
 * Wraps one HTML table row for matching. The constructor reads the row's cells and builds one
 * TableMatchCacheCell per physical cell. It then lays those cells out into a spaced array with one
 * entry per visual column, adding placeholder cells for columns covered by a colspan in this row
 * or by a rowspan from an earlier row. The spaced array is built from the previous row's spaced
 * array, which is fetched through the owning TableMatchCache, so row mIndex - 1 must already be
 * obtainable with its spaced array built. Once built, the spaced array serves GetCell, CellCount,
 * Cells and Match. Match assigns schema cells by visual column, and UnMatch clears them again.
 */
using System;
using System.Collections.Generic;
using mshtml;
using SHDocVw;

using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web 
{
	/// <summary>
	/// A low-level Html <tr> element that caches matching data for its cells.
	/// </summary>
	[Serializable]
	public class TableMatchCacheRow
	{
        /// <summary>
        /// Live cell collection of the HTML row, read once in the constructor; its Count fixes the
        /// length of mCells.
        /// </summary>
        private IIndexedCollection mHtmlCells;
        /// <summary>
        /// One cache cell per physical HTML cell, in source order; slot i wraps mHtmlCells[i].
        /// </summary>
        private TableMatchCacheCell[] mCells;
        /// <summary>
        /// One entry per visual column: physical cells sit at their starting column, and
        /// placeholders whose OriginatingCell points to the covering cell fill the other columns.
        /// It stays null until InitializeSpacedCells runs, and every accessor below indexes it
        /// directly.
        /// </summary>
        private TableMatchCacheCell[] mSpacedCellsArray;

        /// <summary>
        /// Set by Match and cleared by UnMatch; Matched is derived from whether it is null.
        /// </summary>
        private TableSchemaRow mSchema;
        private IHtmlTableRow mRow;
        /// <summary>
        /// Assigned by TableMatchCacheSection.ApplyPendingMatches when the row's match is
        /// committed; read by ToString.
        /// </summary>
        private TableMatchCacheSection mTableSection;

        /// <summary>
        /// Owning cache, used here only to reach the previous row for rowspan carry-over.
        /// </summary>
        private TableMatchCache mTable;
        /// <summary>
        /// Zero-based row position in the table; compared against StartRow and EndRow of cells to
        /// decide rowspan coverage and cell positions.
        /// </summary>
        private int mIndex;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="matchCache"></param>
        /// <param name="row"></param>
        /// <param name="index"></param>
        public TableMatchCacheRow(TableMatchCache matchCache, IHtmlTableRow row, int index)
        {
            mTable = matchCache;
            mRow = row;
            mIndex = index;
            mHtmlCells = mRow.Cells;

            // Sized to the physical cell count so InitializeCells can fill one slot per HTML cell.
            mCells = new TableMatchCacheCell[mHtmlCells.Count];
            // Each initialisation step is timed with DateTime.Now and reported as a verbose trace
            // under the MATCHING category; the timing does not affect the result.
            DateTime start = DateTime.Now;
            InitializeCells();
            TimeSpan diff = DateTime.Now - start;
            string msg = string.Format("InitializeCells in {0} milliseconds.", diff.TotalMilliseconds);
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.MATCHING, msg);

            start = DateTime.Now;
            // Has to run after InitializeCells, because it walks mCells and would otherwise meet
            // null entries.
            InitializeSpacedCells();
            diff = DateTime.Now - start;
            msg = string.Format("InitializeSpacedCells in {0} milliseconds.", diff.TotalMilliseconds);
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.MATCHING, msg);
        }

        private void InitializeCells()
        {
            // set up cache data for each cell in the row
            for (int i = 0; i < mHtmlCells.Count; i++)
            {
                // The array was freshly allocated in the constructor, so every slot is null here
                // and each physical cell gets a new cache cell with this row as its owner.
                if (mCells[i] == null) 
                {
                    mCells[i] = new TableMatchCacheCell((IHtmlTableCell)mHtmlCells[i], this);
                }
            }
        }

        private void InitializeSpacedCells()
        {
			/***************************************************
			 * Generates the mSpacedCellsArray  which contains references 
			 * to all cache cells in the row even for ones that are hidden 
			 * by a row span and contains referencess to the spanned cells 
			 * for the spanned cells.  This essentially a list that has the 
			 * position in the HTML table where the cell is presented to a 
			 * user.  
			 ****************************************************/
            if (mSpacedCellsArray == null)
            {
				// Contains all entities that have row span that start before the current row
				List<TableMatchCacheCell> priorRowSpans = new List<TableMatchCacheCell>(PriorRowspanCells);
                // Capacity is only a hint; the final length can exceed the physical cell count
                // once colspans and rowspans are added.
                List<TableMatchCacheCell> list = new List<TableMatchCacheCell>(mCells.Length);

				// Keeps track of the current physical column in the row
				int currentColumn = 0;
				// Loops over all cells in the row
                for (int sourceCellIndex = 0; sourceCellIndex < mCells.Length; sourceCellIndex++)
                {
                    // Example: if row 0 holds A (colspan 2) and B, A lands in column 0, a
                    // placeholder for A in column 1 and B in column 2, giving a spaced array of
                    // length 3.
                    TableMatchCacheCell sourceCell = mCells[sourceCellIndex];

				    //  This code block adds the row span cells to list
					//  this allows the row span cells to be added in the
					//  proper index.  It is important to add these cells first
					//  as the proper index will help with the span cells detection
					//  the the cells itself
                    for (int i = 0; i < priorRowSpans.Count; i++)
                    {
                        TableMatchCacheCell rowspanCell = priorRowSpans[i];
                        // Carried cells arrive in the previous row's column order, so each one
                        // starting at or before the current column belongs in front of the current
                        // physical cell. Example: A from row 0 with colspan 2 and rowspan 2
                        // carries two entries, both with StartColumn 0. At currentColumn 0 the
                        // first is added and the column becomes 1. The second then also qualifies
                        // (0 <= 1), so row 1's own first cell starts at column 2.
                        if (rowspanCell.StartColumn <= currentColumn)
                        {

                            // A fresh placeholder is created rather than reusing the previous
                            // row's entry, so this row can give it its own CellPosition. Its
                            // OriginatingCell is the previous row's entry, which may itself be a
                            // placeholder, forming a chain back to the starting row.
                            TableMatchCacheCell newCell = new TableMatchCacheCell(rowspanCell.Cell, rowspanCell.Row, rowspanCell.CellPosition);

                            newCell.StartColumn = rowspanCell.StartColumn;

                            newCell.OriginatingCell = rowspanCell;
                            // Position is computed for this row's Index, so the placeholder can be
                            // marked as a middle or bottom slot of the spanned block.
                            DefineCellPosition(newCell, currentColumn, Index);

                            // add to the end of the list
                            list.Insert(list.Count, newCell);

							// Each row span cell is added only once.
                            priorRowSpans.RemoveAt(i);
                            // Removing shifts later entries down, so i steps back to re-examine
                            // the same index; removal also stops a carried cell from being placed
                            // twice.
                            i--;
							currentColumn++;
                        }
                    }



					// Adds reference to the cell itself plus the references to the cell that are spanned but not phyiscally in teh row in the HTML
					// anywhere, but are shown as esisting
                    while (list.Count < currentColumn + sourceCell.ColumnSpan)
                    {
                        // The loop fills columns currentColumn through currentColumn + ColumnSpan
                        // - 1: the first slot holds the source cell itself and the rest get
                        // placeholders. A ColumnSpan of 0 adds nothing for this cell.
                        if (list.Count == currentColumn)
                        {
                            // StartColumn is written on the physical cell so later rows that
                            // inherit it through a rowspan know which column it began in.
                            sourceCell.StartColumn = currentColumn;
                            DefineCellPosition(sourceCell, list.Count, Index);

                            // add to the end of the list
                            list.Insert(list.Count, sourceCell);
                        } 
                        else 
                        {  // column span contributed by another cell

                            TableMatchCacheCell rowSpanCell = new TableMatchCacheCell(sourceCell.Cell, sourceCell.Row, sourceCell.CellPosition);
                            // Placeholders keep the source cell's start column while occupying
                            // slot list.Count, so DefineCellPosition sees them as not being the
                            // first column.
                            rowSpanCell.StartColumn = currentColumn;

                            rowSpanCell.OriginatingCell = sourceCell;
                            DefineCellPosition(rowSpanCell, list.Count, Index);

                            // add to the end of the list
                            list.Insert(list.Count, rowSpanCell);
                        }
                    }

                    // Advances past every column this cell covers, matching the number of entries
                    // just appended.
                    currentColumn += sourceCell.ColumnSpan;
                }

                // Adds the row span cells that follow the last physical cell in the row
                foreach (TableMatchCacheCell rowspanCell in priorRowSpans)
                {
                    // Carried cells starting beyond the last physical cell never passed the check
                    // above, so they are appended here in their remaining order; in a row with no
                    // physical cells, all carried cells end up here.
                    TableMatchCacheCell newCell = new TableMatchCacheCell(rowspanCell.Cell, rowspanCell.Row, rowspanCell.CellPosition);
                    newCell.StartColumn = rowspanCell.StartColumn;
                    newCell.OriginatingCell = rowspanCell;
                    DefineCellPosition(newCell, list.Count, Index);
                    list.Insert(list.Count, newCell);
                }

                // This fixed array is what the next row reads through PriorRowspanCells.
                mSpacedCellsArray = list.ToArray();
            }
        }

        /// <summary>
        /// Classifies one grid slot of a possibly spanned cell into one of sixteen
        /// TableCellPosition values using four tests: first row, last row, first column, last
        /// column. Example: a cell spanning rows 2 to 4 and columns 1 to 3, seen at row 3, column
        /// 3, is neither first nor last row and is the last column, so it becomes RightCenter. An
        /// unspanned cell passes all four tests and becomes Default.
        /// </summary>
        private static void DefineCellPosition(TableMatchCacheCell cell, int currentColumn, int currentRow)
        {
            bool rowBegin = currentRow == cell.StartRow;
            bool rowEnd = currentRow == cell.EndRow;
            bool colBegin = currentColumn == cell.StartColumn;
            bool colEnd = currentColumn == cell.EndColumn;

            // Single-row case: only the column tests decide between Default, Left, Right and
            // CenterHorizontal.
            if (rowBegin && rowEnd)
            {
                if (colBegin && colEnd)
                {
                    cell.CellPosition = TableCellPosition.Default;
                }
                else if (colBegin)
                {
                    cell.CellPosition = TableCellPosition.Left;
                }
                else if (colEnd)
                {
                    cell.CellPosition = TableCellPosition.Right;
                }
                else
                {
                    cell.CellPosition = TableCellPosition.CenterHorizontal;
                }
            }
            else if (rowBegin)
            {
                if (colBegin && colEnd)
                {
                    cell.CellPosition = TableCellPosition.Top;
                }
                else if (colBegin)
                {
                    cell.CellPosition = TableCellPosition.TopLeft;
                }
                else if (colEnd)
                {
                    cell.CellPosition = TableCellPosition.TopRight;
                }
                else
                {
                    cell.CellPosition = TableCellPosition.TopCenter;
                }
            }
            else if (rowEnd)
            {
                if (colBegin && colEnd)
                {
                    cell.CellPosition = TableCellPosition.Bottom;
                }
                else if (colBegin)
                {
                    cell.CellPosition = TableCellPosition.BottomLeft;
                }
                else if (colEnd)
                {
                    cell.CellPosition = TableCellPosition.BottomRight;
                }
                else
                {
                    cell.CellPosition = TableCellPosition.BottomCenter;
                }
            }
            else // interior cells
            {

                if (colBegin && colEnd)
                {
                    cell.CellPosition = TableCellPosition.CenterVertical;
                }
                else if (colBegin)
                {
                    cell.CellPosition = TableCellPosition.LeftCenter;
                }
                else if (colEnd)
                {
                    cell.CellPosition = TableCellPosition.RightCenter;
                }
                else
                {
                    cell.CellPosition = TableCellPosition.Center;
                }
            }
        }

        /// <summary>
        /// Yields the previous row's spaced entries, physical or placeholder, whose EndRow reaches
        /// this row's index, in the previous row's column order; for row 0 it yields nothing. As an
        /// iterator it runs only when InitializeSpacedCells copies it into a list.
        /// </summary>
        private IEnumerable<TableMatchCacheCell> PriorRowspanCells 
        {
            get
            {
                if (mIndex != 0) 
                {
                    // Iterates the previous row's spaced array, so that row's
                    // InitializeSpacedCells must already have run.
                    TableMatchCacheCell[] previousRowCells = mTable.GetRow(mIndex - 1).SpacedCellsArray;
                    foreach (TableMatchCacheCell cell in previousRowCells)
                    {
						if(cell.EndRow >= mIndex)
						{
							yield return cell;
						}
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cell at the specified position in the table.
        /// This will handle rowspans and colspans.
        /// </summary>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        public TableMatchCacheCell GetCell(int cellIndex)
        {
            // The index is a visual column, not a physical cell index; values outside 0 to
            // CellCount - 1 throw IndexOutOfRangeException.
            return mSpacedCellsArray[cellIndex];
        }

        /// <summary>
        /// Gets the number of cells in the row.  This coutn includes
        /// row-spanning cells.
        /// </summary>
        public int CellCount 
        {
            get { return mSpacedCellsArray.Length; }
        }

        /// <summary>
        /// Enumerates the cells of the row, including spanned cells.
        /// </summary>
        public IEnumerable<TableMatchCacheCell> Cells
        {
            get
            {
                for (int cellIndex = 0; cellIndex < mSpacedCellsArray.Length; cellIndex++)
                {
                    yield return GetCell(cellIndex);
                }
            }
        }


		public TableSchemaRow Schema 
		{
			get { return mSchema; }
			set { mSchema = value; }
		}

		
		public TableMatchCacheCell[] SpacedCellsArray
		{
			get { return mSpacedCellsArray; }
		}

		/// <summary>
		/// Gets the source HTML row of this cached row.
		/// </summary>
		public IHtmlTableRow Row 
		{
			get { return mRow; }
		}

        /// <summary>
        /// Gets the index of this cached object within the parent cached table.
        /// </summary>
        public int Index 
        {
            get { return mIndex; }
        }


        public TableMatchCacheSection TableSection 
        {
            get { return mTableSection; }
            set { mTableSection = value; }
        }

		#region Matching methods

		/// <summary>
		/// Gets a true if this cache object has been matched (to a schema object).
		/// </summary>
		public bool Matched
		{
			get { return mSchema != null; }
		}

		/// <summary>
		/// Removes all matches including any cached in TableMatchCacheCell.
		/// </summary>
		public void UnMatch()
		{
            mSchema = null;

            // Walks Cells, so placeholders are cleared along with physical cells.
            foreach (TableMatchCacheCell cell in Cells)
            {
                cell.UnMatch();
            }
        }

        /// <summary>
        /// Matches the row with its schema instance.
        /// </summary>
        /// <param name="rowSchema"></param>
        public void Match(TableSchemaRow rowSchema)
        {
            // Clearing first means no cell keeps a schema from an earlier match when the new
            // schema does not cover its column.
            if (Matched)
            {
                UnMatch();
            }

            mSchema = rowSchema;

            // match cells later so they can use the column positions from
            //  the row

            // because we've already got the column index, we can match cells by column index rather
            //  than by position as the column representation will have the proper indices
            //  for additional recongnition of rows
            foreach (TableSchemaCell schemaCell in rowSchema.Cells)
            {
                // Schema cells are placed by their Column into the spaced array, and columns
                // beyond this row's width are skipped silently. A placeholder can receive a schema
                // cell just like a physical cell.
                if (schemaCell.Column < this.SpacedCellsArray.Length)
                {
                    TableMatchCacheCell cell = this.SpacedCellsArray[schemaCell.Column];
                    if (cell != null)
                    {
                        cell.Schema = schemaCell;
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Returns a string representation of the cache row.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = "TableMatchCacheRow: " +
                "Index: " + mIndex.ToString() + ", " +
                "Matched: " + Matched.ToString();

            // The section name appears only after a section has been assigned.
            if (mTableSection != null)
            {
                result += ", Table Section: " + mTableSection.Name;
            }

            return result;
        }
    }
}
