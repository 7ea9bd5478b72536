/*
 * Chooses formatted or unformatted value handling; Formatted is zero, the default.
 */
namespace RaltaRix.Office.Excel
{
	public enum ExcelFormat
	{
		Formatted = 0,
		Unformatted
	}
}
