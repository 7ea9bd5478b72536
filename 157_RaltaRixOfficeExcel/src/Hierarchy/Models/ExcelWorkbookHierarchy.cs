/*
 * Root of the hierarchy model: technology, workbook name, active sheet name and the worksheets.
 */
using System.Collections.Generic;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelWorkbookHierarchy
	{
		public string			Technology		{ get; set; }
		public string			WorkbookName	{ get; set; }
		public string			ActiveSheetName	{ get; set; }
		public List<Worksheet>	Worksheets		{ get; set; }
	}
}
