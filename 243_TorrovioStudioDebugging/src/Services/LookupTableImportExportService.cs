/*
 * Imports and exports a LookupTable's rows as CSV or XML files, choosing the format from the file
 * extension. Both public methods throw on a null table, a table with no columns, or a blank path.
 * Every other failure is reported through a false result and an error message. XML export writes
 * an inline schema. XML import first checks that schema against the table's columns, then reads
 * into a copy of the table that replaces the original only when reading succeeds.
 */
using RaltaRix;
using RaltaRix.Controls;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(ILookupTableImportExportService), ServiceType.Controller, SupportedContainers.All)]
    public class LookupTableImportExportService : ILookupTableImportExportService
    {
        /// <summary>
        /// The XML Schema namespace and the prefix it is bound to for the XPath queries in
        /// CheckXmlSchema.
        /// </summary>
        private const string XML_SCHEMA_NAMESPACE = @"http://www.w3.org/2001/XMLSchema";
        private const string NAMESPACE_NAME = @"xs";
        private readonly IFileService mFileService;

        public LookupTableImportExportService(IFileService fileService)
        {
            mFileService = fileService;
        }

        public bool TryImport(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            if (lookupTable is null)
            {
                throw new ArgumentNullException(nameof(lookupTable));
            }

            if (lookupTable.ColumnCount == 0)
            {
                throw new ArgumentException($"{nameof(lookupTable)} has no columns.");
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            string extension = Path.GetExtension(filePath);
            // The match is exact and case-sensitive, so a file named data.CSV falls to the default
            // branch and fails.
            switch (extension)
            {
                case ".csv":
                    return TryImportCsv(lookupTable, filePath, out errorMessage);

                case ".xml":
                    return TryImportXml(lookupTable, filePath, out errorMessage);

                default:
                    errorMessage = $"Invalid file extension: {extension}";
                    return false;
            }
        }

        public bool TryExport(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            if (lookupTable == null)
            {
                throw new ArgumentNullException(nameof(lookupTable));
            }

            if (lookupTable.ColumnCount == 0)
            {
                throw new ArgumentException($"{nameof(lookupTable)} has no columns.");
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            string extension = Path.GetExtension(filePath);
            switch (extension)
            {
                case ".csv":
                    return TryExportCsv(lookupTable, filePath, out errorMessage);

                case ".xml":
                    return TryExportXml(lookupTable, filePath, out errorMessage);

                default:
                    errorMessage = $"Invalid file extension: {extension}";
                    return false;
            }
        }

        private bool TryImportCsv(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            lookupTable.ImportDelimitedFile(
                filePath,
                LookupTable.Delimiters.comma,
                string.Empty,
                LookupTable.MappingMethod.colnumber,
                true,
                out errorMessage);

            // Success is judged only by the message the library returns. A null message is turned
            // into an empty one and counts as success.
            errorMessage = errorMessage ?? string.Empty;

            return string.IsNullOrEmpty(errorMessage);
        }

        private bool TryImportXml(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            try
            {
                string xml = mFileService.ReadAllText(filePath);

                // The schema is checked before anything is read, so a mismatched file leaves the
                // table unchanged.
                if (!CheckXmlSchema(xml, lookupTable, out string schemaError))
                {
                    errorMessage = $"Invalid xml schema: {schemaError}";
                    return false;
                }

                // The copy keeps the table's columns and types but starts with no rows, which
                // gives ReadXml a target with the right shape.
                DataTable dataTable = lookupTable.GetTable().Copy();
                dataTable.Rows.Clear();

                using var memoryStream = new MemoryStream();
                using var streamWriter = new StreamWriter(memoryStream);

                streamWriter.Write(xml);
                streamWriter.Flush();
                // ReadXml reads from the stream's current position, so the position must return to
                // 0 after writing or nothing would be read.
                memoryStream.Position = 0;

                dataTable.ReadXml(memoryStream);

                // Reached only when reading succeeded. Any exception above, including malformed
                // XML from LoadXml, lands in the catch and the table is not replaced.
                lookupTable.ReplaceTable(dataTable);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        private bool TryExportCsv(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            DataTable dataTable = lookupTable.GetTable();

            try
            {
                var stringBuilder = new StringBuilder();
                // Builds a header row of quoted column names, for example "Id","Name".
                string columnNames = string.Join(",", dataTable.Columns.OfType<DataColumn>().Select(column => $"\"{column.ColumnName}\""));

                stringBuilder.AppendLine(columnNames);

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    var rowString = new StringBuilder();

                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        if (!DBNull.Value.Equals(dataRow[dataColumn.ColumnName]))
                        {
                            // Each value is quoted and embedded quotes are doubled, so the text
                            // say "hi" is written as "say ""hi""".
                            rowString.Append($"\"{dataRow[dataColumn.ColumnName].ToString().Replace("\"", "\"\"")}\",");
                        }
                        else
                        {
                            // A DBNull cell is written as its type's default rather than left
                            // empty: 0 for int and double, False for bool, the null character for
                            // char, the default DateTime, and an empty string for any other type.
                            object defaultDataTypeValue = dataColumn.DataType == typeof(int) ? 0 :
                                                             dataColumn.DataType == typeof(double) ? 0.0 :
                                                             dataColumn.DataType == typeof(bool) ? false :
                                                             dataColumn.DataType == typeof(char) ? '\0' :
                                                             dataColumn.DataType == typeof(System.DateTime) ? new System.DateTime() :
                                                             string.Empty;

                            rowString.Append($"\"{defaultDataTypeValue}\",");
                        }
                    }

                    // Every cell ends with a comma, so the last comma is cut before the row is
                    // added.
                    rowString.Remove(rowString.Length - 1, 1); // Remove trailing comma
                    stringBuilder.AppendLine(rowString.ToString());
                }

                // With no rows, the file holds only the header line.
                mFileService.WriteAllText(filePath, stringBuilder.ToString());

                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        private bool TryExportXml(LookupTable lookupTable, string filePath, out string errorMessage)
        {
            // Works on a copy so the empty-string replacement below does not alter the live table.
            DataTable dataTable = lookupTable.GetTable().Copy();

            try
            {
                // If a cell value is empty, write a empty tag to xml. Empty tags are not deserialized properly.
                // Elements with cdata values are deserialized and can therefore be used as a work-around.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    for (int i = 0; i < dataRow.ItemArray.Length; i++)
                    {
                        // Only string columns are changed; null cells of other types stay DBNull.
                        if (dataRow.ItemArray[i] == DBNull.Value && dataTable.Columns[i].DataType == typeof(string))
                        {
                            dataRow.SetField(i, string.Empty);
                        }
                    }
                }

                using (var memoryStream = new MemoryStream())
                {
                    // WriteSchema embeds the xs:schema node that CheckXmlSchema requires when the
                    // file is imported again.
                    dataTable.WriteXml(memoryStream, XmlWriteMode.WriteSchema);
                    mFileService.WriteAllBytes(filePath, memoryStream.ToArray());
                }

                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        private bool CheckXmlSchema(string xml, LookupTable destinationTable, out string errorMessage)
        {
            errorMessage = string.Empty;

            var xmlDocument = new XmlDocument();
            // LoadXml throws on malformed text, and the caller's catch turns that into the error
            // message.
            xmlDocument.LoadXml(xml);

            var xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            xmlNamespaceManager.AddNamespace(NAMESPACE_NAME, XML_SCHEMA_NAMESPACE);

            XmlNode xmlNode = xmlDocument.SelectSingleNode("//xs:schema", xmlNamespaceManager);

            if (xmlNode is null)
            {
                errorMessage = "No schema node.";
                return false;
            }

            string xmlNamespace = string.Empty;
            // If the schema node has any attributes, the element paths are searched with the xs:
            // prefix; otherwise they are searched without a prefix.
            if (xmlNode.Attributes.Count > 0)
            {
                xmlNamespace = "xs:";
            }

            XmlNodeList xmlNodes = xmlNode.SelectNodes($"//{xmlNamespace}sequence/{xmlNamespace}element", xmlNamespaceManager);

            if (xmlNodes.Count == 0)
            {
                errorMessage = "No columns in schema.";
                return false;
            }

            DataTable dataTable = destinationTable.GetTable();

            // The schema must describe exactly as many columns as the table has. For example, a
            // 3-column table with a 2-element schema fails here.
            if (xmlNodes.Count != dataTable.Columns.Count)
            {
                errorMessage = $"Column mismatch. Table has {dataTable.Columns.Count} column(s), schema has {xmlNodes.Count} column(s).";
                return false;
            }

            var schemaColumnNames = new List<string>();

            for (int i = 0; i < xmlNodes.Count; i++)
            {
                XmlAttribute xmlAttribute = xmlNodes[i].Attributes[@"name"];

                if (xmlAttribute is null)
                {
                    errorMessage = $"column {i} has no name attribute.";
                    return false;
                }

                schemaColumnNames.Add(xmlAttribute.Value);
            }

            // A key field absent from the schema is allowed only when the table's first column
            // auto-increments. This check runs before the general one below, so a missing key
            // field gets this message.
            if (!schemaColumnNames.Contains(destinationTable.KeyField.FieldName) && !dataTable.Columns[0].AutoIncrement)
            {
                errorMessage = $"Column '{destinationTable.KeyField.FieldName}' does not allow nulls";
                return false;
            }

            // Names are then matched regardless of order. A table with Id and Name accepts a
            // schema listing Name and Id, but a schema listing Id and Title fails on Name.
            foreach (DataColumn dataColumn in dataTable.Columns.OfType<DataColumn>())
            {
                if (!schemaColumnNames.Contains(dataColumn.ColumnName))
                {
                    errorMessage = $"Column '{dataColumn.ColumnName}' missing from schema";
                    return false;
                }
            }

            return true;
        }
    }
}
