/*
 * Keeps an undo/redo history of table-design states as save points on two stacks. The top of the
 * undo stack is the current state and its bottom is the revert point. Undo, redo, rollback and
 * revert move save points between the stacks and then restore one. Restoring deserializes the
 * point's details and raises TableSchemaSavePointLoaded, which is how listeners apply the state.
 * SetRevertPoint starts a fresh history, and SaveUndoPoint must then be called after each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Adapters.Web.Controls;
using System.Collections;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal partial class TableDesignUndoController
	{
		// All of these types will be serialized as reference ID rather than serializing the entire object
		// when they are encountered in an undo point.
		private static readonly Type[] TYPES_TO_SERIALIZE_AS_REFERENCE_ID = { 
			typeof(HtmlElementCollection),
			typeof(HtmlTableElement),
			typeof(HtmlTableCellElement),
			typeof(HtmlTableRowElement),
			typeof(RaltaRix.Adapters.Web.Controls.TableSection),
			typeof(RaltaRix.Adapters.Web.Controls.TableCell),
			typeof(TableSchema),
			typeof(TableSchemaSection),
			typeof(TableSchemaRow),
			typeof(TableSchemaCell),
			typeof(TableSchemaMatchCell),
			typeof(TableSchemaDataCell),
			typeof(TableSchemaMatchHeadCell),
			typeof(TableSchemaDataHeadCell),
			typeof(DomTable),
			typeof(DomRow),
			typeof(DomCell),
			typeof(DomCellCollection),
			typeof(DomRowCollection),
			typeof(DomCollection)
		};
	
		/// <summary>
		/// Top entry is the current state, so one entry means nothing is left to undo.
		/// </summary>
		private Stack<TableDesignSavePoint> mUndoCache;
		/// <summary>
		/// Filled by undo and rollback, and emptied whenever a new point is saved.
		/// </summary>
		private Stack<TableDesignSavePoint> mRedoCache;

		private EventHandler<TableDesignSavePointLoadedEventArgs> mTableSchemaSavePointLoaded;

		public TableDesignUndoController()
		{
			mUndoCache = new Stack<TableDesignSavePoint>();
			mRedoCache = new Stack<TableDesignSavePoint>();
		}

		public bool CanUndo
		{
			[DebuggerStepThrough]
			get { return mUndoCache.Count > 1; }
		}

		public bool CanRedo
		{
			[DebuggerStepThrough]
			get { return mRedoCache.Count > 0; }
		}

		/// <summary>
		/// Deserializes every undo entry, including the bottom one, until one is marked as a
		/// rollback point.
		/// </summary>
		public bool CanRollBack
		{
			get 
			{ 
				TableDesignSavePoint[] cache = mUndoCache.ToArray();
				foreach (TableDesignSavePoint tableDesignSavePoint in cache)
				{
					TableDesignSavePointDetails details = DeserializeSavePointDetails(tableDesignSavePoint);
					if (details.RollBackPoint)
					{
						return true;
					}
				}
				return false; 
			}
		}
		public void Revert()
		{
			if (CanUndo)
			{
				// Drops everything above the revert point without disposing it, unlike ClearCache.
				while (mUndoCache.Count > 1)
					mUndoCache.Pop();

				ClearCache(mRedoCache);
				RestoreSavePoint(mUndoCache.Peek());
			}
		}

		public void Undo()
		{
			if (CanUndo)
			{
				// The popped point moves to the redo stack and the point below it becomes the
				// current state to restore.
				TableDesignSavePoint item = mUndoCache.Pop();
				mRedoCache.Push(item);
				RestoreSavePoint(mUndoCache.Peek());
			}
		}

		public void RollBack()
		{
			if (CanUndo)
			{
				// The current top is moved even if it is itself a rollback point, so repeated
				// rollbacks keep stepping back. For example, with D, C(rollback), B, A from the
				// top, D moves and the loop stops at C; with C(rollback), B, A it stops at A once
				// only one entry remains.
				bool first = true;
				while (CanUndo)
				{
					TableDesignSavePointDetails details = DeserializeSavePointDetails(mUndoCache.Peek());
					if ((details.RollBackPoint) && (!first))
						break;

                    first = false;
					mRedoCache.Push(mUndoCache.Pop());
				} 
				
				RestoreSavePoint(mUndoCache.Peek());
			}
		}

		public void SetRollBackPoint()
		{
            if (mUndoCache.Count > 0)
            {
                // The flag is stored inside the serialized point, so the top is rebuilt from its
                // details rather than changed in place.
                TableDesignSavePointDetails details = DeserializeSavePointDetails(mUndoCache.Pop());
                details.RollBackPoint = true;
                mUndoCache.Push(CreateSavePoint(details));
            }

		}

		public void Redo()
		{
			if (CanRedo)
			{
				TableDesignSavePoint item = mRedoCache.Pop();
				mUndoCache.Push(item);
				// The redone point becomes the new top and current state.
				RestoreSavePoint(item);
			}
		}


		public void SaveUndoPoint(TableMatchCacheSection activeDesignerTableSection, TableMatchCache matchingCache, TableSchema schema, bool rollBackPoint)
		{
			TableDesignSavePointDetails savePointDetails = new TableDesignSavePointDetails();
			savePointDetails.ActiveTableSection = activeDesignerTableSection;
			savePointDetails.MatchCache = matchingCache;
			savePointDetails.Schema = schema;
			savePointDetails.RollBackPoint = rollBackPoint;
			mUndoCache.Push(CreateSavePoint(savePointDetails));
			// A new change invalidates any redo history.
			ClearCache(mRedoCache);
		}

		public void SetRevertPoint(TableMatchCacheSection activeDesignerTableSection, TableMatchCache matchingCache, TableSchema schema)
		{
			// Both histories are disposed, so the saved point becomes the bottom entry that Revert
			// returns to.
			ClearCache(mUndoCache);
			ClearCache(mRedoCache);

            SaveUndoPoint(activeDesignerTableSection, matchingCache, schema, false);
		}

		public event EventHandler<TableDesignSavePointLoadedEventArgs> TableSchemaSavePointLoaded
		{
			add { mTableSchemaSavePointLoaded += value; }
			remove { mTableSchemaSavePointLoaded -= value; }
		}

		private void RestoreSavePoint(TableDesignSavePoint tableDesignSavePoint)
		{
			TableDesignSavePointDetails savePointDetails = DeserializeSavePointDetails(tableDesignSavePoint);
			OnTableSchemaSavePointLoaded(savePointDetails);
		}

		private void OnTableSchemaSavePointLoaded(TableDesignSavePointDetails savePointDetails)
		{
			if (mTableSchemaSavePointLoaded != null)
			{
				mTableSchemaSavePointLoaded(this, new TableDesignSavePointLoadedEventArgs(savePointDetails));
			}
		}

		/// <summary>
		/// Disposes each save point as it is removed.
		/// </summary>
		private static void ClearCache(Stack<TableDesignSavePoint> mCache)
		{
			while (mCache.Count > 0)
			{
				TableDesignSavePoint item = mCache.Pop();
				item.Dispose();
			}
		}
    }
}
