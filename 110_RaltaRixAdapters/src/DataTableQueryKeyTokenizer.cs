/*
 * Extracts @-prefixed parameter tokens from a query key and checks the query as a DataTable filter
 * expression. The table comes from an XML schema supplied by the key provider, either an
 * ITableProvider or a ComponentTypeInfo's TableSchema metadata, and only the first table in that
 * schema is used. For checking, every token is replaced with an empty string literal, in an order
 * that handles longer tokens before their prefixes. The result is passed to DataTable.Select, and
 * its expression errors become the error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Extensions;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// The editor is named by an assembly-qualified string, so this assembly needs no compile-time
    /// reference to the design assembly; design-time property grids resolve it as a UITypeEditor.
    /// </summary>
    [System.ComponentModel.Editor(
    "RaltaRix.Adapters.Design.Editors.DataTableQueryEditor, RaltaRix.Adapters.Design",
    typeof(System.Drawing.Design.UITypeEditor))]
    public class DataTableQueryKeyTokenizer : IKeyTokenizer
    {
        private const string TOKEN_START_CHARACTER = "@";

        /// <summary>
        /// Words are separated by spaces, line breaks, '=', '+', parentheses and single quotes; any
        /// other character, such as a comma, stays part of the word.
        /// </summary>
        private static readonly char[] SPLIT_CHARACTERS = new char[] 
        {
            ' ',
            '\r',
            '\n',
            '=',
            '+',
            '(',
            ')',
            '\'',
        };

        #region IKeyTokenizer Members

        public string[] GetTokens(string keyText, object keyProvider)
        {
            // keyProvider plays no part in token extraction.
            return GetTokenList(keyText).ToArray();
        }

        public bool Validate(string keyText, object keyProvider, out string errorMessage)
        {
            return ValidateQueryAgainstDataTable(keyText, keyProvider, out errorMessage);
        }

        /// <summary>
        /// Helper method to order the tokens in a format that may be safely iterated over for replacement.
        /// </summary>
        /// <param name="originalTokenList">The original list of tokens.</param>
        /// <returns>The list of tokens guaranteed to be in an ordered format.</returns>
        public static IList<string> OrderTokensForReplacement(
            ICollection<string> originalTokenList)
        {
            // Copied so the caller's collection is not reordered.
            List<string> tokenList = new List<string>(originalTokenList);
            tokenList.Sort();
            // Example: [@IdType, @Id] sorts to [@Id, @IdType] and reverses to [@IdType, @Id].
            // Replacing @IdType first stops the @Id replacement from turning it into ''Type.
            tokenList.Reverse(); //tokens will be before their base.

            return tokenList;
        }

        public static string[] GetColumnNames(object keyProvider)
        {
            string tableSchema = GetTableSchema(keyProvider);
            DataTable table = GetTableFromSchema(tableSchema);
            List<string> columnNames = new List<string>();
            // Returns an empty array rather than null when no table can be built; a provider of
            // the wrong type throws from GetTableSchema.
            if (table == null)
            {
                return columnNames.ToArray();
            }

            foreach (DataColumn column in table.Columns)
            {
                if (string.IsNullOrEmpty(column.ColumnName) == false)
                {
                    columnNames.Add(column.ColumnName);
                }
            }

            return columnNames.ToArray();
        }

        /// <summary>
        /// Extracts the token from the query text.
        /// </summary>
        /// <param name="keyText"></param>
        /// <returns></returns>
        private static List<string> GetTokenList(string keyText)
        {
            // Example: "Name = @Name AND (Age=@Age)" splits into Name, @Name, AND, Age, @Age, and
            // the words @Name and @Age are kept in that order; repeated tokens are kept each time.
            string[] tokens = keyText.Split(SPLIT_CHARACTERS, StringSplitOptions.RemoveEmptyEntries);

            //eliminate all the non-tokens
            List<string> tokenList = new List<string>();
            foreach (string s in tokens)
            {
                if (s.StartsWith(TOKEN_START_CHARACTER))
                {
                    tokenList.Add(s);
                }
            }

            return tokenList;
        }

        private static bool ValidateQueryAgainstDataTable(
            string keyText, 
            object keyProvider, 
            out string errorMessage)
        {
            // Exceptions other than InvalidExpressionException, such as one from reading a
            // malformed schema, are not caught and reach the caller.
            string tableSchema = GetTableSchema(keyProvider);
            DataTable table = GetTableFromSchema(tableSchema);
            errorMessage = string.Empty;

            // With no table, validation fails with an empty error message.
            if (table == null)
            {
                return false;
            }

            try
            {
                string validationQuery = BuildValidationQuery(keyText);
                // The schema-built table has no rows, so this call only checks the filter itself;
                // Select reports syntax errors and unknown columns through subtypes of
                // InvalidExpressionException.
                table.Select(validationQuery);
            }
            catch (InvalidExpressionException ex)
            {
                errorMessage = "Invalid query string entered: " + ex.Message;
                Diagnostic.TraceInfo(errorMessage);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Return the table schema from the keyPRovider object.
        /// </summary>
        /// <param name="keyProvider">The object to extract the schema from</param>
        /// <returns>The schema.</returns>
        private static string GetTableSchema(object keyProvider)
        {
            // ITableProvider wins when an object is both kinds; null or any other type falls
            // through to the exception.
            if (keyProvider is ITableProvider)
            {
                return ((ITableProvider)keyProvider).TableSchema;
            }

            ComponentTypeInfo typeInfo = keyProvider as ComponentTypeInfo;
            if (typeInfo != null)
            {
                // The cast throws if the metadata value is not a string; a null value is passed on
                // and treated as having no table.
                return (string)typeInfo.GetExtendedMetaData("TableSchema");
            }

            throw new BaseApplicationException("keyProvider was not a ComponentTypeInfo or an ITableProvider");
        }

        /// <summary>
        /// Create a data table from the table schema.
        /// </summary>
        /// <param name="tableSchema">The schema to create from.</param>
        /// <returns>A table, or null if one could not be created.</returns>
        private static DataTable GetTableFromSchema(string tableSchema)
        {
            if (string.IsNullOrEmpty(tableSchema))
            {
                Diagnostic.TraceInfo("Could not get a table schema to create a data table from.");
                return null;
            }

            DataSet dataSet = new DataSet();
            using (StringReader reader = new StringReader(tableSchema))
            {
                // ReadXmlSchema throws on text that is not a valid XML schema.
                dataSet.ReadXmlSchema(reader);
            }

            if (dataSet.Tables.Count == 0)
            {
                Diagnostic.TraceInfo("No data tables were found for the table schema: " + tableSchema);
                return null;
            }

            // Only the first table is used; any further tables in the schema are ignored.
            return dataSet.Tables[0];

        }

        private static string BuildValidationQuery(string keyText)
        {
            //replace the tokens with ''
            IList<string> tokens = GetTokenList(keyText);
            IList<string> orderedTokenList = OrderTokensForReplacement(tokens);

            foreach(string token in orderedTokenList)
            {
                // Example: "Name = @Name" becomes "Name = ''", a comparison with an empty string
                // literal that Select can parse.
                keyText = keyText.Replace(token, "''");
            }

            return keyText;
        }
        #endregion
    }
}
