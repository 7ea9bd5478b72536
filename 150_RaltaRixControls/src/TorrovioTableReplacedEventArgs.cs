/*
 * Carries the DataTable that has replaced the previous one to handlers of the table-replaced
 * event; the table is fixed at construction and exposed read-only.
 */
using System;
using System.Data;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Event arguments for the event raised when the DataTable object is replaced. 
    /// </summary>
    public class TorrovioTableReplacedEventArgs : EventArgs
    {
        /// <summary>
        /// The new data table.
        /// </summary>
        public DataTable NewTable { get; }

        /// <summary>
        /// Initializes a new instance of the TorrovioTableReplacedEventArgs class.
        /// Event arguments for the event raised when the DataTable object is replaced. 
        /// </summary>
        /// <param name="newTable">The new data table.</param>
        public TorrovioTableReplacedEventArgs(DataTable newTable)
        {
            // Stored as given; a null table is not rejected here.
            this.NewTable = newTable;
        }
    }
}
