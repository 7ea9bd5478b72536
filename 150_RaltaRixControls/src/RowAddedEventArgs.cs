/*
 * Carries the DataRow just added to a DataTable, together with its index, to handlers of a
 * row-added event; both values are set once at construction and are read-only afterwards.
 */
using System;
using System.Data;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Event arguments for the event raised when a row is added to the underlying DataTable. 
    /// </summary>
    public class RowAddedEventArgs : EventArgs
    {
        /// <summary>
        /// The new row.
        /// </summary>
        public DataRow Row { get; }

        /// <summary>
        /// The index of the new row.
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// Initializes a new instance of the RowAddedEventArgs class.
        /// Event arguments for the event raised when a row is added to the underlying DataTable. 
        /// </summary>
        /// <param name="row">The new row.</param>
        /// <param name="rowIndex">The index of the new row.</param>
        public RowAddedEventArgs(DataRow row, int rowIndex)
        {
            // Stored as given, with no null or range check on either argument.
            this.Row = row;
            this.RowIndex = rowIndex;
        }
    }
}
