using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Torrovio.Controls.Extensions
{
	/// <summary>
	/// Class DataTableExtension.
	/// </summary>
	public static class DataTableExtension
	{
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
		public static string[] ExtendTypes => new[] { "System.Data.DataTable", "System.Data.DataRow" };

		/// <summary>
		/// Returns a string containing all field values in a DataRow with the requested separator.
		/// </summary>
		/// <param name="dataRow"></param>
		/// <param name="separator"></param>
		/// <returns></returns>
		[Description("Joins all field values from a DataRow into a string with the requested separator.")]
		public static string DataRowToString(this DataRow dataRow, string separator)
		{
			if (separator == null)
				throw new ArgumentNullException(nameof(separator));

			// string.Join writes null and DBNull fields as empty text. Values are written as they
			// are, with no quoting or escaping.
			return string.Join(separator, dataRow.ItemArray);
		}

		/// <summary>
		/// Returns a string containing all field values in a DataRow in comma delimited format.
		/// </summary>
		/// <param name="dataRow"></param>
		/// <returns></returns>
		[Description("Joins all field values from a DataRow into a comma separated string.")]
		public static string DataRowToString(this DataRow dataRow) => string.Join(",", dataRow.ItemArray);

		/// <summary>
		/// Returns PK distincted rows from DataTable.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="keyColName"></param>
		/// <returns></returns>
		[Description("Returns a DataTable with duplicated rows of specified name removed.")]
		public static DataTable Distinct(this DataTable table, string keyColName)
		{
			// Returns a new table with the same schema and leaves the source unchanged.
			if (keyColName == null)
				throw new ArgumentNullException(nameof(keyColName));

			// Clone a table and not include data.
			DataTable returnTable = table.Clone();
			foreach (DataRow row in table.Rows) {
				bool rowAdded = false;
				// A column name that does not exist throws ArgumentException here, but only when
				// the table has rows.
				object key = row[keyColName];
				foreach (DataRow destRow in returnTable.Rows) {
					// Equals compares the boxed values, so strings match case-sensitively and
					// DBNull equals DBNull. Example: keys A, B, A, null, null keep rows 1, 2 and 4
					// in that order.
					if (destRow[keyColName].Equals(key)) {
						// If the value of requested row is same as key, mark rowAdded as true and break out of loop.
						rowAdded = true;
						break;
					}
				}

				// If rowAdded is not true, import row in new DataTable, this adds to new Rows collection.
				if (!rowAdded)
					returnTable.ImportRow(row);
			}
			return returnTable;
		}

		/// <summary>
		/// Converts DataTable to CSV.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="delimiter"></param>
		/// <param name="includeHeader"></param>
		/// <returns></returns>
		[Description("Outputs a DataTable as a CSV string.")]
		public static string ToCsv(this DataTable table, string delimiter, bool includeHeader)
		{
			// Only data fields are quoted. Header names and DBNull fields are written bare, so an
			// empty string ("") and a null (nothing) stay distinguishable.
			var result = new StringBuilder();

			// Add header column names if requested.
			if (includeHeader) {
				foreach (DataColumn column in table.Columns) {
					result.Append(column.ColumnName);
					result.Append(delimiter);
				}
				// Decrementing Length drops the last appended character. Remove with a count of 0
				// then changes nothing.
				result.Remove(--result.Length, 0);
				result.Append(Environment.NewLine);
			}

			// Create CSV for each row in table.
			foreach (DataRow row in table.Rows) {
				// Excel considers null to be a string value, so we need to add a condition to check for null.
				foreach (var item in row.ItemArray) {
					if (item is DBNull) {
						result.Append(delimiter);
						continue;
					}
					var curItem = item.ToString();

					// Handle double-quotes in the string - double-up on the quotes - this is the deliminator Excel likes.
					curItem = curItem.Replace("\"", "\"\"");

					// Wrap every field value in double quotes so that values containing commas (e.g. addresses) are supported.
					curItem = "\"" + curItem + "\"";

					// Example with delimiter ",": the values 5, DBNull and say "hi" give "5",,"say
					// ""hi""" once the trailing delimiter is dropped.
					result.Append(curItem + delimiter);
				}
				// This drops the last character of the row, the same trim as for the header.
				result.Remove(--result.Length, 0);
				result.Append(Environment.NewLine);
			}

			// Return an empty string when the result holds nothing but a blank line.
			var resultString = result.ToString();
			return resultString == Environment.NewLine ? string.Empty : resultString;

		}

		/// <summary>
		/// Adds columns to a DataTable from a string array.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="columnNames"></param>
		/// <returns></returns>
		[Description("Adds columns to a DataTable from a string array.")]
		public static void AddColumns(this DataTable dataTable, params string[] columnNames)
		{
			// A null array becomes one null name, which DataColumnCollection.Add replaces with a
			// default name, so one column is still added. A duplicate name throws
			// DuplicateNameException.
			if (columnNames == null) {
				columnNames = new string[1];
			}
			// Iterate through params array and create columns in data table.
			foreach (var columnName in columnNames)
				dataTable.Columns.Add(columnName);
		}

		/// <summary>
		/// Orders the supplied columns on a DataTable to the ordinal number from the array.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="columnNames"></param>
		/// <returns></returns>
		[Description("Sets the ordinal number for columns provided in a string array.")]
		public static DataTable SetColumnsOrder(this DataTable dataTable, string[] columnNames)
		{
			if (columnNames == null)
				throw new ArgumentNullException(nameof(columnNames));

			// Columns are moved in array order, so the listed ones end at positions 0 to n-1 in
			// that order and the others follow in their old relative order. Changes are made in
			// place, and a missing name stops the loop with the earlier moves already applied.
			for (var index = 0; index < columnNames.Length; index++) {
				if (!dataTable.Columns.Contains(columnNames[index]))
					throw new IndexOutOfRangeException();
				dataTable.Columns[columnNames[index]]?.SetOrdinal(index);
			}
			return dataTable;
		}
	}
}
