/*
 * Runs control queries from the property editor and fills in their parameters. ExecuteQuery
 * unhighlights the previous results, evaluates the query on the MatchControl, brings the first
 * recordable result to the front and highlights all results. ReplaceQueryParameters collects @name
 * tokens that match known parameters and asks for their values in a dialog owned by the topmost
 * query editor, then substitutes them. ExtractToDataTable passes the work to the table control and
 * turns any failure into null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RaltaRix.Adapters;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Recording;
using Torrovio.Shared;
using ITableExtractionControl = RaltaRix.Adapters.ITableExtractionControl;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Service for executing queries as a part of a control query through the
    /// property editor, and highlighting them once executed.
    /// </summary>
    [Service(typeof(IQueryExecutionService), ServiceType.UI, SupportedContainers.WPFDesigner)]
    public class QueryExecutionService : IQueryExecutionService
    {
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IDIProvider mDiProvider;
        private readonly IDialogService mDialogService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialogService">An implementation of <see cref="IDialogService"/></param>
        /// <param name="logger">Torrovio logger</param>
        /// <param name="windowManagementService">An implementation of <see cref="IWindowManagementService"/></param>
        /// <param name="diProvider"></param>
        public QueryExecutionService(IDialogService dialogService, ILogger logger, IWindowManagementService windowManagementService, IDIProvider diProvider)
        {
            mDialogService = dialogService;
            mLogger = logger;
            mWindowManagementService = windowManagementService;
            mDiProvider = diProvider;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public bool ExecuteQuery(MatchControl control, string query)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            try
            {
                // The old results are unhighlighted while QueryResults still holds them, before
                // evaluation runs.
                ToggleHighlight(control, false);
                control.EvaluateQuery(query);

                // Null or empty results return false, and nothing is highlighted.
                if (control.QueryResults == null || control.QueryResults.Count == 0)
                {
                    return false;
                }

                // Only the first result that implements IRecordableTarget is activated. The other
                // results are only highlighted.
                IRecordableTarget firstResult = control.QueryResults.OfType<IRecordableTarget>().FirstOrDefault();

                if (firstResult != null)
                {
                    firstResult.ActivateAndBringToFront();
                }

                // ToggleHighlight returns true whenever QueryResults is non-null, which is already
                // established here, so this path returns true.
                if (ToggleHighlight(control, 
                    true)) // highlight the results of the query
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and reported as false.
                mLogger.LogDebug<QueryExecutionService>(StudioLoggerConsts.DESIGNER, ex, "Error executing query.");
                return false;
            }
        }


        /// <inheritdoc/>
        public string ReplaceQueryParameters(string query, IList<ControlQueryParameterModel> modelParams)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                // A query that is empty or only whitespace also raises ArgumentNullException.
                throw new ArgumentNullException(nameof(query));
            }

            if (modelParams == null)
            {
                throw new ArgumentNullException(nameof(modelParams));
            }

            var parameters = GetParametersFromQuery(query, modelParams);
            if (parameters.Any())
            {
                var result = mDialogService.ShowDialog<QueryParametersWindow, IEnumerable<ControlQueryParameterModel>>(
                    mWindowManagementService.GetTopMostWindow<QueryEditorWindow>(),
                    mDiProvider,
                    parameters,
                    new Dictionary<string, object>());

                // A null dialog result yields an empty string, not the original query.
                if (result == null)
                {
                    return string.Empty;
                }

                return ReplaceParamNameWithValue(query, result);
            }
            else
            {
                return query;
            }
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public bool ToggleHighlight(MatchControl control, bool highlight)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            if (control.QueryResults == null)
            {
                return false;
            }

            // Each result is cast to VirtualControl by the foreach, so a result of another type
            // throws InvalidCastException. Null entries are skipped.
            foreach (VirtualControl target in control.QueryResults)
            {
                if (highlight)
                {
                    target?.Highlight(false, null);
                }
                else
                {
                    target?.UnHighlight();
                }
            }

            // Returns true even when the result list is empty.
            return true;
        }

        /// <inheritdoc/>
        public System.Data.DataTable ExtractToDataTable(ITableExtractionControl control, string convertedQuery)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            
            try
            {
                return control.ExtractQueryToDataTable(convertedQuery, false, 0);
            }
            catch (Exception ex)
            {
                mLogger.LogDebug<QueryExecutionService>(StudioLoggerConsts.DESIGNER, ex, "Error executing query.");
                return null;
            }
        }

        private string ReplaceParamNameWithValue(string query, IEnumerable<ControlQueryParameterModel> parameters)
        {
            // Matches @word with an optional quote on either side. With user=bob and id=5,
            // name="@user" and id=@id becomes name="bob" and id=5.
            Regex stringWithQuotes = new Regex("\"?@\\w+\"?");

            var result = stringWithQuotes.Replace(query,
                match =>
                {
                    var paramName = match.Value.Trim('"');
                    // Comparison ignores case, unlike the exact-case lookup in
                    // GetParametersFromQuery.
                    var param = parameters.FirstOrDefault(p => ('@' + p.Name).Equals(paramName, StringComparison.OrdinalIgnoreCase));

                    if (param != null)
                    {
                        // A quoted token is always rewritten with quotes, and a null value then
                        // gives "". An unquoted token with a null value stays as it was.
                        return match.Value.StartsWith("\"")
                            ? "\"" + param.Value + "\""
                            : param.Value ?? match.Value; // dont need to add quotes for non-string parameters that are replaced with a query value
                    }

                    // leave the parameter in place if the collection has not been provided for it
                    return match.Value;
                });

            return result;
        }

        private IList<ControlQueryParameterModel> GetParametersFromQuery(string query,
            IList<ControlQueryParameterModel> modelParameters)
        {
            var pattern = new Regex("@[\\w]+");
            var parametersFromQuery = new List<ControlQueryParameterModel>();

            MatchCollection works = pattern.Matches(query);

            foreach (Match m in works)
            {
                var paramName = m.Value.TrimStart('@');
                // Names must match exactly, including case. Each model parameter is listed once,
                // in order of first appearance, and unknown tokens are ignored.
                var param = modelParameters.FirstOrDefault(p => p.Name == paramName);

                if (param != null && !parametersFromQuery.Contains(param))
                {
                    parametersFromQuery.Add(param);
                }
            }

            return parametersFromQuery;
        }
    }
}
