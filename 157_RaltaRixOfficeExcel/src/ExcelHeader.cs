/*
 * Tells a table export whether a header is present; NoHeader is zero.
 */
namespace RaltaRix.Office.Excel
{
	public enum ExcelHeader
	{
		NoHeader	= 0,
		Header
	}
}
