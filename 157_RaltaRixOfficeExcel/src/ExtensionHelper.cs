/*
 * Holds file-name extension constants, each lower-case with a leading dot, for PDF, Excel-family,
 * delimited-text, OpenDocument and plain-text formats. The constants are internal, so only this
 * assembly sees them even though the class itself is public.
 */
namespace RaltaRix.Office.Excel
{
	public static class ExtensionHelper
	{
		#region PDF Extensions

		internal const string PDF_EXTENSION					= ".pdf";

		#endregion

		#region Excel Extensions

		internal const string XLSX_EXTENSION				= ".xlsx";
		internal const string XLSB_EXTENSION				= ".xlsb";
		internal const string XLSM_EXTENSION				= ".xlsm";
		internal const string XLTX_EXTENSION				= ".xltx";
		internal const string XLTM_EXTENSION				= ".xltm";

		internal const string XLS_EXTENSION					= ".xls";
		internal const string XLT_EXTENSION					= ".xlt";

		internal const string CSV_EXTENSION					= ".csv";
		internal const string TSV_EXTENSION					= ".tsv";

		internal const string ODS_EXTENSION					= ".ods";
		internal const string OTS_EXTENSION					= ".ots";

		internal const string TXT_EXTENSION					= ".txt";

		#endregion
	}
}
