/*
 * Drives an interactive editor for a table schema that describes how an HTML table is matched. It
 * keeps a working copy of the schema and a match cache that links each table row and cell to the
 * schema part that matched it, and it keeps the two in step as the user defines data cells, match
 * cells, rows and nested table sections. Each edit records the active section, match cache and
 * schema through the undo controller, and loading a save point swaps all three fields back.
 * InitializeMatchCache must run once after construction, before any edits. Sections are designed
 * one at a time and must be finalized by matching before focus leaves them. SaveChanges writes the
 * working schema to the table control inside a designer transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Text.RegularExpressions;
using System.Drawing;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Exceptions;
using Torrovio.RaltaRix.Services;
using IObjectExplorerService = Torrovio.Design.Services.IObjectExplorerUIService;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	/// <summary>
	/// Coordinator for one HTML table element. Services are resolved lazily from the adapter's
	/// service container and cached in the fields below.
	/// </summary>
	public sealed class TableDesignerDriver
	{
      /// <summary>
      /// These service fields start null and are filled on first use by the property helpers near
      /// the end; read them through those properties rather than directly.
      /// </summary>
      private IDesignerHost mHost;
      private IExtendedComponentIndexService mExtendedComponentIndexService;
      private INamingService mNamingService;
      private IMatchingService mMatchingService;
      private IObjectExplorerService mObjectExplorerService;
      private ITargetDesignerContainer mTargetDesignerContainer;
      private IComponentChangeService mComponentChangeService;
      private IUIService mUIService;
      private TableSchemaMatcher mSchemaMatcher;
      private IHtmlTable mHtmlTable;
      private IServiceProvider mServiceProvider;

      /// <summary>
      /// mTable is the existing control for the table, or null when none has been created yet.
      /// mSchema is the working copy being edited, kept apart from the control's own schema object
      /// until SaveChanges reassigns it.
      /// </summary>
      private Table mTable;
      private TableSchema mSchema;
      /// <summary>
      /// The table section currently being designed. Null means edits apply at the top level of the
      /// schema, and the match cache itself acts as the container.
      /// </summary>
      private TableMatchCacheSection mActiveDesignerTableSection;
      private TableMatchCache mMatchingCache;
      private TableDesignUndoController mUndoController;
      private HtmlTableElement mRealTable;
      /// <summary>
      /// Set by InitializeMatchCache; until then, loading a save point does not raise
      /// ActiveTableSectionChanged.
      /// </summary>
      private bool mInitialized;

      private EventHandler<TableSchemaPartActionEventArgs> mSchemaPartSelected;
      private EventHandler<TableSchemaPartActionEventArgs> mActiveTableSectionChanged;
      private EventHandler mMatchFailureOccured;
      private EventHandler mSchemaChanged;

      /// <summary>
      /// Text of the yes/no prompt that SetActiveSchemaPart shows when focus would leave an
      /// unfinalized section; SAVE_CHANGES names the answer that finishes that section.
      /// </summary>
      private const string CHANGE_ACTIVE_TABLE_SECTION_DIALOG_MESSAGE = "You are about to change focus from the active table section.  \nAre you finished with all changes to this table section?";
      private const string CHANGE_ACTIVE_TABLE_SECTION_DIALOG_CAPTION = "Finalize Current Table Section?";
      private const DialogResult SAVE_CHANGES = DialogResult.Yes;

		/// <summary>
		/// The events use explicit accessors over private delegate fields, and they are raised only
		/// through the Do*Event helpers at the end of the class.
		/// </summary>
		public event EventHandler<TableSchemaPartActionEventArgs> SchemaPartSelected
		{
			add { mSchemaPartSelected += value; }
			remove { mSchemaPartSelected -= value; }
		}
		public event EventHandler<TableSchemaPartActionEventArgs> ActiveTableSectionChanged
		{
			add { mActiveTableSectionChanged += value; }
			remove { mActiveTableSectionChanged -= value; }
		}
		public event EventHandler SchemaChanged
		{
			add { mSchemaChanged += value; }
			remove { mSchemaChanged -= value; }
		}
		public event EventHandler MatchFailureOccured
		{
			add { mMatchFailureOccured += value; }
			remove { mMatchFailureOccured -= value; }
		}

		public TableDesignerDriver(IHtmlTable htmlTable, HtmlTableElement realTable)
		{
			// The as-cast leaves mTable null when the target has no Table control yet.
			// CreateSchema, OriginalSchema and EnsureTableControlExists all treat that as "no
			// saved schema".
			mTable = ((Target)realTable).Control as Table;
			mHtmlTable = htmlTable;
			mRealTable = realTable;
			mServiceProvider = ((IDesignComponent)((HtmlObject)realTable).Adapter).ServiceContainer;

			// CreateSchema reads mTable and, when there is no table, reaches the naming service
			// through mServiceProvider, so both must be assigned before this call.
			mSchema = CreateSchema();
			mSchemaMatcher = new TableSchemaMatcher(htmlTable);
			mMatchingCache = new TableMatchCache(htmlTable);
			mUndoController = new TableDesignUndoController();
			// Because of this subscription, every undo, redo, revert or rollback replaces the
			// schema, cache and active section fields through
			// TableDesignSavePointLoadedEventHandler.
			mUndoController.TableSchemaSavePointLoaded += TableDesignSavePointLoadedEventHandler;

			mActiveDesignerTableSection = null;
		}
		
		private TableSchema CreateSchema()
		{
			// Edits go to a clone, so the control's schema stays untouched until SaveChanges. With
			// no control, the new empty schema gets a name that the naming service generates from
			// the HTML table's type.
			if(mTable != null)
				return (TableSchema)mTable.Schema.Clone();

			string name = ((INameCreationService)NamingService).CreateName(
                 DesignerHost.Container, mHtmlTable.GetType());
			return new TableSchema(name);
		}

		/// <summary>
		/// Unlike CreateSchema, this returns the control's own schema object rather than a clone.
		/// When there is no control, each read builds a fresh empty schema with a newly generated
		/// name.
		/// </summary>
		private TableSchema OriginalSchema
		{
			get 
			{
				if(mTable != null)
					return mTable.Schema;
				string name = ((INameCreationService)NamingService).CreateName(
                   DesignerHost.Container, mHtmlTable.GetType());
				return new TableSchema(name);
			}
		}

      private Table EnsureTableControlExists()
      {
         if(mTable == null)
         {
            // Runs only on save for a table that had no control. The target's designer creates the
            // control, and the result is kept so later saves reuse it.
            ITargetDesigner td = TargetDesignerContainer.GetDesigner(mRealTable);
            mTable = td.CreateControl(null) as Table;
         }
         return mTable;
      }

		public TableSchema Schema
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mSchema; }
		}

		public TableMatchCache MatchingCache
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mMatchingCache; }
		}

		public IHtmlTable HtmlTable
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mHtmlTable; }
		}

      /// <summary>
      /// Indicates wheher or not there are unsaved changes to the schema.
      /// </summary>
      public bool ContainsUnsavedChanges
      {
         // Mirrors CanUndo exactly, so any undoable step counts as an unsaved change.
         [System.Diagnostics.DebuggerStepThrough]
         get { return this.mUndoController.CanUndo; }
      }

		public bool IsEntireTableDefined
		{
			// True when FirstUndefinedRowIndex finds no row that has cells but no match.
			get { return FirstUndefinedRowIndex == -1; }
		}

		/// <summary>
		/// Returns the index of the first row of the table that hasn't been defined.
		/// Undefined rows do not have any matching schema information.
		/// </summary>
		/// <returns> Index of the first unitialized rw.  
		/// Returns -1 if all rows have been defined</returns>
		public int FirstUndefinedRowIndex
		{
			get
			{
				// Rows are scanned in cache order, and rows with zero cells are skipped, so an
				// empty row never counts as undefined. For example, with row 0 matched, row 1
				// empty and row 2 unmatched, the result is 2.
				foreach(TableMatchCacheRow matchRow in mMatchingCache.Rows)
				{
					if (matchRow.Matched == false && matchRow.CellCount > 0)
						return matchRow.Index;
				}
				return -1;
			}
		}

		public IList<TableSchemaMatchFailure> MatchFailureDetails
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mSchemaMatcher.MatchFailureDetails; }
		}

      /// <summary>
      /// Indicates whether or not an undo operation is available.  
      /// </summary>
      /// <returns>True if an undo operation is available</returns>
      public bool CanUndo
      {
         [System.Diagnostics.DebuggerStepThrough]
         get {return mUndoController.CanUndo;}
      }

      /// <summary>
      /// Indicates whether or not a redo operation is available.  
      /// </summary>
      /// <returns>True if a redo operation is available</returns>
      public bool CanRedo
      {
         [System.Diagnostics.DebuggerStepThrough]
         get {return mUndoController.CanRedo;}
      }

		public bool PendingChangesInActiveTableSection
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				// True only while a section is being designed and is not finalized; the top level
				// never reports pending changes. SaveChanges returns silently in this state.
				return (mActiveDesignerTableSection != null && mActiveDesignerTableSection.Finalized == false);
			}
		}

		public void InitializeMatchCache()
		{
			// The matcher is pointed at the current cache each time because save point loads can
			// replace mMatchingCache with another instance. Matches are computed as pending, then
			// applied, and the resulting state becomes the revert point.
			mSchemaMatcher.MatchingCache = mMatchingCache;
			mSchemaMatcher.PerformMatching(mSchema);
         mMatchingCache.ApplyPendingMatches();
         mUndoController.SetRevertPoint(mActiveDesignerTableSection, mMatchingCache, mSchema);
			this.mInitialized = true;
		}

		public void SaveChanges()
		{
			// Saving is refused without notice while the active section still has unfinalized
			// changes.
			if(PendingChangesInActiveTableSection)
				return;
         
			DesignerTransaction transaction = null;
			try
			{
				// All control changes below are grouped in one designer transaction named after
				// the schema.
				transaction = this.DesignerHost.CreateTransaction(
					string.Format("Saving Table Schema {0}", mSchema.Name));

				Table table = this.EnsureTableControlExists();
				TableSchemaControlManager controlManager = new TableSchemaControlManager(
					table, this.mMatchingCache);

				// Creates or updates the table's child controls from the working schema and the
				// match cache.
				controlManager.UpdateControls(this.mSchema);

				// The table must carry a schema match rule before Rematch. EnsureSchemaMatchRule
				// creates one through the table designer when none is present.
				this.EnsureSchemaMatchRule(table);
				table.Rematch();

				// The schema could potently have changed during rematching
				// if this occurs lets resync the schema, otherwise user should
				// not be able to tell the difference.
				mSchema = table.Schema;

				// The saved state becomes the new revert point, so a later Revert returns here
				// rather than to the state at initialization.
				mUndoController.SetRevertPoint(this.mActiveDesignerTableSection, this.mMatchingCache, this.mSchema);

				this.DoActiveTableSectionChangedEvent(this.mActiveDesignerTableSection);
			}
			catch
			{
				if(transaction != null)
					transaction.Cancel();
				// The exception reaches the caller after the transaction is cancelled.
				throw;
			}
			finally
			{
				if(transaction != null)
					transaction.Commit();
			}
		}

      /// <summary>
      /// Clear the table schema.
      /// </summary>
      public void ClearSchema()
      {
         // Keeps the schema name but drops all parts, clears every row and cell match and the
         // failure list, and returns to the top level. The undo point is flagged as a rollback
         // point.
         this.mSchema = new TableSchema(mSchema.Name);
         this.mMatchingCache.UnMatch();
			this.mSchemaMatcher.MatchFailureDetails.Clear();
         this.mActiveDesignerTableSection = null;

         SaveUndoPoint(true);
			DoActiveTableSectionChangedEvent(mActiveDesignerTableSection);
      }

      public void Revert()
      {
         // Revert, Undo and Redo only delegate. The state they restore arrives through
         // TableDesignSavePointLoadedEventHandler.
         mUndoController.Revert();
      }

      public void Undo()
      {
         mUndoController.Undo();
      }

      public void Redo()
      {
         mUndoController.Redo();
      }

      /// <summary>
      /// Called to rollback the schema state to the previous save interval.
      /// </summary>
      public void RollBack()
      {
         // Three cases. With pending changes and a rollback point available, roll back saved
         // states for the active section's nesting depth. Otherwise, step focus up to the parent
         // section, or to the top level when there is no parent. The last two go through
         // SetActiveSchemaPart, which may prompt the user.
         if(this.mUndoController.CanRollBack && this.PendingChangesInActiveTableSection)
         {
            this.RollBack(this.ActiveDesignerTableSection.EmbeddedDepth);
         }
         else if(this.mActiveDesignerTableSection != null && this.mActiveDesignerTableSection.ParentTableSection != null)
         {
            this.SetActiveSchemaPart(this.mActiveDesignerTableSection.ParentTableSection.Schema);
         }
         else
         {
            this.SetActiveSchemaPart(null);
         }
      }

      private void RollBack(int depth)
      {
         // Each call rolls back one point, and loading it may replace the active section.
         // Recursion continues while a section is active, more rollback points remain, and that
         // section is at least as deep as the starting depth. For example, starting at depth 2, a
         // restored section of depth 1 stops the loop.
         mUndoController.RollBack();

			if(this.ActiveDesignerTableSection != null)
			{
				if(mUndoController.CanRollBack)
				{
					if(depth <= this.ActiveDesignerTableSection.EmbeddedDepth)
						RollBack(depth);
				}
			}

      }

		

		public void RefreshMatching()
		{
			// Unlike InitializeMatchCache, this discards existing matches first and saves neither
			// an undo point nor a revert point. The active section is cleared directly, without
			// raising ActiveTableSectionChanged.
			mMatchingCache.UnMatch();
			mSchemaMatcher.MatchingCache = mMatchingCache;
			mSchemaMatcher.PerformMatching(mSchema);

			mMatchingCache.ApplyPendingMatches();
			mActiveDesignerTableSection = null;
		}

		public void DefineSchemaDataCell(int rowIndex, int columnIndex)
		{
			// If the cell is already a data cell, nothing changes and no event is raised.
			TableMatchCacheCell matchCell = mMatchingCache.GetCell(rowIndex, columnIndex);
			if(matchCell.Schema is TableSchemaDataCell)
				return;

			TableSchemaDataCell dataCell = null; 

			// Header cells, identified by the exact uppercase tag name, get the head-cell variant
			// of the schema type.
			if(matchCell.TagName == "TH")
			{
				dataCell = new TableSchemaDataHeadCell();
			}
			else
			{
				dataCell = new TableSchemaDataCell();
			}

			// If this table row has no schema row yet, one is created in the active container,
			// placed after the nearest earlier schema part.
			TableSchemaRow schemaRow = EnsureSchemaRowExists(rowIndex);

			if(matchCell.Schema is TableSchemaMatchCell)
			{
				// It is a match cell that is being transformed
				TableSchemaMatchCell matchSchema = (TableSchemaMatchCell)matchCell.Schema;
				// Converting keeps the match cell's id, name, column, control, spans and text
				// settings, so anything tied to that id carries over to the data cell.
				CopyCellSchemaProperties(matchSchema, dataCell);

				if(dataCell.TextMatchSettings.Mode == TextMatchMode.Simple)
				{
					// lets clear this out since it's more likely to cause a problem if it isn't used.
					dataCell.ExpectedText = "";
				}

				// The old match cell is removed before the data cell is added, so the row never
				// lists the same cell under both kinds.
				schemaRow.MatchCells.Remove(matchSchema);
			}
			else
			{
				// A new cell gets an exact span, with minimum equal to maximum equal to the HTML
				// cell's span. For example, a cell with rowspan 2 matches only a span of exactly
				// 2.
				dataCell.Column = columnIndex;
				dataCell.Name = CreateName("DataCell");
				dataCell.ParentSchemaPartId = schemaRow.Id;
				dataCell.RowSpan.Maximum = matchCell.RowSpan;
				dataCell.RowSpan.Minimum = dataCell.RowSpan.Maximum;
				dataCell.ColSpan.Maximum = matchCell.ColumnSpan;
				dataCell.ColSpan.Minimum = dataCell.ColSpan.Maximum;
			}
			matchCell.Schema = dataCell;
			schemaRow.DataCells.Add(dataCell);

			// Raised once per cell. The multi-cell overload raises it once more after the batch
			// and records a single undo point for the whole batch.
			DoSchemaChangedEvent();
		}

		public void DefineSchemaDataCells(IEnumerable<Point> cells)
		{
			foreach(Point cellIndex in cells)
			{
				// Each Point carries the column in X and the row in Y.
				DefineSchemaDataCell(cellIndex.Y, cellIndex.X);
			}

         SaveUndoPoint(false);
			DoSchemaChangedEvent();
		}

		public void DefineSchemaMatchCell(int rowIndex, int columnIndex)
		{
			TableMatchCacheCell matchCell = mMatchingCache.GetCell(rowIndex, columnIndex);
			// If the cell is already a match cell, nothing changes and no event is raised.
			if(matchCell.Schema is TableSchemaMatchCell)
				return;

			TableSchemaMatchCell matchSchema = null; 

			if(matchCell.TagName == "TH")
			{
				matchSchema = new TableSchemaMatchHeadCell();
			}
			else
			{
				matchSchema = new TableSchemaMatchCell();
			}

			TableSchemaRow schemaRow = EnsureSchemaRowExists(rowIndex);

			if(matchCell.Schema is TableSchemaDataCell)
			{
				// It is a data cell that is being transformed
				TableSchemaDataCell dataCell = (TableSchemaDataCell)matchCell.Schema;
				CopyCellSchemaProperties(dataCell, matchSchema);
				schemaRow.DataCells.Remove(dataCell);

				// A converted data cell with no expected text takes the cell's current inner text,
				// so the match cell has text to compare against.
				if(String.IsNullOrEmpty(matchSchema.ExpectedText))
				{
					matchSchema.ExpectedText = matchCell.InnerText;
				}
			}
			else
			{
				// A new match cell gets the same exact-span treatment as a new data cell, plus the
				// HTML cell's inner text as its expected text.
				matchSchema.Column = columnIndex;
				matchSchema.Name = CreateName("MatchCell_" + matchSchema.ExpectedText);
				matchSchema.ParentSchemaPartId = schemaRow.Id;
				matchSchema.RowSpan.Maximum = matchCell.RowSpan;
				matchSchema.RowSpan.Minimum = matchSchema.RowSpan.Maximum;
				matchSchema.ColSpan.Maximum = matchCell.ColumnSpan;
				matchSchema.ColSpan.Minimum = matchSchema.ColSpan.Maximum;
				matchSchema.ExpectedText = matchCell.InnerText;
			}

			// Expected text is stored trimmed, and null becomes empty, so the stored value is
			// never null and never has surrounding whitespace.
			if(matchSchema.ExpectedText != null)
			{
				matchSchema.ExpectedText = matchSchema.ExpectedText.Trim();
			}
			else
			{
				matchSchema.ExpectedText = string.Empty;
			}

			matchCell.Schema = matchSchema;
			schemaRow.MatchCells.Add(matchSchema);

			DoSchemaChangedEvent();
		}

		public void DefineSchemaMatchCells(IEnumerable<Point> cells)
      {
			foreach(Point cellIndex in cells)
			{
				// Each cell raises SchemaChanged on its own; the undo point is recorded once for
				// the whole batch.
				DefineSchemaMatchCell(cellIndex.Y, cellIndex.X);
			}

			SaveUndoPoint(false);
         DoSchemaChangedEvent();
      }

		public void DefineSchemaTableSection(int firstRow, int lastRow)
		{
         // The rollback point is set before the section exists, so RollBack can return to the
         // state before this section was created.
         mUndoController.SetRollBackPoint();
			CreateTableSection(firstRow, lastRow);
			
			SaveUndoPoint(false);
			DoSchemaChangedEvent();
		}
      
      public void DeleteSchemaCell(int row, int column)
		{
			// If the row or the cell has no schema, this does nothing and raises no event.
			TableMatchCacheRow matchRow = mMatchingCache.GetRow(row);
			TableSchemaRow schemaRow = matchRow.Schema;

         if(schemaRow != null)
         {
				TableMatchCacheCell matchCell = matchRow.GetCell(column);
				TableSchemaCell cell = matchCell.Schema;

				if(cell != null)
				{
					DeleteSchemaCell(schemaRow, cell);

					this.DoSchemaChangedEvent();
				}
         }
		}

      /// <summary>
      /// Deletes multiple schema cells.
      /// </summary>
		public void DeleteSchemaCells(IList<TableSchemaCell> cells)
		{
			// Each deletion records its own undo point and raises SchemaChanged, so one batch
			// produces as many undo steps as cells.
			foreach(TableSchemaCell cell in cells)
			{
				DeleteSchemaCell(cell);
			}
		}

		public void DeleteSchemaPart(ITableSchemaPart schemaPart)
		{
			// Parts are checked as section first, then row, then cell; any other kind of part is
			// ignored.
			if(schemaPart is TableSchemaSection)
				DeleteSchemaTableSection(schemaPart as TableSchemaSection);
			else if(schemaPart is TableSchemaRow)
				DeleteSchemaRow(schemaPart as TableSchemaRow);
			else if(schemaPart is TableSchemaCell)
				DeleteSchemaCell(schemaPart as TableSchemaCell);
		}

		public void DeleteSchemaCell(TableSchemaCell schemaCell)
		{
          
			// The owning row is found by searching the whole schema tree. If no row holds the
			// cell, the overload below throws.
			TableSchemaRow schemaRow = GetSchemaRowForCell(schemaCell);

         DeleteSchemaCell(schemaRow, schemaCell);
			
         this.DoSchemaChangedEvent();
		}

		public void DeleteSchemaCell(TableSchemaRow schemaRow, TableSchemaCell schemaCell)
		{
         if(schemaRow == null)
            throw new InvalidOperationException("Row does not match anything defined in the schema");

			if(schemaCell == null)
				throw new InvalidOperationException("Column does not match a cell defined in the schema");

			// The cell is removed from the schema first, and then from the cache cell that points
			// to it. A schema cell that is not currently matched leaves the cache untouched.
			schemaRow.RemoveCell(schemaCell);

         TableMatchCacheCell matchCell = mMatchingCache.FindMatchingCacheCell(schemaCell);
         if ( matchCell != null )
         {
            matchCell.Schema = null;
         }

         // No event is raised here; both public callers raise SchemaChanged after this returns.
         SaveUndoPoint(false);
		}
		
		public void DeleteSchemaTableSection(TableSchemaSection schemaSection)
		{
			// Only the section currently being designed may be deleted; any other section throws.
			if(this.mActiveDesignerTableSection == null || mActiveDesignerTableSection.Schema != schemaSection)
            throw new BaseApplicationException("Should not be able to delete a table section that is not being designed.");

			ITableSchemaContainer parent = GetParentSchema(schemaSection);
			// Instances of the section live in the cache container of the active section's parent,
			// which is either that parent section or the whole cache at the top level.
			ITableMatchCacheContainer matchContainer = GetMatchCacheContainer(mActiveDesignerTableSection.ParentTableSection);

         parent.Layout.Remove(schemaSection);
			// Every instance of this section in the parent container is unmatched, and its rows
			// are handed back to the parent.
			UnmatchTableSections(schemaSection, matchContainer);

			// Focus moves to the parent through the property, which raises
			// ActiveTableSectionChanged. The parent is reopened because its content changed.
			this.ActiveDesignerTableSection = mActiveDesignerTableSection.ParentTableSection;
			if(this.ActiveDesignerTableSection != null)
				this.ActiveDesignerTableSection.Finalized = false;
		
         SaveUndoPoint(false);
			DoSchemaChangedEvent();
		}

      /// <summary>
      /// Deletes multiple schema rows.
      /// </summary>
      public void DeleteSchemaRows(IEnumerable<int> rows)
      {
			// Each row is deleted with its own undo point; rows with no schema are skipped.
			foreach(int row in rows)
			{
				DeleteSchemaRow(row);
			}
      }

		public void DeleteSchemaRow(int rowIndex)
		{
			TableMatchCacheRow matchRow = mMatchingCache.GetRow(rowIndex);
			TableSchemaRow schemaRow = matchRow.Schema;

			if(schemaRow != null)
				DeleteSchemaRow(schemaRow);
		}

		public void DeleteSchemaRow(TableSchemaRow schemaRow)
		{
         if(schemaRow == null)
            throw new InvalidOperationException("Row does not match anything defined in the schema");

			// The parent is found by searching nested sections from the schema root. The row is
			// then detached from its cache row and from every cell in that row.
			ITableSchemaContainer parent = GetParentSchema(schemaRow);
         parent.Layout.Remove(schemaRow);

			TableMatchCacheRow matchRow = mMatchingCache.FindMatchingCacheRow(schemaRow);
			if(matchRow != null)
			{
            matchRow.Schema = null;

				for(int c=0; c<matchRow.CellCount; c++)
				{
					matchRow.GetCell(c).Schema = null; 
				}
			}

         SaveUndoPoint(false);
			DoSchemaChangedEvent();
		}

		/// <summary>
		/// Parts that cannot be named, and names equal to the current one (compared
		/// case-sensitively), return true with no change. A rejected name returns false after
		/// ValidateName has shown a message box.
		/// </summary>
		public bool RenameSchemaPart(ITableSchemaPart schemaPart, string newName)
		{
			INameableTableSchemaPart namePart = schemaPart as INameableTableSchemaPart;
			if(namePart != null && newName.Equals(namePart.Name) == false)
			{
				if(this.ValidateName(schemaPart, newName) == false)
					return false;
			
				namePart.Name = newName;
				SaveUndoPoint(false);
			}
			return true;
		}

		/// <summary>
		/// Any exception from the naming service's syntax check or from the uniqueness check
		/// becomes a message box and a false result; nothing is thrown to the caller.
		/// </summary>
		public bool ValidateName(ITableSchemaPart schemaPart, string name)
		{
			try
			{
				((INameCreationService)NamingService).ValidateName(name);
				VaidateNameUniqueness(schemaPart, name);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Cannot use this name : " + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Callers change a part's properties themselves and then call this to record an undo
		/// point. A null part is ignored.
		/// </summary>
		public void UpdateSchemaPart(ITableSchemaPart schemaPart)
		{
			if(schemaPart != null)
			{
				SaveUndoPoint(false);
			}
		}

		public bool CanCreateTableSection(int firstRow, int lastRow)
		{
			// A new section may not cover exactly the same rows as the active container. For
			// example, with the active section spanning rows 3 to 7, the range (3,7) is refused
			// and (3,6) is allowed.
			return this.ActiveMatchCacheContainer.FirstRowIndex != firstRow
				|| this.ActiveMatchCacheContainer.LastRowIndex != lastRow;
		}

		public bool CanExcludeMatchedTableSection(int rowIndex)
		{
			// Excluding requires lookahead matching to be enabled, a child section at that row,
			// and that section not being the first instance of its schema in its container.
			if(mSchema.EnableLookaheadMatching == false)
				return false;

			TableMatchCacheSection tableSection = GetChildTableSectionAtRow(mActiveDesignerTableSection, rowIndex);
			if(tableSection == null)
				return false;

			return IsFirstInstanceOfTableSectionInContainer(tableSection) == false;
		}

		public void ExcludeMatchedTableSection(int rowIndex)
		{
			// Walks forward from rowIndex, unmatching consecutive child sections that share the
			// schema of the first one. It stops at a row in a different section or with no
			// section, or at the end of the active container. For example, with instances on rows
			// 4-5 and 6-7 and a start at row 4, both are unmatched.
			TableSchemaSection excludedSchema = null;
			while(rowIndex <= this.ActiveMatchCacheContainer.LastRowIndex)
			{
				TableMatchCacheSection tableSection = GetChildTableSectionAtRow(mActiveDesignerTableSection, rowIndex);
				if(excludedSchema == null)
				{
					excludedSchema = tableSection.Schema;
				}
				else if(tableSection == null || tableSection.Schema != excludedSchema)
				{
					break;
				}

				UnmatchTableSection(tableSection, this.ActiveMatchCacheContainer);
				// The next check starts on the row just after the instance that was removed.
				rowIndex = tableSection.LastRowIndex + 1;
			}

			// The active section is reopened, and the event is raised with the current section
			// even though focus has not moved.
			if(this.ActiveDesignerTableSection != null)
				this.ActiveDesignerTableSection.Finalized = false;

			DoActiveTableSectionChangedEvent(mActiveDesignerTableSection);
		}
		

      #region SAVING STATES

      private void SaveUndoPoint(bool rollBackPoint)
      {
         // Every recorded change reopens the active section, so it must be finalized again before
         // focus can leave it without a prompt.
         if(this.ActiveDesignerTableSection != null)
            this.ActiveDesignerTableSection.Finalized = false;

         mUndoController.SaveUndoPoint(mActiveDesignerTableSection, mMatchingCache, mSchema, rollBackPoint);
      }

      private string CreateName(string baseName)
      {
         // Generates a name through the naming service against the designer host's container,
         // using baseName as the starting point.
         return NamingService.CreateName(this.DesignerHost.Container, baseName);
      }



      private ITableSchemaContainer GetParentSchema(ITableSchemaPart schemaPart)
      {
         return GetParentSchema(mSchema, schemaPart);
      }

      /// <summary>
      /// Depth-first search by reference through nested sections; it returns the container whose
      /// layout directly holds the part, or null when the part is not found.
      /// </summary>
      private ITableSchemaContainer GetParentSchema(ITableSchemaContainer schemaContainer, ITableSchemaPart schemaPart)
      {
         foreach(ITableSchemaPart part in schemaContainer.Layout)
         {
            if(part == schemaPart)
               return schemaContainer;

            TableSchemaSection section = part as TableSchemaSection;
            if(section != null)
            {
               ITableSchemaContainer parent = GetParentSchema(section, schemaPart);
               if(parent != null)
                  return parent;
            }
         }
         return null;
      }

      private void EnsureSchemaMatchRule(Table tableControl)
      {
         // If any rule is already a TableSchemaMatchRule, nothing changes. Otherwise all existing
         // rules are cleared under the collection's SyncRoot, and the table designer creates the
         // schema rule.
         bool found = false;
         foreach(IMatchRule rule in tableControl.MatchRules)
         {
            if(rule is RaltaRix.Adapters.Web.MatchRules.TableSchemaMatchRule)
            {
               found = true;
               break;
            }
         }

         if(found == false)
         {
            lock(tableControl.MatchRules.SyncRoot)
            {
               tableControl.MatchRules.Clear();

               ITargetDesigner td = TargetDesignerContainer.GetDesigner(tableControl.Target);
               HtmlTableElementDesigner tableDesigner = (HtmlTableElementDesigner)td;

               tableDesigner.CreateTableSchemaMatchRule(tableControl);
            }
         }
      }

      private void CreateTableSection(int firstRow, int lastRow)
      {
         // The generated name is then made unique among the sibling sections of the active
         // container by GetUniqueName.
         TableSchemaSection schemaSection = new TableSchemaSection();
         schemaSection.Name = this.CreateName("TableSection");
		   schemaSection.Name = GetUniqueName(schemaSection.Name);
         schemaSection.ParentSchemaPartId = this.ActiveSchemaContainer.Id;

         TableMatchCacheSection matchCacheSection = new TableMatchCacheSection();
         
         matchCacheSection.Finalized = false;
         matchCacheSection.Schema = schemaSection;
         matchCacheSection.FirstRowIndex = firstRow;
         matchCacheSection.LastRowIndex = lastRow;
         matchCacheSection.ParentTableSection = this.ActiveDesignerTableSection;

         // Collects, once each and in row order, the schema rows owned directly by the active
         // section and the schema of the section that holds each other row. These parts are moved
         // to the front of the new section's layout.
         IList<ITableSchemaPart> schemaParts = GetSchemaPartsWithinRows(firstRow, lastRow);
         ReparentSchemaParts(this.ActiveSchemaContainer, schemaSection, 0, schemaParts);

         // Only rows owned directly by the active section move to the new section; rows already in
         // a nested section keep it, and that section is reparented in the loop below.
         for(int r=firstRow; r<=lastRow; r++)
         {
            if(mMatchingCache.GetRow(r).TableSection == this.ActiveDesignerTableSection)
               mMatchingCache.GetRow(r).TableSection = matchCacheSection;
         }

         // Iterates backwards so that RemoveAt does not shift indexes not yet visited. Sections
         // entirely within the range move under the new section. For example, with a new section
         // on rows 2 to 9, a section on rows 4 to 5 moves and one on rows 8 to 10 stays.
         for(int i=this.ActiveMatchCacheContainer.TableSections.Count-1; i>=0; i--)
         {
            TableMatchCacheSection oldTableSection = this.ActiveMatchCacheContainer.TableSections[i];
            if(oldTableSection.FirstRowIndex >= firstRow && oldTableSection.LastRowIndex <= lastRow)
            {
               this.ActiveMatchCacheContainer.TableSections.RemoveAt(i);

               matchCacheSection.TableSections.Add(oldTableSection);
               oldTableSection.ParentTableSection = matchCacheSection;
            }
         }

         // Must run before the active section changes below, because both placement and the final
         // Add use the current active container as the parent.
         PlaceTableSectionInSchema(schemaSection, matchCacheSection);

         this.ActiveMatchCacheContainer.TableSections.Add(matchCacheSection);
         // Setting the property raises ActiveTableSectionChanged with the previous section.
         this.ActiveDesignerTableSection = matchCacheSection;
      }

      private void PlaceTableSectionInSchema(TableSchemaSection schema, TableMatchCacheSection newTableSection)
      {
         // Inserts the section right after the schema part of the nearest earlier row in the
         // active container, or at the front when nothing precedes it.
         ITableSchemaPart priorPart = GetPriorSchemaPart(newTableSection.FirstRowIndex);
         if(priorPart == null)
         {
            this.ActiveSchemaContainer.Layout.Insert(0, schema);
         }
         else
         {
            int index = this.ActiveSchemaContainer.Layout.IndexOf(priorPart);
            this.ActiveSchemaContainer.Layout.Insert(index+1, schema);
         }
      }
      private ITableSchemaContainer ActiveSchemaContainer
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            // At the top level the whole working schema is the container.
            if(this.mActiveDesignerTableSection == null)
               return mSchema;
            
            return this.mActiveDesignerTableSection.Schema;
         }
      }

      private ITableMatchCacheContainer ActiveMatchCacheContainer
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return GetMatchCacheContainer(this.mActiveDesignerTableSection); }
      }

      [System.Diagnostics.DebuggerStepThrough]
      private ITableMatchCacheContainer GetMatchCacheContainer(TableMatchCacheSection tableSection)
      {
         // A null section maps to the whole cache, which serves as the top-level container.
         if(tableSection != null)
            return tableSection;
         return mMatchingCache;
      }

      public TableMatchCacheSection ActiveDesignerTableSection
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return mActiveDesignerTableSection;}

         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            // The event fires only when the reference actually changes, and it carries the
            // previous section rather than the new one.
            if(value != mActiveDesignerTableSection)
            {
               TableMatchCacheSection tmp = mActiveDesignerTableSection;
               mActiveDesignerTableSection = value;
               DoActiveTableSectionChangedEvent(tmp);
            }
         }
      }
      
      public bool DesigningTableSection
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return mActiveDesignerTableSection != null; }
      }
      

      private IList<ITableSchemaPart> GetSchemaPartsWithinRows(int firstRow, int lastRow )
      {
         IList<ITableSchemaPart > parts = new List<ITableSchemaPart>();
         for ( int i = firstRow; i <= lastRow; i++ )
         {
            ITableSchemaPart part = null;
            TableMatchCacheRow row = mMatchingCache.GetRow( i );
            // A row owned directly by the active section contributes its schema row, if it has
            // one. Any other row contributes the schema of the section that holds it.
            if( row.TableSection == this.ActiveDesignerTableSection )
            {
               if(row.Schema != null)
                  part = row.Schema;
            }
            else
            {
               part = row.TableSection.Schema;
            }
            if ( part != null  && parts.Contains( part ) == false )
                parts.Add( part );
         }
         return parts;
      }
      private static void ReparentSchemaParts(ITableSchemaContainer oldParentSchema,
         ITableSchemaContainer newParentSchema, int position,
         IList<ITableSchemaPart> schemaParts)
      {
         // All parts are inserted at position first. Each is then removed from the old parent and
         // its parent id is pointed at the new container, keeping the order of schemaParts.
         newParentSchema.Layout.InsertRange(position, schemaParts );

         foreach(ITableSchemaPart part in schemaParts)
         {
            oldParentSchema.Layout.Remove(part);
            part.ParentSchemaPartId = newParentSchema.Id;
         }
      }

      private static void CopyCellSchemaProperties(TableSchemaCell sourceCell, TableSchemaCell destinationCell)
      {
         // Scalar fields, the id and the control reference are shared. The text match and span
         // settings are cloned, so the two cells do not share those objects afterwards.
         destinationCell.Column = sourceCell.Column;
         destinationCell.Control = sourceCell.Control;
         destinationCell.ExpectedText = sourceCell.ExpectedText;
         destinationCell.Id = sourceCell.Id;
         destinationCell.Name = sourceCell.Name;
         destinationCell.Optional = sourceCell.Optional;
         destinationCell.ParentSchemaPartId = sourceCell.ParentSchemaPartId;
         destinationCell.TextMatchSettings = (TableSchemaTextMatchSettings)sourceCell.TextMatchSettings.Clone();
         destinationCell.RowSpan = (TableSchemaCellSpanMatchSettings)sourceCell.RowSpan.Clone();
         destinationCell.ColSpan = (TableSchemaCellSpanMatchSettings)sourceCell.ColSpan.Clone();
      }



      private TableSchemaRow EnsureSchemaRowExists(int rowIndex)
      {
         TableMatchCacheRow matchRow = mMatchingCache.GetRow(rowIndex);
         TableSchemaRow schemaRow = matchRow.Schema;
         // A new schema row is placed in the active container at the same relative position its
         // table row holds, and it is linked to the cache row so later calls reuse it.
         if(schemaRow == null)
         {
            schemaRow = new TableSchemaRow();
            schemaRow.ParentSchemaPartId = this.ActiveSchemaContainer.Id;

            ITableSchemaPart priorPart = GetPriorSchemaPart(rowIndex);
            if(priorPart == null)
            {
               this.ActiveSchemaContainer.Layout.Insert(0, schemaRow);
            }
            else
            {
               int index = this.ActiveSchemaContainer.Layout.IndexOf(priorPart);
               this.ActiveSchemaContainer.Layout.Insert(index+1, schemaRow);
            }
            matchRow.Schema = schemaRow;
         }
         return schemaRow;
      }

      private ITableSchemaPart GetPriorSchemaPart(int rowIndex)
      {
         // Scans rows upward from rowIndex-1 to the active container's first row. A directly owned
         // row returns its schema row when matched, and unmatched ones are skipped. A row in a
         // nested section climbs to the ancestor directly under the active container and returns
         // that section's schema. For example, at top level with row 8 in a section on rows 2 to
         // 8, rowIndex 9 yields that section.
         TableMatchCacheSection parentSection = this.ActiveMatchCacheContainer as TableMatchCacheSection;
         
         for(int i=rowIndex-1; i>= this.ActiveMatchCacheContainer.FirstRowIndex; i--)
         {
            TableMatchCacheRow matchRow = mMatchingCache.GetRow(i);
            if(matchRow.TableSection != parentSection)
            {
               for(TableMatchCacheSection section = matchRow.TableSection; section != null; 
                  section = section.ParentTableSection)
               {
                  if(section.ParentTableSection == parentSection)
                     return section.Schema;
               }
            }
            else if(matchRow.Matched)
            {
               return matchRow.Schema;
            }
         }
         return null;
      }
     
      private TableSchemaRow GetSchemaRowForCell(TableSchemaCell schemaCell)
      {
         return GetSchemaRowForCell(schemaCell, mSchema);
      }

      private TableSchemaRow GetSchemaRowForCell(TableSchemaCell schemaCell, ITableSchemaContainer schemaContainer)
      {
         foreach(ITableSchemaPart part in schemaContainer.Layout)
         {
            // Test if it is cell's rows
            TableSchemaRow row = part as TableSchemaRow;
            if(row != null)
            {
               if ( row.DataCells.Contains(  schemaCell as TableSchemaDataCell ) == false
                     && row.MatchCells.Contains(schemaCell as TableSchemaMatchCell ) == false )
                  continue;

               return row;
            }

            ITableSchemaContainer container = part as ITableSchemaContainer;
            if(container != null)
            {
               TableSchemaRow parentRow = GetSchemaRowForCell(schemaCell, container);
               if ( parentRow != null )
                  return parentRow;
            }
         }
         return null;
      }

      private void VaidateNameUniqueness(ITableSchemaPart schemaPart, string name)
      {
         // First checks the designer's components. A same-named component, compared
         // case-insensitively, fails unless it is the part's own control or a control already
         // owned by the saved table. Then the working schema's part names are checked, excluding
         // the part itself, using an exact comparison.
         IControl control = GetControlForSchemaPart(schemaPart);
         
         List<IControl> originalTableControls = GetOriginalTableControlsList();

         foreach (IComponent component in mRealTable.Adapter.Site.Container.Components)
         {
            if (control != component)
            {
               string componentName = component.Site.Name;
               if (String.Equals( componentName,name, StringComparison.InvariantCultureIgnoreCase) &&
                  !originalTableControls.Contains(component as IControl))
                  throw new DuplicateNameException(string.Format("A component named '{0}' already exists.",
                     name));
            }
         }

         IDictionary<ITableSchemaPart, string> nameMap = GetExistingSchemaPartNameMap();
         nameMap.Remove(schemaPart);
         // Values.Contains uses the default string equality, so this step is case-sensitive,
         // unlike the component check above.
         if(nameMap.Values.Contains(name))
            throw new DuplicateNameException(string.Format("A component named '{0}' already exists.",
               name));         
      }

      private IControl GetControlForSchemaPart(ITableSchemaPart schemaPart)
      {
         if(schemaPart is TableSchemaSection)
         {
            // Sections and cells carry their own control. Any other part, such as a row or the
            // schema itself, is checked as the table control.
            return ((TableSchemaSection)schemaPart).Control;
         }
         if(schemaPart is TableSchemaCell)
         {
            return ((TableSchemaCell)schemaPart).Control;
         }
         // just assume the table
         return mTable;
      }

      private List<IControl> GetOriginalTableControlsList()
      {
         List<IControl> controls = new List<IControl>();
         if(mTable != null)
            controls.Add(mTable);
         // Uses the control's saved schema rather than the working copy, so controls of parts
         // deleted in the editor still count as the table's own.
         PopulateOriginalTableControlsList(controls, OriginalSchema);
         return controls;
      }
 
      private void PopulateOriginalTableControlsList(List<IControl> controls, ITableSchemaContainer container)
      {
         TableSchemaSection section = container as TableSchemaSection;
         
         if(section !=null && section.Control != null)
         {
            controls.Add(section.Control);
         }
 
         // Nested containers are searched recursively for section controls; rows contribute the
         // controls of their cells.
         foreach(ITableSchemaPart part in container.Layout)
         {
            if(part is ITableSchemaContainer)
            {
               PopulateOriginalTableControlsList(controls, part as ITableSchemaContainer);
            }
            else if(part is TableSchemaRow)
            {
               TableSchemaRow row = part as TableSchemaRow;

               foreach(TableSchemaCell cell in row.Cells)
               {
                  if(cell.Control != null)
                     controls.Add(cell.Control);
               }
            }
         }
      }

      private IDictionary<ITableSchemaPart,string> GetExistingSchemaPartNameMap()
      {
         IDictionary<ITableSchemaPart,string> existingNames = new Dictionary<ITableSchemaPart,string>();
         GetExistingSchemaPartNameMap(mSchema, existingNames);

         return existingNames;
      }

      private void GetExistingSchemaPartNameMap(ITableSchemaContainer schemaContainer, IDictionary<ITableSchemaPart,string> existingNames)
      {
         foreach(ITableSchemaPart part in schemaContainer.Layout)
         {
            TableSchemaRow row = part as TableSchemaRow;
            if(row != null)
            {
               foreach(TableSchemaCell cell in row.Cells)
               {
                  // Only cells and sections are named here; rows add no entry of their own.
                  existingNames.Add(cell, cell.Name);
               }
               continue;
            }
            TableSchemaSection section = part as TableSchemaSection;
            if ( section != null )
            {
               existingNames.Add ( section, section.Name );
               GetExistingSchemaPartNameMap(section, existingNames);
            }
         }
      }
    
      #endregion



      #region PROPERTY HELPERS

      ITargetDesignerContainer TargetDesignerContainer
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            // Each helper resolves its service once and caches it; a missing service throws on
            // every attempt, since the field stays null.
            if(mTargetDesignerContainer == null)
            {
               mTargetDesignerContainer = mServiceProvider.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
               if(mTargetDesignerContainer == null)
                  throw new ServiceNotAvailableException("Could not retrieve ITargetDesignerContainer.");
            }
            return mTargetDesignerContainer;
         }

      }

      private INamingService NamingService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mNamingService == null)
            {
               mNamingService = mServiceProvider.GetService(typeof(INamingService)) as INamingService;
               if(mNamingService == null)
                  throw new ServiceNotAvailableException("Could not retrieve IExtendedNameCreationService.");
            }
            return mNamingService;
         }
      }

      private IExtendedComponentIndexService ExtendedComponentIndexService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mExtendedComponentIndexService == null)
            {
               mExtendedComponentIndexService = mServiceProvider.GetService(typeof(IExtendedComponentIndexService)) as IExtendedComponentIndexService;
               if(mExtendedComponentIndexService == null)
                  throw new ServiceNotAvailableException("Could not retrieve IExtendedComponentIndexService.");
            }
            return mExtendedComponentIndexService;
         }
      }

      private IDesignerHost DesignerHost
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mHost == null)
            {
               mHost = mServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
               if (mHost == null)
                  throw new ServiceNotAvailableException("Could not retrieve IDesignerHost.");
            }
            return mHost;
         }
      }

      private IMatchingService MatchingService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mMatchingService == null)
            {
               mMatchingService = mServiceProvider.GetService(typeof(IMatchingService)) as IMatchingService;
               if (mMatchingService == null)
                  throw new ServiceNotAvailableException("Could not retrieve IMatchingService.");
            }
            return mMatchingService;
         }
      }

      private IObjectExplorerService ObjectExplorerService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mObjectExplorerService == null)
            {
               mObjectExplorerService = mServiceProvider.GetService(typeof(IObjectExplorerService)) as IObjectExplorerService;
               // Unlike the other helpers, this one throws BaseApplicationException when the
               // service is missing.
               if (mObjectExplorerService == null)
                  throw new BaseApplicationException("Could not retrieve IObjectExplorerService.");
            }
            return mObjectExplorerService;
         }
      }

      private IUIService UIService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mUIService == null)
            {
               mUIService = mServiceProvider.GetService(typeof(IUIService)) as IUIService;
               if (mUIService == null)
                  throw new ServiceNotAvailableException("Could not retrieve IUIService.");
            }
            return mUIService;
         }
      }

      private IComponentChangeService ComponentChangeService
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            if(mComponentChangeService == null)
            {
               mComponentChangeService = mServiceProvider.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
               if (mComponentChangeService == null)
                  throw new ServiceNotAvailableException("Could not retrieve IComponentChangeService.");
            }
            return mComponentChangeService;
         }
      }

      #endregion



		#region TABLE SECTION FUNCTIONS
		
		public void FinishDesigningCurrentTableSection()
		{
			// Requires an active section, because it is dereferenced immediately.
			TableMatchCacheSection parentSection = mActiveDesignerTableSection.ParentTableSection;
			ITableSchemaPart parentSchemaPart = null;

			if(parentSection != null)
			{
				parentSchemaPart = parentSection.Schema;
				// An unfinalized child reopens its parent, since the parent's content is then
				// unsettled as well.
				if(!mActiveDesignerTableSection.Finalized)
				{
					//if we are not finalized then we have to make sure the parent table 
					//section isn't finalized 
					parentSection.Finalized = false;
				}
			}

			// Blank schema rows are created for every unmatched row the section owns, so schema
			// order follows row order before matching runs.
			FinalizeActiveSectionSchema();

			// On success, pending changes are read before Finalized is set, because setting it
			// makes that check false. Focus then moves to the parent, or to the top level, and the
			// undo point reopens that parent. On failure, the section stays active and
			// MatchFailureOccured is raised, with details in MatchFailureDetails.
			if(PerformTableSectionMatching(mActiveDesignerTableSection))
			{
				bool containsChanges = PendingChangesInActiveTableSection;
				mActiveDesignerTableSection.Finalized = true;
				this.SetActiveSchemaPart(parentSchemaPart);

				if(containsChanges)
					SaveUndoPoint(true);
			}
			else
			{
				DoMatchFailureOccuredEvent();
			}
		}

      /// <summary>
      /// Creates rows in the table schema for any match rows in the
      /// active designer table section that don't have any schema
      /// parts defined yet.
      /// </summary>
      private void FinalizeActiveSectionSchema()
      {
			if(mActiveDesignerTableSection == null)
				return;

			for(int i = mActiveDesignerTableSection.FirstRowIndex; 
				i <= mActiveDesignerTableSection.LastRowIndex; i++)
			{
				TableMatchCacheRow row = mMatchingCache.GetRow(i);

				// If there is no schema information for the row then lets
				// create a blank row to ensure schema ordering.
				if(row.TableSection == mActiveDesignerTableSection && row.Schema == null)
					EnsureSchemaRowExists(i);
			}
      }

		private bool PerformTableSectionMatching(TableMatchCacheSection tableSection)
		{
			// Matching runs from the section's first row to the extent found by
			// GetLastRowIndexToMatch, inside the parent container, with lookahead taken from the
			// schema setting.
			ITableMatchCacheContainer parentContainer = GetMatchCacheContainer(tableSection.ParentTableSection);
			int lastRowIndex = GetLastRowIndexToMatch(parentContainer, tableSection);
			                                          

			mSchemaMatcher.MatchingCache = mMatchingCache;
			bool succeeded = mSchemaMatcher.PerformMatching(
				tableSection, tableSection.FirstRowIndex, lastRowIndex, 
				parentContainer, this.mSchema.EnableLookaheadMatching);

			if(succeeded)
			{
				// On success, all earlier instances of this section are unmatched before the new
				// pending matches are applied, so old and new instances never coexist.
				UnmatchTableSections(tableSection.Schema, parentContainer);
				parentContainer.ApplyPendingMatches();
			}
			return succeeded;
		}

		/// <summary>
		/// Extends over unmatched rows and over rows already held by another instance of the same
		/// section, and stops at rows matched by anything else. For example, with a section on rows
		/// 2 to 3, row 4 unmatched, another instance on rows 5 to 7 and row 8 matched elsewhere,
		/// the result is 7.
		/// </summary>
		private int GetLastRowIndexToMatch(ITableMatchCacheContainer container, TableMatchCacheSection tableSection)
		{
			int lastRowIndex = tableSection.LastRowIndex;
			while(lastRowIndex < container.LastRowIndex)
			{
				TableMatchCacheRow nextRow = mMatchingCache.GetRow(lastRowIndex+1);
				if(nextRow.Matched)
				{
					if(nextRow.TableSection == null || 
						nextRow.TableSection.Schema != tableSection.Schema)
						break;
					// Row is part of possible rows to be matched by this section
					// We should pick up after this other instance of this section that has 
					// already been matched.
					lastRowIndex = nextRow.TableSection.LastRowIndex;
				}
				else
				{
					// row hasn't been matched yet so we should try to match against it.
					lastRowIndex++;
				}
			}

			// Caps the result at the container's last row.
			if(lastRowIndex > container.LastRowIndex)
				lastRowIndex = container.LastRowIndex;
			return lastRowIndex;
		}

		private void UnmatchTableSections(TableSchemaSection schema, ITableMatchCacheContainer container)
		{
			// Iterates backwards because UnmatchTableSection removes entries from this same list.
			for(int i=container.TableSections.Count-1; i>=0; i--)
			{
				TableMatchCacheSection section = container.TableSections[i];
				if(section.Schema == schema)
				{
					UnmatchTableSection(section, container);
				}
			}
		}

		private void UnmatchTableSection(TableMatchCacheSection section, ITableMatchCacheContainer container)
		{
			// Rows are handed back to the container. At the top level the as-cast gives null, so
			// the rows end up with no section.
			for(int r = section.FirstRowIndex; r <= section.LastRowIndex; r++)
			{
				TableMatchCacheRow row = mMatchingCache.GetRow(r);
				row.UnMatch();

				row.TableSection = container as TableMatchCacheSection;
			}

			container.TableSections.Remove(section);
		}
		
		private TableMatchCacheSection GetChildTableSectionAtRow(TableMatchCacheSection parent, int rowIndex)
		{
			// Climbs from the row's own section to the ancestor whose parent is the given section.
			// The result is null when the row has no section or no such ancestor exists.
			TableMatchCacheRow matchRow = mMatchingCache.GetRow(rowIndex);
			if(matchRow.TableSection == null)
				return null;

			TableMatchCacheSection matchContainer = matchRow.TableSection;

			while(matchContainer != null && matchContainer.ParentTableSection != parent)
			{
				matchContainer = matchContainer.ParentTableSection;
			}

			return matchContainer;
		}

		private bool IsFirstInstanceOfTableSectionInContainer(TableMatchCacheSection tableSection)
		{
			// An instance counts as first when it heads the container's list or when the section
			// before it in the list has a different schema.
			ITableMatchCacheContainer container = GetMatchCacheContainer(tableSection.ParentTableSection);
			int index = container.TableSections.IndexOf(tableSection);

			if(index == 0)
				return true;
			
			TableMatchCacheSection prev = container.TableSections[index-1];

			return prev.Schema != tableSection.Schema;
		}
		#endregion
		#region ACTIVE SCHEMA PART

		public void SetActiveSchemaPart(ITableSchemaPart tableSchemaPart)
      {
         // Cells and rows resolve to the section instance that holds them. Any other part,
         // including null, means the top level.
         TableMatchCacheSection section = FindTableSectionForDesigning(tableSchemaPart);
         
         if(section != mActiveDesignerTableSection)
         {
				// Moving into the active section's own subtree needs no confirmation. From the top
				// level this check is false, so the else branch runs, but it finds nothing
				// unfinalized.
				if(IsActiveDesignerTableSectionParent(section))
				{
					this.ActiveDesignerTableSection = section;
				}
				else
				{
					// if we are walking up/down or moving parallel to
					// the structured hierarchy of table sections then
					// we should ask about whether they are done changing
					// the old table section
					TableMatchCacheSection ptsd = GetFirstUnfinalizedTableSection(
						ActiveDesignerTableSection, section);
					
					if(ptsd != null)
					{
						// Switch the active designer table section 
						// to the unfinalized one
						this.ActiveDesignerTableSection = ptsd;
						DialogResult result = this.UIService.ShowMessage(
							CHANGE_ACTIVE_TABLE_SECTION_DIALOG_MESSAGE,
							CHANGE_ACTIVE_TABLE_SECTION_DIALOG_CAPTION,
							MessageBoxButtons.YesNo);
					
						// Lets go back to the paused section and
						// finish it
						if(result == SAVE_CHANGES)
						{
							// Yes finalizes that section, and only if matching succeeds is the
							// original request retried, which may prompt again for a further
							// ancestor. No leaves focus on the unfinalized section. Neither path
							// raises SchemaPartSelected here.
							FinishDesigningCurrentTableSection();
							if(ptsd.Finalized)
								SetActiveSchemaPart(tableSchemaPart);
							return;
						}
						else
						{
							return;
						}
					}
					else
					{
						this.ActiveDesignerTableSection = section;
					}
				}
         }

         // Reached when focus did not change or moved without a prompt.
         DoSchemaPartSelectedEvent(tableSchemaPart);
      }

		private TableMatchCacheSection FindTableSectionForDesigning(ITableSchemaPart tableSchemaPart)
		{
			if(tableSchemaPart is TableSchemaSection)
			{
				return mMatchingCache.FindTableSectionBySchema(tableSchemaPart as TableSchemaSection);
			}
			else if(tableSchemaPart is TableSchemaCell)
			{
				return mMatchingCache.FindFirstInstanceOfTableSection(tableSchemaPart as TableSchemaCell);
			}
			else if(tableSchemaPart is TableSchemaRow)
			{
				return mMatchingCache.FindFirstInstanceOfTableSection(tableSchemaPart as TableSchemaRow);
			}
			return null;
		}

		/// <summary>
		/// Walks up from the table section passed in, stopping at the last table
		/// section to check, and returns the first table section that is not finalized.
		/// </summary>
		private static TableMatchCacheSection GetFirstUnfinalizedTableSection(
			TableMatchCacheSection tableSection, 
			TableMatchCacheSection lastTableSectionToCheck)
		{
			// Stops before reaching lastTableSectionToCheck. Returns null when every section on
			// the way is finalized or the root is passed.
			while(tableSection != null && tableSection != lastTableSectionToCheck)
			{
				if(tableSection.Finalized == false)
					return tableSection;
				tableSection = tableSection.ParentTableSection;
			}

			return null;
		}

		private bool IsActiveDesignerTableSectionParent(TableMatchCacheSection tableSection)
		{
			return IsParentTableSection(this.ActiveDesignerTableSection, tableSection);
		}

		

		private static bool IsParentTableSection(
			TableMatchCacheSection testParent, TableMatchCacheSection testChild)
		{

			// Also true when both arguments are the same section; false whenever testParent is
			// null.
			while(testChild != null)
			{
				if(testParent == testChild)
					return true;
				testChild = testChild.ParentTableSection;
			}
			return false;
		}
		#endregion
		#region EVENT HELPERS

		private void TableDesignSavePointLoadedEventHandler(
         object sender, TableDesignSavePointLoadedEventArgs e)
      {
			// The fields are replaced directly rather than through the property, so the event is
			// raised only after initialization, and then with the section that was active before.
			TableMatchCacheSection priorSection = mActiveDesignerTableSection;
			mActiveDesignerTableSection = e.SavePointDetails.ActiveTableSection;
			mMatchingCache = e.SavePointDetails.MatchCache;
			mSchema = e.SavePointDetails.Schema;

			if(mInitialized)
				DoActiveTableSectionChangedEvent(priorSection);
      }

		private void DoSchemaPartSelectedEvent(ITableSchemaPart schemaPart)
		{
			if(mSchemaPartSelected != null)
				mSchemaPartSelected(this, new TableSchemaPartActionEventArgs(schemaPart));
		}

		private void DoMatchFailureOccuredEvent()
		{
			if(mMatchFailureOccured != null)
				mMatchFailureOccured(this, EventArgs.Empty);
		}

		/// <summary>
		/// The event arguments carry the previous section's schema, or null when the previous state
		/// was the top level.
		/// </summary>
		private void DoActiveTableSectionChangedEvent(TableMatchCacheSection priorActiveTableSection)
		{
			if(mActiveTableSectionChanged != null)
			{
				if(priorActiveTableSection != null)
					mActiveTableSectionChanged(this, new TableSchemaPartActionEventArgs(priorActiveTableSection.Schema));
				else
					mActiveTableSectionChanged(this, new TableSchemaPartActionEventArgs(null));
			}
		}

		private void DoSchemaChangedEvent()
		{
			if(mSchemaChanged != null)
				mSchemaChanged(this, EventArgs.Empty);
		}

		#endregion    
		
		/// <summary>
		/// SimpleProvider is an ITargetProvider that always returns the single target it was created with.
		/// </summary>
		private class SimpleProvider : ITargetProvider
		{
			/// <summary>
			/// Ignores the control argument and always returns the same one-element array; the
			/// warning is always null.
			/// </summary>
			private ITarget[] mTargets;

			public SimpleProvider(ITarget target)
			{
				mTargets = new ITarget[] {target};
			}
			
			public System.Collections.ICollection GetTargets(IControl control)
			{
				return mTargets;
			}

			public System.Collections.ICollection GetTargets(IControl control, out GetTargetsWarning warning)
			{
				warning = null;
				return GetTargets(control);
			}
		}

        /// <summary>
        /// Appends or increments a trailing number until no sibling section in the active container
        /// has the same name, compared case-insensitively. For example, "TableSection3" becomes
        /// "TableSection4", and "TableSection" becomes "TableSection1".
        /// </summary>
        private string GetUniqueName( string currnentName )
        {
		    bool unique = false;

		    string testName = currnentName;

		    while (!unique)
		    {
			    unique = true;

			    foreach (TableMatchCacheSection cacheSecion in this.ActiveMatchCacheContainer.TableSections )
			    {
				    // After any rename, the scan of all siblings restarts, because the new name
				    // may clash with a section already checked.
				    if (string.Compare(testName, cacheSecion.Name, true) == 0)
				    {
					    // matching names, make sure the new name (testName) is unique
					    // add an increment number to the name

					    Match m = Regex.Match(testName, @"[\d]+$");

					    if(m.Length > 0)
					    {
						    int number = int.Parse(m.Value);

						    number++;

						    testName = Regex.Replace(testName, @"[\d]+$", number.ToString() );
					    }
					    else
					    {
						    testName = testName + 1.ToString();
					    }

					    unique = false;

					    break;
				    }
			    }
		    }
		    return testName;
        }
    }
}
