/*
 * Contract for checking sheet names, column widths, row heights, single addresses and address
 * ranges. The bool checks take throwOnError, true by default; the void ones can report a failure
 * only by throwing. Addresses are accepted as row and column numbers, CellAddress values or
 * strings.
 */
using GemBox.Spreadsheet;
using Torrovio.RaltaRix;

namespace RaltaRix.Office.Excel
{
	public interface IExcelValidator
	{
		bool					ValidateSheetName		(string sheetName, bool throwOnError = true, string description = null);

		bool					ValidateColumnWidth		(double width, bool throwOnError = true);
		bool					ValidateRowHeight		(double height, bool throwOnError = true);

		void					ValidateAddressRange	(int startRow, int startColumn, int endRow, int endColumn);
		void					ValidateAddressRange	(CellAddress startAddress, CellAddress endAddress);

		void					ValidateRow				(int row, string description = null);
		void					ValidateColumn			(int column, string description = null);

		void					ValidateAddress			(int row, int column, string description = null);
		void					ValidateAddress			(CellAddress address, string description = null);
		void                    ValidateAddress			(string address, string description = null);
    }
}
