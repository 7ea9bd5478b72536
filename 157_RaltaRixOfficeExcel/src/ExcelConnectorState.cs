/*
 * Connector states passed to IExcelRange.Notify; Opened is zero, the default.
 */
namespace RaltaRix.Office.Excel
{
	public enum ExcelConnectorState
	{
		Opened	= 0,
		Closed,
		Modified,
		Saved,
		Reloaded
	}
}
