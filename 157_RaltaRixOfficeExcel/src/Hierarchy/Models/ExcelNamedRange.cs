/*
 * Pairs a range name with its address.
 */
namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelNamedRange
	{
		public string		Name		{ get; set; }
		public string		Address		{ get; set; }
	}
}
