/*
 * Pairs a cell address with the formula it holds.
 */
namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelFormulaCell
	{
		public string			Address		{ get; set; }
		public string			Formula		{ get; set; }
	}
}
