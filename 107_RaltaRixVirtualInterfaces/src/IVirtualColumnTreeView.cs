/*
 * Reads the per-column text of tree nodes, each identified by a TreeNodeId, by column index or by
 * column name.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("407CD428-06BA-4150-8F10-0AC6C5EF128A")]
    public interface IVirtualColumnTreeView
    {
        int GetColumnCount(ref ObjectUri o);
        string GetColumnHeader(ref ObjectUri o, int column);
        /// <summary>
        /// Maps header text to the column index that GetValue takes.
        /// </summary>
        int GetColumnIndexByHeader(ref ObjectUri o, string header);

        string GetValue(ref ObjectUri o, ref TreeNodeId nodeId, int column);
        string GetValueByColumnName(ref ObjectUri o, ref TreeNodeId nodeId, string columnName);
    }
}
