/*
 * Decides whether an HTML table, read through a TableMatchCache, fits a schema made of rows and of
 * sections that may be nested, optional or repeatable, and records why it does not. GetMatches
 * walks a schema container's Layout from the context's SchemaPartIndex, using one table row per
 * schema row and passing sections to MatchTableSectionInstances. That method repeats a section
 * while it matches, and stops early when lookahead finds that the enclosing schema could take the
 * current row instead. Matches are collected as ITableSchemaMatch objects and applied only in
 * PostMatching, so lookahead probes and failed section instances never reach the cache.
 * PerpareForMatching resets the shared state (final row, lookahead flag and failure list) at the
 * start of each public call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	public sealed class TableSchemaMatcher
	{
		#region member vars
        /// <summary>
        /// Not readonly because lookahead swaps it for mLookaheadMatchFailureDetails for a while,
        /// keeping probe failures out of the reported list.
        /// </summary>
        private List<TableSchemaMatchFailure> mMatchFailureDetails;
        /// <summary>
        /// Receives failures recorded during lookahead probes; it is not exposed by any property.
        /// </summary>
        private readonly List<TableSchemaMatchFailure> mLookaheadMatchFailureDetails;
        private readonly IHtmlTable mTable;
        private TableMatchCache mMatchingCache;
        private bool mLookaheadEnabled;
        private bool mIsMatch;
        /// <summary>
        /// Index of the last table row the schema is allowed to use; any row index above it counts
        /// as the end of the table.
        /// </summary>
        private int mFinalRowToMatch;
		#endregion
		
		#region constructors

        public TableSchemaMatcher(IHtmlTable table) : this(table, new TableMatchCache(table))
        {
            mTable = table;
        }
        
		public TableSchemaMatcher(IHtmlTable tableElement, TableMatchCache matchingCache)
		{
            mMatchFailureDetails = new List<TableSchemaMatchFailure>();
            mLookaheadMatchFailureDetails = new List<TableSchemaMatchFailure>();
			// A null cache is replaced by one built from the table element.
			if (matchingCache != null)
			{
				mMatchingCache = matchingCache;
			}
			else
			{
				mMatchingCache = new TableMatchCache(tableElement);
			}
		}
		#endregion

		#region properties
		
		/// <summary>
		/// Result of the most recent PerformMatching call; false until one runs.
		/// </summary>
		public bool IsMatch
		{
			[DebuggerStepThrough]
			get
			{
				return mIsMatch;
			}
		}

        /// <summary>
        /// Returns the live list. The next matching call clears it, and after a successful match it
        /// is empty.
        /// </summary>
        public IList<TableSchemaMatchFailure> MatchFailureDetails
        {
            [DebuggerStepThrough]
            get
			{
                return mMatchFailureDetails;
			}
        }
        
        public TableMatchCache MatchingCache
        {
            [DebuggerStepThrough]
            get
            {
                // GetMatches reads table rows from this cache, so replacing it between calls
                // changes which rows are matched.
                return mMatchingCache;
            }
            [DebuggerStepThrough]
            set
            {
                mMatchingCache = value;
            }
        }
		#endregion		

		#region public methods
		/// <summary>
		/// Matches the whole table. The final row is RowCount - 1, so the schema must use every
		/// row: a 5-row table matches only if the last match ends at row 4.
		/// </summary>
		public bool PerformMatching(TableSchema schema)
		{
            PerpareForMatching(mMatchingCache.RowCount - 1, schema.EnableLookaheadMatching);

            TableMatchingContext context = new TableMatchingContext();
		    context.SchemaContainer = schema;
		    context.MatchCacheContainer = mMatchingCache;
            List<ITableSchemaMatch> matches;
            mIsMatch = GetMatches(context, out matches);
		    // GetMatches can succeed with rows still unused, and collecting no matches at all also
		    // counts as a failure.
		    if(mIsMatch && matches.Count > 0)
            {
		        mIsMatch = matches[matches.Count - 1].LastRowIndex == mFinalRowToMatch;
            }
            else
            {
                mIsMatch = false;
            }

		    // Matches are applied even when the overall match fails, so partial results still
		    // reach the cache.
		    PostMatching(matches, true);
		    
			return mIsMatch;
		}

        /// <summary>
        /// Matches one section again inside an existing container, ending no later than lastRow.
        /// The container's pending matches are cleared first, and the new matches are applied only
        /// if the section matched.
        /// </summary>
        public bool PerformMatching(TableMatchCacheSection tableSection, int firstRow, int lastRow, ITableMatchCacheContainer container, bool lookaheadEnabled)
        {
            PerpareForMatching(lastRow, lookaheadEnabled);
            container.ClearPendingMatches();            
            
            int lastSectionInstanceLastRow;

            var matches = new List<ITableSchemaMatch>();
            // Wraps the section in a new container holding only that part, so GetMatches matches
            // just this section.
            TableMatchingContext context = GenerateContextForPartialMatch(container, tableSection);
            mIsMatch = MatchTableSectionInstances(firstRow, tableSection.Schema, container, context, matches, out lastSectionInstanceLastRow);
         
            PostMatching(matches, false);

		    return mIsMatch;
		}
	    #endregion
	    
        #region private methods
        /// <summary>
        /// Must run before every pass, because the matcher can be reused and the recursive methods
        /// read these fields throughout.
        /// </summary>
        private void PerpareForMatching(int finalRowToMatch,  bool lookaheadEnabled)
        {
            mIsMatch = false;
            mMatchFailureDetails.Clear();
            mFinalRowToMatch = finalRowToMatch;
            mLookaheadEnabled = lookaheadEnabled;
        }
        
        private void PostMatching(IEnumerable<ITableSchemaMatch> matches, bool applyMatchesInFailure)
        {
            if (applyMatchesInFailure || mIsMatch)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB,  "TableSchemaMatcher.PostMatching - Applying matches to match cache");
                foreach (var match in matches)
                {
                    match.ApplyMatch();
                }
            }
                        
            // On success the failure list is emptied, since failures from alternatives that were
            // tried and abandoned no longer apply.
            if (mIsMatch)
            {
                mMatchFailureDetails.Clear();
            }
        }

	    /// <summary>
	    /// Matches consecutive instances of a section from startRow, each one starting on the row
	    /// after the previous one ends. lastRow starts at startRow - 1, so when no instance matches
	    /// the caller resumes at startRow. Returns false only when nothing matched and the section
	    /// is required.
	    /// </summary>
	    private bool MatchTableSectionInstances(int startRow, TableSchemaSection sectionSchema, ITableMatchCacheContainer container, TableMatchingContext parentContext, List<ITableSchemaMatch> matches, out int lastRow)
		{
            int count = 0;
            lastRow = startRow - 1;
		    do
		    {
	            TableMatchingContext context = new TableMatchingContext();
                context.Row = lastRow + 1;
                context.SchemaContainer = sectionSchema;
                context.ParentContext = parentContext;
                // Before each instance after the first, if the remaining outer schema would match
                // at this row, the repetition stops and leaves the row to it; the first instance
                // is always tried.
                if(count > 0 && LookAheadMatchExists(context, sectionSchema))
                {
                    break;
                }

                List<ITableSchemaMatch> newMatches;
                TableMatchCacheSection sectionMatchingCache = MatchTableSectionInstance(sectionSchema, context,
                                                                                        container, out newMatches);
                // A failed instance ends the repetition, and its collected matches are dropped.
                if (sectionMatchingCache == null)
                {
                    break;
                }
                // The section match goes into the list ahead of its inner matches, so PostMatching
                // applies it first.
                matches.Add(new TableSectionSchemaMatch(sectionMatchingCache, container));
                matches.AddRange(newMatches);
                lastRow = sectionMatchingCache.LastRowIndex;
                count++;
		    } while (lastRow < mFinalRowToMatch && sectionSchema.Repeatable);
		    
		    if (count == 0 && !sectionSchema.Optional)
		    {
                mMatchFailureDetails.Add(new TableSchemaMatchFailure(startRow, sectionSchema, "Table Section '" + sectionSchema.Name + "' could not be found, and was not optional."));
		        return false;
		    }
		    return true;
		}

        private bool LookAheadMatchExists(TableMatchingContext context, TableSchemaSection escapedTableSection)
        {
            if(!mLookaheadEnabled)
            {
                return false;
            }
            List<TableSchemaMatchFailure> oldfailureDetails = mMatchFailureDetails;
            // don't log lookaheadmatch failures 
            mMatchFailureDetails = mLookaheadMatchFailureDetails;
            try
            {
                return LookAheadMatchParentContext(context, escapedTableSection);
            }
            finally
            {
                mMatchFailureDetails = oldfailureDetails;
            }
        }
        
        /// <summary>
        /// Probes each enclosing level using a clone of the parent context moved to the current
        /// row. First it asks whether the parent's current section could start another instance
        /// here, provided it is repeatable and is not the section being repeated. Then it asks
        /// whether the rest of the parent schema, from its next part on, matches here. Then it
        /// recurses outward. Matches found are discarded; only the yes or no is used.
        /// </summary>
        private bool LookAheadMatchParentContext(TableMatchingContext context, TableSchemaSection escapedTableSection)
        {
            if (context.ParentContext == null)
            {
                return false;
            }
            var parentContext = (TableMatchingContext) context.ParentContext.Clone();
            // LookaheadLevel counts how many levels out the probe has gone; ShouldPerformLookahead
            // limits section probes with it.
            parentContext.LookaheadLevel++;
            parentContext.Row = context.Row;
            var currentSchema = parentContext.SchemaContainer.Layout[parentContext.SchemaPartIndex] as TableSchemaSection;

            List<ITableSchemaMatch> discardMatches;
            if (currentSchema != null  && currentSchema.Repeatable && !ReferenceEquals(currentSchema, escapedTableSection)  && ShouldPerformLookahead(parentContext) && GetMatches(parentContext, out discardMatches))
            {
                return true;
            }
            // Only runs when the parent has a later part; if it has none, the check moves on to
            // the next level out.
            if (parentContext.SchemaPartIndex < parentContext.SchemaContainer.Layout.Count - 1)
            {
                parentContext.SchemaPartIndex++;
                List<ITableSchemaMatch> discardMatches2;                
                if (ShouldPerformLookahead(parentContext) && GetMatches(parentContext, out discardMatches2))
                {
                    return true;
                }
            }
            if (LookAheadMatchParentContext(parentContext, escapedTableSection))
            {
                return true;
            }
            return false;
        }

        private static TableMatchingContext GenerateContextForPartialMatch(ITableMatchCacheContainer container, TableMatchCacheSection tableSection)
        {
            TableMatchingContext context = new TableMatchingContext();
            context.MatchCacheContainer = container;
            // A table container gets a TableSchema wrapper and any other container gets a
            // TableSchemaSection.
            if(container is TableMatchCache)
            {
                context.SchemaContainer = new TableSchema();
            }
            else
            {
                context.SchemaContainer = new TableSchemaSection();
            }            
            context.SchemaContainer.Layout.Add(tableSection.Schema);
        	return context;
        }
	    
        /// <summary>
        /// A schema row is probed only if it has at least one match cell. Any other part is probed
        /// only while LookaheadLevel is 2 or less, so a section three levels out is never probed.
        /// </summary>
        private static bool ShouldPerformLookahead(TableMatchingContext context)
        {
            ITableSchemaPart currentPart = context.SchemaContainer.Layout[context.SchemaPartIndex];
            var matchRow = currentPart as TableSchemaRow;
            if (matchRow != null)
            {
                return matchRow.MatchCells.Count > 0;
            }
            if(context.LookaheadLevel > 2)
            {
                return false;
            }
            return true;
        }

	    /// <summary>
	    /// Creates a section match record that starts at context.Row and is linked to the parent
	    /// section, if any. The context is pointed at this record so that GetMatches sets its
	    /// LastRowIndex. Returns null on failure so the caller stops repeating.
	    /// </summary>
	    private TableMatchCacheSection MatchTableSectionInstance(TableSchemaSection sectionSchema, TableMatchingContext context, ITableMatchCacheContainer container, out List<ITableSchemaMatch> matches)
        {
            var tableMatch = new TableMatchCacheSection();
            tableMatch.Schema = sectionSchema;
            tableMatch.FirstRowIndex = context.Row;
            tableMatch.ParentTableSection = container as TableMatchCacheSection;
            context.MatchCacheContainer = tableMatch;
            return GetMatches(context, out matches) ? tableMatch : null;
        }
        /// <summary>
        /// Performs the matching
        /// </summary>
        /// <param name="context">The matchingcontext for the matching</param>
        /// <param name="matches">new matches found</param>
        /// <returns>Whether the remaining schema matched</returns>
        private bool GetMatches(TableMatchingContext context, out List<ITableSchemaMatch> matches)
        {
            ITableMatchCacheContainer currentMatchContainer = context.MatchCacheContainer;
            ITableSchemaContainer currentSchemaContainer = context.SchemaContainer;
            // Rows are counted locally, but context.SchemaPartIndex is advanced in place, so the
            // context shows how far the schema got.
            int rowIndex = context.Row;

            matches = new List<ITableSchemaMatch>();
            
            // iterate over this particular schema
            while (context.SchemaPartIndex < currentSchemaContainer.Layout.Count)
            {
                
                ITableSchemaPart currentSchemaPart = currentSchemaContainer.Layout[context.SchemaPartIndex];
                if (currentSchemaPart is TableSchemaRow)
                {
                    // Schema rows are still left but the allowed row range is used up.
                    if (rowIndex > mFinalRowToMatch)
                    {
                        mMatchFailureDetails.Add(new TableSchemaMatchFailure(rowIndex, currentSchemaPart, "End of the table has been reached, but there still is more unmatched table schema"));
                        
                        return false;
                    }
                    // The row is always taken from the matcher's MatchingCache; the container only
                    // receives the resulting match.
                    if(!MatchRow((TableSchemaRow)currentSchemaPart, MatchingCache.GetRow(rowIndex), currentMatchContainer, matches))
                    {
                        return false;
                    }
                    
                    rowIndex++;
                    // A matched row clears earlier failures, so only failures recorded after the
                    // last matched row remain.
                    mMatchFailureDetails.Clear();
                }
                else if (currentSchemaPart is TableSchemaSection)
                {
                    var sectionSchema = (TableSchemaSection)currentSchemaPart;
                    if (rowIndex > mFinalRowToMatch)
                    {
                        // An optional section past the end is skipped, while a required one fails.
                        if (!sectionSchema.Optional)
                        {
                            mMatchFailureDetails.Add(new TableSchemaMatchFailure(rowIndex, currentSchemaPart, "End of the table has been reached, but there still is more unmatched table schema"));
                            return false;
                        }
                    }
                    else
                    {
                        int lastSectionInstanceLastRow;
                    
                        if(!MatchTableSectionInstances(rowIndex, sectionSchema, currentMatchContainer, context, matches, out lastSectionInstanceLastRow))
                        {
                            return false;
                        }

                        // Resumes after the last row any instance used; when no instance matched,
                        // this is rowIndex again.
                        rowIndex = lastSectionInstanceLastRow + 1;
                    }
                }
                context.SchemaPartIndex++;
            }
			// Extends the container's last row to the last row used here and never shrinks it.
			// Example: using rows 3–5 leaves rowIndex at 6 and LastRowIndex at least 5.
			if (currentMatchContainer.LastRowIndex < rowIndex - 1)
			{
				currentMatchContainer.LastRowIndex = rowIndex - 1;
			}
            return true;
        }

        /// <summary>
        /// Every cell schema must match, and the first failure stops the check. Only the columns
        /// named by the schema are tested, so extra table cells are ignored.
        /// </summary>
        private bool MatchRow(TableSchemaRow schemaRow, TableMatchCacheRow rowMatchingCache, ITableMatchCacheContainer container, ICollection<ITableSchemaMatch> matches)
        {
            // make sure each cell schema can match the cell in the current row
            foreach (TableSchemaCell cellSchema in schemaRow.Cells)
            {
                if (!IsMatchingCell(cellSchema, rowMatchingCache))
                {
                    return false;
                }
            }
            matches.Add(new TableRowSchemaMatch(schemaRow, rowMatchingCache, container));
            return true;
        }

        private bool IsMatchingCell(TableSchemaCell cellSchema, TableMatchCacheRow rowMatchingCache)
        {
            // SpacedCellsArray is indexed by column, so a column past its end has no cell. An
            // optional cell, or a row with no cells at all, is accepted there.
            if (cellSchema.Column >= rowMatchingCache.SpacedCellsArray.Length)
            {
                if (cellSchema.Optional || rowMatchingCache.SpacedCellsArray.Length == 0)
                {
                    return true;
                }
                int columnNumber = cellSchema.Column + 1;
                mMatchFailureDetails.Add(new TableSchemaMatchFailure(rowMatchingCache.Index, cellSchema.Column, cellSchema,
                                                     "Cell " + cellSchema.Name + " has a column index of " 
                                                     + columnNumber + ", which is past the last cell in the row"));
                return false;
            }
            var matchCell = rowMatchingCache.SpacedCellsArray[cellSchema.Column];
            // A null slot, or a cell whose StartColumn differs from this column, counts as a
            // missing cell.
            if (matchCell == null || matchCell.StartColumn != cellSchema.Column)
            {
                if (cellSchema.Optional)
                {
                    return true;
                }
                mMatchFailureDetails.Add(new TableSchemaMatchFailure(rowMatchingCache.Index, cellSchema.Column, cellSchema,
                                                     "Row is missing a cell for cell '" + cellSchema.Name + "'"));
                return false;    
            }
            // Span is checked before text, so a span failure records no text failure.
            if(!DoesCellMatchRowOrColSpan(cellSchema, matchCell))
            {
                return false;
            }                
            if(!DoesTextMatch(cellSchema, matchCell))
            {
                return false;
            }
            return true;
		}

        /// <summary>
        /// Determines whether the column or row span of the cell falls within the settings of the cell schema
        /// </summary>
        /// <param name="cellSchema">Cell schema</param>
        /// <param name="cell">Cell</param>
        /// <returns>Does the span match</returns>
        private bool DoesCellMatchRowOrColSpan(TableSchemaCell cellSchema, TableMatchCacheCell cell)
        {
            // A range is enforced only when it is enabled and both ends are above zero, so the
            // default 0–0 skips it. Example: RowSpan 1–2 rejects a cell with rowspan 3.
            if (cellSchema.RowSpan.Enabled && cellSchema.RowSpan.Minimum > 0 && cellSchema.RowSpan.Maximum > 0)
            {
                if (cell.RowSpan < cellSchema.RowSpan.Minimum)
                {
                    mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema,
                                                            "RowSpan for cell was less than the minimum RowSpan defined in '" +
                                                            cellSchema.Name + "'. Minimum RowSpan: " + cellSchema.RowSpan.Minimum +
                                                            ", Actual RowSpan:" + cell.RowSpan));
                    return false;
                }
                if (cell.RowSpan > cellSchema.RowSpan.Maximum)
                {
                    mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema,
                                                            "RowSpan for cell exceeded the maximum RowSpan defined in '" +
                                                            cellSchema.Name + "'. Maximum RowSpan: " + cellSchema.RowSpan.Maximum +
                                                            ", Actual RowSpan:" + cell.RowSpan));
                    return false;
                }
            }
            if (cellSchema.ColSpan.Enabled && cellSchema.ColSpan.Minimum > 0 && cellSchema.ColSpan.Maximum > 0)
            {
                if (cell.ColumnSpan < cellSchema.ColSpan.Minimum)
                {
                    mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema,
                                                            "ColSpan for cell was less than the minimum ColSpan defined in '" +
                                                            cellSchema.Name + "'. Minimum ColSpan: " + cellSchema.ColSpan.Minimum +
                                                            ", Actual ColSpan:" + cell.ColumnSpan));
                    return false;
                }
                if (cell.ColumnSpan > cellSchema.ColSpan.Maximum)
                {
                    mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema,
                                                            "ColSpan for cell exceeded the maximum ColSpan defined in '" +
                                                            cellSchema.Name + "'. Maximum ColSpan: " + cellSchema.ColSpan.Maximum +
                                                            ", Actual ColSpan:" + cell.ColumnSpan));
                    return false;
                }
            }
            return true;        
        }
        
        private bool DoesTextMatch(TableSchemaCell cellSchema, TableMatchCacheCell cell)
        {
            // Every mode other than Simple goes through TextMatchHelper.
            if(cellSchema.TextMatchSettings.Mode == TextMatchMode.Simple)
            {
                return IsSimpleMatch(cellSchema, cell);
            }
            else
            {
                return IsRegexMatch(cellSchema, cell);
            }
        }

        private bool IsRegexMatch(TableSchemaCell cellSchema, TableMatchCacheCell cell)
        {
        	// Null text on either side is treated as empty.
        	string expectedText = cellSchema.ExpectedText ?? string.Empty;
        	string actualText = cell.InnerText ?? string.Empty;
        	
			// With Escape set, the expected text is turned into a literal pattern before matching.
			string matchString = 
				cellSchema.TextMatchSettings.Escape ? Regex.Escape(expectedText) : expectedText;
        	
        	
        	bool isMatch = TextMatchHelper.IsMatch(cellSchema.TextMatchSettings.Mode, actualText, matchString,
			                                       cellSchema.TextMatchSettings.IgnoreCase, CultureInfo.InvariantCulture, false);
			
			if(!isMatch)
			{
				// test for invalid special character
				if(cellSchema.TextMatchSettings.Mode == TextMatchMode.Wildcard)
				{
					try
					{
						Regex r = new Regex(matchString, cellSchema.TextMatchSettings.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
					}
					catch (ArgumentException e)
					{
						var message = string.Format(
							"Error matching cell '{0}' : Invalid special character used, you may need to set the 'Escape' property to 'true': {1}", cellSchema.Name, e.Message);
		                mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema, message));
						
						return false;	
					}
				} 
				
				string failureMessage = string.Format(
					"Expected text for cell '{0}' did not match text. {1}: '{2}'", cellSchema.Name, cellSchema.TextMatchSettings.Mode, expectedText);
                mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema, failureMessage));
			}

			return isMatch;
        }
        
        private bool IsSimpleMatch(TableSchemaCell cellSchema, TableMatchCacheCell cell)
        {
        	string expectedText = cellSchema.ExpectedText ?? string.Empty;
            // Empty expected text on a data cell, including head cells, accepts any content; match
            // cells still compare it.
            if (cellSchema is TableSchemaDataCell && expectedText == string.Empty)
            {
                return true;
            }
            
            string actualText = cell.InnerText ?? string.Empty;
            bool isMatch = 
                String.Compare(actualText.Trim(), expectedText.Trim(), cellSchema.TextMatchSettings.IgnoreCase) == 0;
            if (!isMatch)
            {
                string failureMessage = 
                    "Expected text for cell '" + cellSchema.Name + "' not found. Expected Text: '" + expectedText + "'";
                mMatchFailureDetails.Add(new TableSchemaMatchFailure(cell.Row.Index, cellSchema.Column, cellSchema, failureMessage));
            }
            return isMatch;
        }
		#endregion
	}
}
