/*
 * Option for first and last cell, row and column searches: ValueAndStyle (zero) or ValueOnly.
 */
namespace RaltaRix.Office.Excel
{
	public enum ExcelSearch
    {
        ValueAndStyle   = 0,
        ValueOnly
	}
}
