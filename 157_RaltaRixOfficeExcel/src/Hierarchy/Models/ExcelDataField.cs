/*
 * Describes one labelled value: its label, the address holding it, its type and formula.
 */
using GemBox.Spreadsheet;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelDataField
	{
		public string		Label			{ get; set; }
		public string		ValueAddress	{ get; set; }
		public string		ValueType		{ get; set; }
		public string		Formula			{ get; set; }
	}
}
