using System;
using System.ComponentModel;
using System.Data;

namespace RaltaRix.Controls
{
	/// <summary>
	/// A table of values an automation fills and iterates (the Excel connector exports into it; the
	/// designer's table visualizer shows it).
	/// </summary>
	public class TorrovioTable : Component
	{
		private DataTable mTable;

		/// <summary>
		/// Raised when the table of values is replaced.
		/// </summary>
		public event EventHandler<TorrovioTableReplacedEventArgs> TableReplaced;

		/// <summary>
		/// Gets the table of values.
		/// </summary>
		public DataTable GetTable()
		{
			if (mTable == null)
			{
				mTable = new DataTable();
			}
			return mTable;
		}

		/// <summary>
		/// Replaces the table of values.
		/// </summary>
		/// <param name="table">The new table.</param>
		/// <param name="copy">True to hold a copy of <paramref name="table"/>, false to hold the table itself.</param>
		/// <param name="errorMessage">Null, or why the table was not replaced.</param>
		/// <returns>True when the table was replaced.</returns>
		public bool ReplaceTable(DataTable table, bool copy, out string errorMessage)
		{
			errorMessage = null;
			if (table == null)
			{
				errorMessage = "No table was given.";
				return false;
			}

			mTable = copy ? table.Copy() : table;
			TableReplaced?.Invoke(this, new TorrovioTableReplacedEventArgs(mTable));
			return true;
		}
	}
}
