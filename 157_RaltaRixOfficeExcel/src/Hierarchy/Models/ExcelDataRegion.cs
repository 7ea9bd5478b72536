/*
 * Describes a block of data: its address, row and column counts, a label, labelled fields and
 * formula cells.
 */
using System.Collections.Generic;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelDataRegion
	{
		public string				Address			{ get; set; }
		public int					RowCount		{ get; set; }
		public int					ColumnCount		{ get; set; }
		public string				Label			{ get; set; }
		public List<ExcelDataField>	Fields			{ get; set; }
		public List<ExcelFormulaCell>	FormulaCells	{ get; set; }
	}
}
