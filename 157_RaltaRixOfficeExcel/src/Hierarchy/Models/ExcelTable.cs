/*
 * Describes a named table: its address, data-row count, which data rows are empty, and its
 * columns.
 */
using System.Collections.Generic;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelTable
	{
		public string			Name		{ get; set; }
		public string			Address		{ get; set; }
		public int				DataRowCount{ get; set; }
		public List<int> 		EmptyDataRows { get; set; }

		public List<ExcelColumn>	Columns		{ get; set; }
	}
}
