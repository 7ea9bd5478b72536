/*
 * Keeps a DataGridView's columns in step with the column collection editor while its form is open.
 * It puts column order and frozen state back when the edit is cancelled. CreateCollectionForm
 * finds the list box and move buttons on the base form, takes a snapshot of the grid and wires up
 * handlers. The move handlers rewrite DisplayIndex and Frozen from the list order, and a shrinking
 * list removes grid columns. OnFormClosing takes a new snapshot on OK or restores the old one on
 * Cancel. Snapshots outlive the form, so the next form can compare them with the grid.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torrovio.Core.Shared.Extensions;

namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// The CollectionEditor for the DataGridView in the UI editor.
	/// </summary>
	public class DataGridViewCollectionEditor : CustomCollectionEditor
	{
		private DataGridView mGrid;
		private ListBox mListBox;
		private CollectionForm mForm;
		private Button mMoveUp;
		private Button mMoveDown;
		/// <summary>
		/// Item count seen at the last selection change, used to tell a removal apart from an
		/// addition.
		/// </summary>
		private int mPreviousItemCount;

		private class ColumnState
		{
			public string Name;
			public bool Frozen;
			public int DisplayIndex;
		}

		/// <summary>
		/// Full column clones, used to rebuild the grid when its column count no longer matches the
		/// saved states.
		/// </summary>
		private List<DataGridViewColumn> mSavedGrid;
		/// <summary>
		/// Name, Frozen and DisplayIndex of each column, as of the last OK or form open; non-empty
		/// only after an earlier form.
		/// </summary>
		private List<ColumnState> mOriginalColumnClones = new();

		public DataGridViewCollectionEditor(System.Type type)
			: base(type)
		{
		}

		protected override CollectionForm CreateCollectionForm()
		{
			mForm = base.CreateCollectionForm();

			mListBox = mForm.Controls.OfType<TableLayoutPanel>()
				.SelectMany(p => p.Controls.OfType<ListBox>())
				.FirstOrDefault();

			var buttons = mForm.Controls.OfType<TableLayoutPanel>()
							   .SelectMany(p => p.Controls.OfType<Button>())
							   .ToList();

			// With fewer than two buttons, the form is returned with no snapshot and no handlers.
			if(buttons == null || buttons.Count < 2)
			{
				return mForm;
			}

			// The first two buttons found in the panels are taken as move down and move up, in
			// that order.
			mMoveDown = buttons.ElementAtOrDefault(0);
			mMoveUp = buttons.ElementAtOrDefault(1);

			mPreviousItemCount = mListBox?.Items.Count ?? 0;

			if(Context?.Instance is DataGridView grid)
			{
				mGrid = grid;

				// If the bound grid's columns differ from the saved clones, the old states are
				// dropped; otherwise they are applied again before a new snapshot is taken.
				if(mOriginalColumnClones.Count > 0) //We're within an OK or a cancel
				{
					//If we're in the GridColumns collection editor verify if the columns have been modified externally with design ops
					if (grid.DataSource != null && AreGridColumnsModified(grid, mSavedGrid))
					{
						mOriginalColumnClones.Clear();
					}
					else
					{
						RestoreOriginalColumnStates();
					}
				}

				mOriginalColumnClones = SaveOriginalColumns();
				mSavedGrid = CloneGridColumns(mGrid);
			}

			mMoveUp.Click += OnMoveUpClick;
			mMoveDown.Click += OnMoveDownClick;
			mListBox.SelectedIndexChanged += OnListBoxSelectionChanged;
			mForm.FormClosing += OnFormClosing;

			return mForm;
		}

		private void OnMoveUpClick(object sender, System.EventArgs e) => HandleMove(mListBox, true);

		private void OnMoveDownClick(object sender, System.EventArgs e) => HandleMove(mListBox, false);

		private void OnListBoxSelectionChanged(object sender, System.EventArgs e)
		{
			if (mGrid == null || mListBox == null)
			{
				return;
			}

			//Item was added
			if (mListBox.Items.Count >= mPreviousItemCount)
			{
				mPreviousItemCount = mListBox.Items.Count;
				return;
			}

			// The columns are copied to a list first so that removing them does not change the
			// sequence being looped over.
			var initialColumns = mGrid.Columns.Cast<DataGridViewColumn>().ToList();

			foreach (var column in initialColumns)
			{
				var remainingCols = new HashSet<DataGridViewColumn>(mListBox.Items.Cast<object>().Select(GetColumnFromItem));
				if (!remainingCols.Contains(column))
				{
					mGrid.Columns.Remove(column);
				}
			}
		
			mPreviousItemCount = mListBox.Items.Count;
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (mGrid == null)
			{
				return;
			}

			mMoveUp.Click -= OnMoveUpClick;
			mMoveDown.Click -= OnMoveDownClick;
			mListBox.SelectedIndexChanged -= OnListBoxSelectionChanged;

			//OK
			if (mForm.DialogResult == DialogResult.OK)
			{
				mOriginalColumnClones = SaveOriginalColumns();
				mSavedGrid = CloneGridColumns(mGrid);
			}
			//Cancel
			else if(mForm.DialogResult == DialogResult.Cancel)
			{
				RestoreOriginalColumnStates();
			}
			mForm.FormClosing -= OnFormClosing;
		}

		private void HandleMove(ListBox listBox, bool moveUp)
		{
			if (listBox.SelectedItem == null)
			{
				return;
			}

			var col = GetColumnFromItem(listBox.SelectedItem);
			if (col == null)
			{
				return;
			}

			bool isFrozen = col.Frozen;
			int currentIndex = col.DisplayIndex;
			// Example: a column at DisplayIndex 3 moving up gets index 2; a move past either end
			// of the list is ignored.
			int newIndex = moveUp ? currentIndex - 1 : currentIndex + 1;

			if (newIndex < 0 || newIndex >= listBox.Items.Count)
			{
				return;
			}

			// Moving an unfrozen column from 3 to 2 unfreezes items 3 to the end; moving a frozen
			// column down freezes items 0 to newIndex - 1.
			if (moveUp && !isFrozen)
			{
				SetFrozenState(listBox, newIndex + 1, listBox.Items.Count, false);
			}
			else if (!moveUp && isFrozen)
			{
				SetFrozenState(listBox, 0, newIndex, true);
			}	

			// Reassign DisplayIndex for all columns 
			for (int i = 0; i < listBox.Items.Count; i++)
			{
				var c = GetColumnFromItem(listBox.Items[i]);
				if (c != null)
				{
					c.DisplayIndex = i;
				}
			}
		}

		private void SetFrozenState(ListBox listBox, int startIndex, int endIndex, bool frozen)
		{
			for (int i = startIndex; i < endIndex; i++)
			{
				var column = GetColumnFromItem(listBox.Items[i]);
				if (column != null)
				{
					column.Frozen = frozen;
				}
			}
		}

		private void RestoreOriginalColumnStates()
		{
			if (mGrid == null || mOriginalColumnClones == null)
			{
				return;
			}

			// When columns were added or removed, the grid's columns are replaced by the saved
			// clones instead of being matched by name.
			if (mGrid.Columns.Count != mOriginalColumnClones.Count)
			{
				mGrid.Columns.Clear();
				foreach (var clone in mSavedGrid)
				{
					mGrid.Columns.Add(clone);
				}
				return;
			}

			// Unnamed columns cannot be matched and are left as they are; a saved state whose name
			// is missing from the grid is skipped.
			var columnDict = mGrid.Columns.Cast<DataGridViewColumn>()
								 .Where(c => !string.IsNullOrEmpty(c.Name))
								 .ToDictionary(c => c.Name);

			var restoreOps = mOriginalColumnClones
				.Where(state => columnDict.TryGetValue(state.Name, out _))
				.Select(state => new
				{
					State = state,
					Column = columnDict[state.Name]
				})
				.ToList();

			// Frozen is set on every column before any DisplayIndex, so each index is assigned
			// against the final frozen set.
			foreach (var op in restoreOps)
			{
				op.Column.Frozen = op.State.Frozen;
			}

			foreach (var op in restoreOps)
			{
				op.Column.DisplayIndex = op.State.DisplayIndex;
			}
		}

		private DataGridViewColumn GetColumnFromItem(object item)
		{
			// List items wrap the real object, and its Value property is read by reflection; the
			// result is null when there is no such property or the value is not a column.
			var valueProperty = item.GetType().GetProperty("Value");
			return valueProperty?.GetValue(item) as DataGridViewColumn;
		}

		private List<ColumnState> SaveOriginalColumns()
		{
			return mGrid.Columns.Cast<DataGridViewColumn>()
				.Select(c => new ColumnState
				{
					Name = c.Name,
					Frozen = c.Frozen,
					DisplayIndex = c.DisplayIndex
				})
				.ToList();
		}

		private List<DataGridViewColumn> CloneGridColumns(DataGridView grid)
		{
			return grid.Columns.Cast<DataGridViewColumn>()
				.Select(col => col.Clone() as DataGridViewColumn)
				.ToList();
		}

		private bool AreGridColumnsModified(DataGridView grid, List<DataGridViewColumn> savedColumns)
		{
			// A missing grid or snapshot, or a different column count, counts as modified.
			if (grid == null || savedColumns == null || grid.Columns.Count != savedColumns.Count)
			{
				return true;
			}

			for (int i = 0; i < grid.Columns.Count; i++)
			{
				var currentCol = grid.Columns[i];
				var savedCol = savedColumns[i];

				// Columns are compared by position, and names are compared ignoring case.
				if (!string.Equals(currentCol.Name, savedCol.Name, System.StringComparison.OrdinalIgnoreCase) ||
					currentCol.Frozen != savedCol.Frozen ||
					currentCol.Visible != savedCol.Visible ||
					currentCol.DisplayIndex != savedCol.DisplayIndex ||
					currentCol.ReadOnly != savedCol.ReadOnly ||
					currentCol.Width != savedCol.Width)
				{
					return true;
				}
			}

			return false;
		}
	}
}
