/*
 * Describes one column: its index, letter, heading, data type, a formula and any allowed values.
 */
using System.Collections.Generic;
using GemBox.Spreadsheet;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelColumn
	{
		public int				Index			{ get; set; }
		public string			Letter			{ get; set; }
		public string			HeadingName		{ get; set; }
		public ColumnDataType	DataType		{ get; set; }
		public string			Formula			{ get; set; }
		public List<string>		AllowedValues	{ get; set; }
	}
}
