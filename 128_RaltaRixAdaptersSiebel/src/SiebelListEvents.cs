/*
 * Event argument types for list row, cell and column-sort notifications. Each comes in a plain
 * form deriving from EventArgs and a cancelable form deriving from CancelEventArgs, which lets
 * handlers ask the raiser to stop the action. Cell arguments extend the matching row arguments, so
 * code written for row arguments also accepts cell arguments. All values are fixed at construction
 * and are read-only afterwards.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Siebel 
{
	#region SiebelList Non-Cancelable Event Arg Classes

	/// <summary>
	/// <c>SiebelListRowEventArgs</c> defines common event arguments for row events.
	/// </summary>
	public class SiebelListRowEventArgs : EventArgs
	{
		/// <summary>
		/// Row index exactly as the raiser passed it; nothing here checks its range.
		/// </summary>
		private int mRow;
		public SiebelListRowEventArgs(int row) { mRow = row; }
		public int Row { get { return mRow; } }
	}


	/// <summary>
	/// <c>SiebelListColumnSortEventArgs</c> defines common event arguments for column sorting.
	/// </summary>
	public class SiebelListColumnSortEventArgs : EventArgs
	{
		private int mColumn;
		private bool mAscending;
		/// <summary>
		/// The parameter named col becomes the Column value.
		/// </summary>
		public SiebelListColumnSortEventArgs(int col, bool ascending) { mColumn = col; mAscending = ascending;}
		public int Column { get { return mColumn; } }
		public bool Ascending { get { return mAscending; } }
	}


	/// <summary>
	/// <c>SiebelListCellEventArgs</c> defines common event arguments for cell events.
	/// </summary>
	public class SiebelListCellEventArgs : SiebelListRowEventArgs
	{
		private int mColumn;
		/// <summary>
		/// The row is stored by the base class, so only the column is kept here.
		/// </summary>
		public SiebelListCellEventArgs(int row, int column) : base(row) { mColumn = column; }
		public int Column { get { return mColumn; } }
	}

	#endregion


	#region SiebelList Cancelable Event Arg Classes

	/// <summary>
	/// <c>SiebelListRowCancelEventArgs</c> defines common event arguments for cancelable row events.
	/// </summary>
	public class SiebelListRowCancelEventArgs : CancelEventArgs
	{
		private int mRow;
		/// <summary>
		/// Cancel starts false, as inherited from CancelEventArgs, and handlers set it to true to
		/// ask the raiser to stop.
		/// </summary>
		public SiebelListRowCancelEventArgs(int row) { mRow = row; }
		public int Row { get { return mRow; } }
	}


	/// <summary>
	/// <c>SiebelListColumnSortCancelEventArgs</c> defines common event arguments for cancelable column sorting.
	/// </summary>
	public class SiebelListColumnSortCancelEventArgs : CancelEventArgs
	{
		private int mColumn;
		private bool mAscending;
		public SiebelListColumnSortCancelEventArgs(int col, bool ascending) { mColumn = col; mAscending = ascending;}
		public int Column { get { return mColumn; } }
		public bool Ascending { get { return mAscending; } }
	}


	/// <summary>
	/// <c>SiebelListCellCancelEventArgs</c> defines common event arguments for cancelable cell events.
	/// </summary>
	public class SiebelListCellCancelEventArgs : SiebelListRowCancelEventArgs
	{
		private int mColumn;
		/// <summary>
		/// Row and the inherited Cancel flag come from SiebelListRowCancelEventArgs.
		/// </summary>
		public SiebelListCellCancelEventArgs(int row, int column) : base(row) { mColumn = column; }
		public int Column { get { return mColumn; } }
	}

	#endregion
}
