/*
 * Clear, copy and move option: ValueAndStyle, the zero default, or ValueOnly.
 */
namespace RaltaRix.Office.Excel
{
	public enum ExcelOption
    {
        ValueAndStyle   = 0,
        ValueOnly
	}
}
