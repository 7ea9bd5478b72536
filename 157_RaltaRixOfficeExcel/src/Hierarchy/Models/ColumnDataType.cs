/*
 * Kinds a column's data can be classed as; Text is zero.
 */
namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public enum ColumnDataType
	{
		Text,
		Numeric,
		Date,
		Currency,
		Boolean,
		Mixed,
		Empty
	}
}
