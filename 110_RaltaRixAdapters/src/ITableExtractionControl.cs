/*
 * Runs a query into a DataTable, with optional pagination and a timeout that defaults to zero, and
 * registers extraction methods by name and Type.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RaltaRix.Adapters
{
    public interface ITableExtractionControl
    {
        DataTable ExtractQueryToDataTable(string query, bool shouldPaginate, int timeout = 0);
        void AddDynamicExtractionMethods(IDictionary<string, Type> parameters);
    }
}
