/*
 * Extracts the rows of an HTML table into JSON text or a DataTable, taking column definitions from
 * child TableColumnExtraction controls. Every path gathers column names, initial selectors and
 * compiled per-column queries through RetrieveColumnarData, then asks the verified table element
 * for a JSON object whose "rows" array holds one object per row. When PaginationControl is set,
 * ExtractAllTabularData repeatedly extracts a page and advances, either by clicking a web control
 * or by invoking an automator. The constructor registers two dynamic methods, ExtractToDataTable
 * and ExtractToJson, and InvokeMethod routes calls to them, replacing @-prefixed placeholders in
 * the query with argument values.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using Newtonsoft.Json.Linq;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using System.Linq;
using RaltaRix.Adapters.Web.WebBase.Targets;
using System.Collections.Generic;
using RaltaRix.Automation;
using System.Threading;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Table control whose data is read through row and column queries rather than keys; the two
    /// extraction method names are declared as known dynamic members so they can be called by name.
    /// </summary>
    [ObjectExplorerContainer(true, false)]
    [DesignerCategory("Code")]
    [System.Drawing.ToolboxBitmap(typeof(Table), "Table.bmp")]
    [ToolboxItem(false)]
    [KnownDynamicMemberNames(new string[] { EXTRACT_TO_DATATABLE_METHOD_NAME, EXTRACT_TO_JSON_METHOD_NAME })]
    public class TableExtraction : WebControl, ITableExtractionControl
    {
        // Timeout in milliseconds used whenever a caller passes zero or a negative value.
        private const int DEFAULT_PAGINATION_CONTROL_TIMEOUT = 5000;

        public const string EXTRACT_TO_JSON_METHOD_NAME = "ExtractToJson";
        public const string EXTRACT_TO_DATATABLE_METHOD_NAME = "ExtractToDataTable";
        // Name of the int parameter that every dynamic extraction method ends with; InvokeMethod
        // reads it as the timeout and never substitutes it into the query.
        public const string EXTRACT_METHOD_TIMEOUT_PARAMETER_NAME = "waitTimeout";

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        [Browsable(false)]
        public override bool UseKeys
        {
            get
            {
                return false;
            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public override UseKeysOrQuery UseKeysOrQuery
        {
            get
            {
                return UseKeysOrQuery.UseQuery;
            }
            set
            {
                
            }
        }

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        [Browsable(false)]
        public override bool CanExecuteQuery
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the control/automation used in pagination.
        /// </summary>
        /// <remarks>Used to facilitate DataExtraction across multiple pages.</remarks>
        [Editor("Torrovio.Applications.Design.Editors.PaginationSelectionEditor, Torrovio.Applications.Design", typeof(UITypeEditor))]
        [Description("Control/automation to use to facilitate data extraction across multiple pages.")]
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public ReferenceIdentity PaginationControl
        {
            get; set;
        }
        public TableExtraction()
        {
            // Registers both extraction methods with only the waitTimeout parameter, so they can
            // be called before any custom parameters are added.
            AddDynamicExtractionMethods();
        }

        protected override Type GetAllowedTargetType()
        {
            return typeof(VirtualHtmlElementTarget);
        }

        protected override string GetAuxiliaryQueryInfoFromMatchRules(string initialSelector)
        {
            return string.Empty;
        }

        // An empty query falls back to QueryString, then base.Query; shouldPaginate selects the
        // paginated path, while the other branch reads one page and copies each row's values into
        // a column of the same name.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public DataTable ExtractQueryToDataTable(string query, bool shouldPaginate, int timeout = 0)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                // QueryString wins when it is not blank; for example QueryString "" and Query "tr"
                // gives "tr".
                query = string.IsNullOrWhiteSpace(QueryString) ? base.Query : QueryString;
            }

            if (shouldPaginate)
            {
                return EvaluateToDataTable(query, timeout);
            }
            else
            {
                IList<string> columns;
                IList<string> selectors;
                IList<string> queries;
                RetrieveColumnarData(out columns, out selectors, out queries);

                var dataTable = new DataTable();

                foreach (var column in columns)
                {
                    dataTable.Columns.Add(new DataColumn(column));
                }

                var jsonResult = ExtractSinglePage(query);

                if (!string.IsNullOrWhiteSpace(jsonResult))
                {
                    var rowsArray = JArray.Parse(jsonResult);
                    foreach (JToken row in rowsArray)
                    {
                        var dataRow = dataTable.NewRow();
                        foreach (var column in columns)
                        {
                            dataRow[column] = row[column];
                        }

                        dataTable.Rows.Add(dataRow);
                    }
                }

                return dataTable;
            }
        }

        // Each dictionary entry becomes a parameter in enumeration order and waitTimeout is always
        // appended last; for example {city: string} gives city at position 0 and waitTimeout at
        // position 1.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public void AddDynamicExtractionMethods(IDictionary<string, Type> parameters = null)
        {
            var parameterList = new List<DynamicParameterInfo>();
            var paramIndex = 0;

            if (parameters != null)
            {
                foreach (var keyValuePair in parameters)
                {
                    parameterList.Add(new DynamicParameterInfo(keyValuePair.Key, keyValuePair.Value, false, false, paramIndex++));
                }
            }

            parameterList.Add(new DynamicParameterInfo(EXTRACT_METHOD_TIMEOUT_PARAMETER_NAME, typeof(int), false, false, paramIndex));

            // Both methods share the same parameter array, so they accept identical arguments and
            // differ only in the return type.
            DynamicMembers.AddDynamicMethod(EXTRACT_TO_DATATABLE_METHOD_NAME, parameterList.ToArray<DynamicParameterInfo>(), typeof(DataTable), true, EXTRACT_TO_DATATABLE_METHOD_NAME);
            DynamicMembers.AddDynamicMethod(EXTRACT_TO_JSON_METHOD_NAME, parameterList.ToArray<DynamicParameterInfo>(), typeof(string), true, EXTRACT_TO_JSON_METHOD_NAME);
        }

        // Only the two extraction names are handled here; every other name, or any case where the
        // dynamic call returns null, falls through to the base implementation.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public override object InvokeMethod(string methodName, object[] parameters, string sourceString)
        {
            if (methodName != EXTRACT_TO_DATATABLE_METHOD_NAME && methodName != EXTRACT_TO_JSON_METHOD_NAME)
            {
                return base.InvokeMethod(methodName, parameters, sourceString);
            }

            // The dynamic method is matched by name and argument count, so a call with the wrong
            // number of arguments goes to the base implementation.
            var method = DynamicMembers.GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameters.Length);

            if (method == default)
            {
                return base.InvokeMethod(methodName, parameters, sourceString);
            }

            var query = Query;

            // With a blank query no placeholders can be replaced, so the method runs with the
            // default timeout.
            if (string.IsNullOrWhiteSpace(query))
            {
                return ExecuteDynamicMethod(methodName, query, null) ?? base.InvokeMethod(methodName, parameters, sourceString);
            }

            int? timeout = null;
            method.GetParameters().ToList().ForEach(paramInfo =>
            {
                if (paramInfo.Name == EXTRACT_METHOD_TIMEOUT_PARAMETER_NAME)
                {
                    // A non-int argument yields null, which later selects the default timeout.
                    timeout = parameters[paramInfo.Position] as int?;
                    return;
                }

                // Placeholders are plain text replacements; for example query "//tr[@city]" with
                // city "Paris" becomes "//tr[Paris]".
                query = query.Replace($"@{paramInfo.Name}", ConvertParameterValue(parameters[paramInfo.Position]));
            });

            return ExecuteDynamicMethod(methodName, query, timeout) ?? base.InvokeMethod(methodName, parameters, sourceString);
        }

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public string EvaluateToJson()
        {
            return EvaluateToJson(DEFAULT_PAGINATION_CONTROL_TIMEOUT);
        }

        // Same query fallback as ExtractQueryToDataTable, but returns the JSON row array text
        // without building a DataTable.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public string InternalExtractToJson(bool shouldPaginate, string query, int timeout = 0)
        {
            if(string.IsNullOrWhiteSpace(query))
            {
                query = string.IsNullOrWhiteSpace(QueryString) ? base.Query : QueryString;
            }

            if (shouldPaginate)
            {
                return EvaluateToJson(query, timeout);
            }
            else
            {
                return ExtractSinglePage(query);
            }
        }

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public string EvaluateToJson(int timeout)
        {
            string query = string.IsNullOrWhiteSpace(QueryString) ? base.Query : QueryString;
            return EvaluateToJson(query, timeout);
        }

        // Compiles the row query, then gathers the columns and delegates to ExtractAllTabularData,
        // which paginates only if PaginationControl is set.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public string EvaluateToJson(string query, int timeout = 0)
        {
            string compiledQuery = CompileQuery(query);
            // For example timeout 0 or -1 becomes 5000, while 2000 stays 2000.
            int compiledTimeout = (timeout > 0) ? timeout : DEFAULT_PAGINATION_CONTROL_TIMEOUT;

            IList<string> columns;
            IList<string> selectors;
            IList<string> queries;
            RetrieveColumnarData(out columns, out selectors, out queries);

            return ExtractAllTabularData(compiledQuery, columns.ToArray(), selectors.ToArray(), queries.ToArray(), compiledTimeout);
        }

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public DataTable EvaluateToDataTable()
        {
            return EvaluateToDataTable(DEFAULT_PAGINATION_CONTROL_TIMEOUT);
        }

        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public DataTable EvaluateToDataTable(int timeout)
        {
            string query = string.IsNullOrWhiteSpace(QueryString) ? base.Query : QueryString;
            return EvaluateToDataTable(query, timeout);
        }

        // Builds one text-named DataColumn per extraction column in ColumnOrder, then fills one
        // DataRow per JSON row object by looking up each column name as a key.
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        public DataTable EvaluateToDataTable(string query, int timeout = 0)
        {
            string compiledQuery = CompileQuery(query);
            int compiledTimeout = (timeout > 0) ? timeout : DEFAULT_PAGINATION_CONTROL_TIMEOUT;

            IList<string> columns;
            IList<string> selectors;
            IList<string> queries;
            RetrieveColumnarData(out columns, out selectors, out queries);

            var returnValue = ExtractAllTabularData(compiledQuery, columns.ToArray(), selectors.ToArray(), queries.ToArray(), compiledTimeout);
            var dataTable = new DataTable();

            foreach (var column in columns)
            {
                var dataColumn = new DataColumn(column);
                dataTable.Columns.Add(dataColumn);
            }
            
            if (!string.IsNullOrWhiteSpace(returnValue))
            {
                var rowsArray = JArray.Parse(returnValue);
                foreach(JToken row in rowsArray)
                {
                    var dataRow = dataTable.NewRow();
                    foreach(var column in columns)
                    {
                        dataRow[column] = row[column];
                    }

                    dataTable.Rows.Add(dataRow);
                }
            }
            
            return dataTable;

        }

        // Collects child TableColumnExtraction controls sorted by ColumnOrder; the three output
        // lists are index-aligned, so entry i of each describes the same column.
        private void RetrieveColumnarData(out IList<string> columns, out IList<string> selectors, out IList<string> queries)
        {
            var tableColumns = Controls.ToArray().OfType<TableColumnExtraction>().OrderBy(column => column.ColumnOrder);
            columns = new List<string>();
            selectors = new List<string>();
            queries = new List<string>();

            foreach (var column in tableColumns)
            {
                var controlQuery = string.IsNullOrWhiteSpace(column.QueryString) ? column.Query : column.QueryString;

                columns.Add(column.Name);
                selectors.Add(column.InitialXpathSelector);
                // Each column query is compiled relative to that column's initial XPath selector.
                queries.Add(CompileQuery(controlQuery, column.InitialXpathSelector));
            }
        }

        // Reads only the currently shown rows and returns the array's JSON text; no pagination
        // control is consulted.
        private string ExtractSinglePage(string rowQuery)
        {
            var compiledRowQuery = CompileQuery(rowQuery);

            IList<string> columns;
            IList<string> selectors;
            IList<string> queries;
            RetrieveColumnarData(out columns, out selectors, out queries);

            var rows = ExtractTabularData(compiledRowQuery, columns.ToArray(), selectors.ToArray(), queries.ToArray());
            return rows.ToString();
        }

        // Accumulates rows from every page into one array and returns its JSON text.
        private string ExtractAllTabularData(string rowQuery, string[] columns, string[] selectors, string[] queries, int timeout)
        {
            var returnValue = new JArray();

            if (PaginationControl != null)
            {
                var description = base.Site.GetService<IComponentIndexService>(true);
                var component = description.GetInstance(PaginationControl);
                if (component is WebControl webPaginationControl)
                {
                    JArray previousPage = null;
                    // Keeps looping while the pagination control appears within the timeout.
                    while (webPaginationControl.WaitForCreate(timeout))
                    {
                        // Set when the pagination control is destroyed, which is taken as the sign
                        // that the next page has begun loading.
                        var destroyedHandle = new ManualResetEvent(false);
                        webPaginationControl.Destroyed += (sender, e) =>
                        {
                            destroyedHandle.Set();
                        };

                        var currentPage = ExtractTabularData(rowQuery, columns, selectors, queries);
                        // Stops when a page matches the previous one exactly, so a page that does
                        // not change after a click is never added twice.
                        if (previousPage != null && previousPage.ToString() == currentPage.ToString())
                        {
                            break;
                        }

                        previousPage = currentPage;
                        foreach (JToken row in previousPage)
                        {
                            returnValue.Add(row);
                        }

                        // Click, then wait up to the timeout for the control to be destroyed
                        // before checking again whether it has been recreated.
                        webPaginationControl.PerformClick2();
                        destroyedHandle.WaitOne(timeout);
                        destroyedHandle.Reset();
                    }

                    // After the control stops appearing, the page now showing is added unless it
                    // repeats the last page already added.
                    var rowsArray = ExtractTabularData(rowQuery, columns, selectors, queries);
                    if(previousPage == null || previousPage.ToString() != rowsArray.ToString())
                    {
                        foreach (JToken row in rowsArray)
                        {
                            returnValue.Add(row);
                        }
                    }
                }
                else
                {
                    // A reference that does not resolve to a WebControl is looked up again through
                    // the runtime service's component index, where it may be an Automator.
                    var runtimeService = base.Site.GetService<Torrovio.RaltaRix.Services.IRuntimeServiceProvider>(true);
                    description = runtimeService.GetInstance<IComponentIndexService>();

                    component = description.GetInstance(PaginationControl);

                    if (component is Automator automatorPaginationControl)
                    {
                        var invokeNext = true;
                        JArray rowsArray = null;
                        while (invokeNext)
                        {
                            rowsArray = ExtractTabularData(rowQuery, columns, selectors, queries);
                            foreach (JToken row in rowsArray)
                            {
                                returnValue.Add(row);
                            }

                            // Continues only while the automator returns exactly true; any other
                            // result, including null, ends the loop.
                            invokeNext = automatorPaginationControl.InvokeEntryPoint(new object[0]) as bool? == true;
                        }

                        // The page shown after the last invocation is added only if it differs
                        // from the last page read in the loop.
                        var rowsArrayFinal = ExtractTabularData(rowQuery, columns, selectors, queries);
                        if (rowsArray != null && rowsArray.ToString() != rowsArrayFinal.ToString())
                        {
                            foreach (JToken row in rowsArrayFinal)
                            {
                                returnValue.Add(row);
                            }
                        }

                    }
                }

            }
            else
            {
                // With no pagination control, exactly one page is read.
                var rows = ExtractTabularData(rowQuery, columns, selectors, queries);
                foreach (JToken row in rows)
                {
                    returnValue.Add(row);
                }
            }

            return returnValue.ToString();
        }

        // Returns an empty array when the element cannot be verified or the element returns blank
        // text.
        private JArray ExtractTabularData(string rowQuery, string[] columns, string[] selectors, string[] queries)
        {
            var tableElement = VerifyElement();

            if(tableElement != null)
            {
                var result = tableElement.ExtractTabularData(
                rowQuery,
                columns.ToArray(),
                selectors.ToArray(),
                queries.ToArray());

            if (!string.IsNullOrWhiteSpace(result))
            {
                   var tableData = JObject.Parse(result);
                   // The element's result is a JSON object, and only its "rows" member is used.
                   return tableData["rows"] as JArray;
            }
            }

            return new JArray();
        }

        // Returns null for any other name, which makes InvokeMethod fall back to the base
        // implementation.
        private object ExecuteDynamicMethod(string methodName, string query, int? timeout)
        {
            switch (methodName)
            {
                case EXTRACT_TO_DATATABLE_METHOD_NAME:
                    return timeout.HasValue ? EvaluateToDataTable(query, timeout.Value) : EvaluateToDataTable(query);

                case EXTRACT_TO_JSON_METHOD_NAME:
                    return timeout.HasValue ? EvaluateToJson(query, timeout.Value) : EvaluateToJson(query);
            }

            return null;
        }

        // SensitiveData is converted to plain text so it can be placed into the query; a null
        // argument yields null.
        private string ConvertParameterValue(object parameterValue)
        {
            if (parameterValue is SensitiveData sensitiveData)
            {
                return sensitiveData.Data.FromSecureString();
            }

            return parameterValue?.ToString();
        }

    }
}
