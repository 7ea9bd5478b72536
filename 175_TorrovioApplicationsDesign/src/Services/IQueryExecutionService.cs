using System.Collections.Generic;
using System.Data;
using Torrovio.Design.Models;
using RaltaRix.Adapters;


namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// ReplaceQueryParameters fills a query's parameters from ControlQueryParameterModel values,
    /// and ExtractToDataTable takes the converted query. ToggleHighlight's flag turns highlighting
    /// on or off, and its result reports the outcome.
    /// </summary>
    public interface IQueryExecutionService
    {
        /// <summary>
        /// Executes the given query for the given control using IMatchControl.TestQuery
        /// </summary>
        /// <param name="control"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        bool ExecuteQuery(MatchControl control, string query);

        /// <summary>
        /// Replaces the parameter(s) in the given query using the values in the list of strings
        /// </summary>
        /// <param name="query"></param>
        /// <param name="modelParams"></param>
        /// <returns></returns>
        string ReplaceQueryParameters(string query, IList<ControlQueryParameterModel> modelParams);

        /// <summary>
        /// Toggles whether controls are or are not highlighted.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="highlight"></param>
        /// <returns></returns>
        bool ToggleHighlight(MatchControl control, bool highlight);

        /// <summary>
        /// Takes the given control, executes query using the IQueryModelLoaderService, and extracts all data from the control into a data table.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="convertedQuery"></param>
        /// <returns></returns>
        DataTable ExtractToDataTable(ITableExtractionControl control, string convertedQuery);
    }
}
