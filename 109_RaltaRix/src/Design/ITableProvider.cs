/*
 * Exposes a table schema string and a method returning a DataTable. The interface is marked with
 * ComponentIndexService.
 */
using System.Data;

namespace RaltaRix.Design
{
    #region ITableProvider

    [ComponentIndexService]
    public interface ITableProvider
    {
        string TableSchema
        { get; }
        DataTable GetTable();
    }

    #endregion
}
