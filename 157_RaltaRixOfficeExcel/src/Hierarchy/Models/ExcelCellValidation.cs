/*
 * Describes a data validation rule at one address: its type, allowed values and up to two
 * formulas.
 */
using System.Collections.Generic;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class ExcelCellValidation
	{
		public string			Address			{ get; set; }
		public string			ValidationType	{ get; set; }
		public List<string>		AllowedValues	{ get; set; }
		public string			Formula1		{ get; set; }
		public string			Formula2		{ get; set; }
	}
}
