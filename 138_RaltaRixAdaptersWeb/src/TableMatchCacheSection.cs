/*
 * Holds the matched state of one schema section while matching runs. Row matches and nested
 * sections are first staged with AddRowMatch and AddTableSectionMatch. They are then either
 * discarded with ClearPendingMatches or committed with ApplyPendingMatches. Committing matches
 * each staged row, links it back to this section, adds staged child sections to TableSections and
 * commits their own staged work recursively. Sections form a tree through ParentTableSection, and
 * TableMatchCacheSectionList keeps child sections ordered by FirstRowIndex.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// A group of TableMatchCacheRows accessed as a 
    ///  child container in the gragh of structures being 
    ///  used to represent the table schema and its match 
    ///  at runtime.
    ///  
    /// Represents the concrete instance of a root level 
    ///  TableSchemaSection.
    ///  
    /// This class is used in extraction such that we can 
    ///  vary the representations used for TableSchemaSections 
    ///  on the matching, serializaiton OD and the .NET side 
    ///  without having to change how extraction works.  So, 
    ///  this structure is essentially the glue structure 
    ///  between the serialized structures in RaltaRix Desktop
    ///  and the .NET objects on the RaltaRix Web side.
    /// </summary>
    [Serializable]
    public class TableMatchCacheSection : ITableMatchCacheContainer
    {
        /// <summary>
        /// Starts true in the constructor; nothing here reads it beyond the property.
        /// </summary>
        private bool mFinalized;
        private TableMatchCacheSection mParentTableSection;
        private int mFirstRowIndex;
        private int mLastRowIndex;
        private TableMatchCacheSectionList mTableSections;
        /// <summary>
        /// Staged child sections, not yet visible through TableSections.
        /// </summary>
        private List<TableMatchCacheSection> mPendingTableSectionMatches;
        /// <summary>
        /// Staged row-to-schema pairs keyed by the row object itself; each row can be staged once
        /// per pending batch.
        /// </summary>
        private Dictionary<TableMatchCacheRow, TableSchemaRow> mPendingRowMatches;

        private TableSchemaSection mSchema;
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public TableMatchCacheSection()
        {
            mPendingRowMatches = new Dictionary<TableMatchCacheRow, TableSchemaRow>();
            mTableSections = new TableMatchCacheSectionList();
            mPendingTableSectionMatches = new List<TableMatchCacheSection>();
            mFinalized = true;
        }

        #region ITableMatchCacheContainer impl

        /// <summary>
        /// Gets a the schema object for this table section.
        /// </summary>
        public TableSchemaSection Schema 
        {
            get { return mSchema; }
            set { mSchema = value; }
        }

        /// <summary>
        /// Gets the collection of nested table sections in this one (if any).
        /// </summary>
        public TableMatchCacheSectionList TableSections 
        {
            get { return mTableSections; }
        }
        #endregion

        /// <summary>
        /// Gets the parent table section.
        /// </summary>
        public TableMatchCacheSection ParentTableSection
        {
            get { return mParentTableSection; }
            set { mParentTableSection = value; }
        }

        /// <summary>
        /// Gets the index of the first matched row in the section.
        /// </summary>
        public int FirstRowIndex
        {
            get { return mFirstRowIndex; }
            set { mFirstRowIndex = value; }
        }

        /// <summary>
        /// Gets the index of the last matched row in the section.
        /// </summary>
        public int LastRowIndex
        {
            get { return mLastRowIndex; }
            set { mLastRowIndex = value; }
        }

        /// <summary>
        /// Gets the name of the schema for this section.
        /// </summary>
        public string Name 
        {
            get 
            {
                // Without a schema the name is an empty string rather than null.
                if (mSchema != null)
                {
                    return mSchema.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the depth of embedded table sections in this section.
        /// </summary>
        public int EmbeddedDepth 
        {
            get 
            {
                // Counts ancestors by recursing up ParentTableSection: a root section is 0, its
                // child 1, a grandchild 2.
                if (ParentTableSection != null)
                {
                    return ParentTableSection.EmbeddedDepth + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets true if matching of rows finished and only ready for performing matches.
        /// </summary>
        public bool Finalized 
        {
            get { return mFinalized; }
            set { mFinalized = value; }
        }

        /// <summary>
        /// Clears all pending matches added via AddRowMatch to the pending list.
        /// </summary>
        public void ClearPendingMatches() 
        {
            // Discards staged work without touching rows already matched by an earlier
            // ApplyPendingMatches.
            mPendingRowMatches.Clear();
            mPendingTableSectionMatches.Clear();
        }

        /// <summary>
        /// Applies matches in the pending list.
        /// </summary>
        public void ApplyPendingMatches()
        {
            foreach (KeyValuePair<TableMatchCacheRow, TableSchemaRow> match in mPendingRowMatches)
            {
                // Row.Match replaces any earlier match on that row, so the staged schema wins.
                match.Key.Match(match.Value);

                // match cache object back to this section
                match.Key.TableSection = this;
            }

            // Children are inserted before their own pending work is applied, and the sorted
            // insert reads their FirstRowIndex here, so it must already be set.
            mTableSections.AddRange(mPendingTableSectionMatches);

            // send to children too!
            foreach (TableMatchCacheSection tableSection in mPendingTableSectionMatches)
            {
                // The recursion commits the whole staged subtree in one call from the top section.
                tableSection.ApplyPendingMatches();
            }
            
            // Cleared afterwards so a second call applies nothing again.
            mPendingRowMatches.Clear();
            mPendingTableSectionMatches.Clear();
        }


        /// <summary>
        /// Adds a row/schema match to the pending list.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="schema"></param>
        public void AddRowMatch(TableMatchCacheRow row, TableSchemaRow schema)
        {
            // Dictionary.Add throws ArgumentException if the same row object is staged twice
            // before the batch is applied or cleared.
            mPendingRowMatches.Add(row, schema);
        }

        /// <summary>
        /// Adds a table section to the pending list.
        /// </summary>
        /// <param name="tableSection"></param>
        public void AddTableSectionMatch(TableMatchCacheSection tableSection)
        {
            mPendingTableSectionMatches.Add(tableSection);
        }

        public override string ToString()
        {
            if (mSchema != null)
            {
                return string.Format("TableMatchCacheSection: Name: {0} [{1}-{2}]", this.Name, mFirstRowIndex, mLastRowIndex);
            }
            else
            {
                return "TableMatchCacheSection";
            }
        }
    }

    /// <summary>
    /// Serializable List sorted by the index of the FirstRow. 
    /// </summary>
    [Serializable]
    public class TableMatchCacheSectionList : List<TableMatchCacheSection>
    {
        /// <summary>
        /// Returns the first position whose section starts at a strictly later row, or Count if
        /// none does, so equal FirstRowIndex values go after existing ones. Example: for existing
        /// first rows [0, 5, 9], a section starting at 5 gets index 2 and one starting at 12 gets
        /// index 3.
        /// </summary>
        private int GetIndexToInsertTableSection(TableMatchCacheSection section)
        {
            for (int i =0; i<this.Count; i++)
            {
                if (section.FirstRowIndex < this[i].FirstRowIndex)
                {
                    return i;
                }
            }
            return this.Count;
        }
        /// <summary>
        /// Add a TableMatchCacheSection to the List, sorted by FirstRow index. 
        /// </summary>
        public new void Add(TableMatchCacheSection tableSection)
        {
            // Add hides List.Add with new, so the sorted insert applies only through a
            // TableMatchCacheSectionList reference; a call through List<TableMatchCacheSection>
            // appends unsorted.
            int index = GetIndexToInsertTableSection(tableSection);
            this.Insert(index, tableSection);
        }

        /// <summary>
        /// Add a IEnumerable<TableMatchCacheSection> to the List, sorted by FirstRow index. 
        /// </summary>
        public new void AddRange(IEnumerable<TableMatchCacheSection> tableSections)
        {
            // Only the first section's position is searched; the rest are inserted right after it
            // in the order given. Example: list [2, 10] with batch [4, 6] yields [2, 4, 6, 10].
            // The list stays sorted only when the batch is already ordered and no existing section
            // starts inside its range.
            int index = 0;
            foreach (TableMatchCacheSection tableSection in tableSections)
            {
                // After the first insert index is at least 1, so this search runs once per call.
                if (index == 0)
                {
                    index = GetIndexToInsertTableSection(tableSection);
                }
                this.Insert(index, tableSection);
                index++;
            }
        }
    }
}
