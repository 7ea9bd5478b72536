/*
 * Holds the address of one merged cell region.
 */
namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelMergedRegion
	{
		public string		Address { get; set; }
	}
}
