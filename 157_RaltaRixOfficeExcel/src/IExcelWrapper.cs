/*
 * Contract over one workbook, exposing the underlying GemBox ExcelFile, its file name, password
 * and a settable Modified flag. Most members name a sheet and then a cell or range, either by
 * address strings or by row and column numbers, with paired overloads for the two forms. The
 * members cover sheets, values, formats, fonts, colours, alignment and formulas, searches
 * returning addresses or DataTables, row and column structure, and table import and export. They
 * also cover saving, reloading, PDF output and loading or saving an IExcelRange. As an
 * IDisposable, an instance is disposed when the caller is done with it.
 */
using GemBox.Spreadsheet;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace RaltaRix.Office.Excel
{
	public interface IExcelWrapper : IDisposable
	{
		#region Properties

		/// <summary>
		/// Exposes the GemBox ExcelFile behind the wrapper for operations not covered by this
		/// contract.
		/// </summary>
		ExcelFile				GemBoxExcelFile					{ get; }

		string					FileName						{ get; }
		/// <summary>
		/// Modified has a setter, so callers can set or clear the flag themselves.
		/// </summary>
		bool					Modified						{ get; set; }
		/// <summary>
		/// The password is held as SensitiveData rather than a plain string.
		/// </summary>
		SensitiveData			Password						{ get; }

		#endregion

		#region Sheet Methods

		/// <summary>
		/// GetAllSheets returns an IList of names; GetSheetName takes an index that pairs with
		/// GetSheetCount.
		/// </summary>
		IList<string>			GetAllSheets					();
		int						GetSheetCount					();
		string					GetSheetName					(int index);
		string					GetDefaultSheetName				();

		/// <summary>
		/// AddSheet and DeleteSheet report their outcome as a bool, while InsertSheet returns
		/// nothing and so can signal failure only by throwing.
		/// </summary>
		bool					AddSheet						(string sheetName);
		void					InsertSheet						(string sheetName, int index);
		bool					DeleteSheet						(string sheetName);
		bool					SheetExists						(string sheetName);

		bool					IsSheetHidden					(string sheetName);

		void					CalculateSheet					(string sheetName);

		/// <summary>
		/// RenameSheet accepts the sheet either by index or by its current name.
		/// </summary>
		void					RenameSheet						(int index, string newSheetName);
		void					RenameSheet						(string oldSheetName, string newSheetName);

		/// <summary>
		/// HideSheet and UnhideSheet return a bool; IsSheetHidden queries the current state.
		/// </summary>
		bool					HideSheet						(string sheetName);
		bool					UnhideSheet						(string sheetName);

		#endregion

		#region Cell Methods

		/// <summary>
		/// Clear overloads take a range as two address strings or as four numbers, and ExcelOption
		/// chooses value with style or value only.
		/// </summary>
		void					ClearCells						(string sheetName, string startAddress, string endAddress, ExcelOption option);
		void					ClearCells						(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelOption option);

		void					ClearRow						(string sheetName, int row, ExcelOption option);
		void					ClearColumn						(string sheetName, int column, ExcelOption option);

		/// <summary>
		/// These two translate between the address-string and row-and-column forms that the
		/// overload pairs in this contract accept.
		/// </summary>
		string					ConvertRowColumnToAddress		(int row, int column);
		void					ConvertAddressToRowColumn		(string address, out int row, out int column);

		object					GetCellValue					(string sheetName, string address);
		object					GetCellValue					(string sheetName, int row, int column);

		/// <summary>
		/// SetCellValue takes an ExcelFormat and throwOnError, true by default; passing false asks
		/// for failures not to throw.
		/// </summary>
		void					SetCellValue					(string sheetName, string address, object value, ExcelFormat option, bool throwOnError = true);
		void					SetCellValue					(string sheetName, int row, int column, object value, ExcelFormat option, bool throwOnError = true);

		/// <summary>
		/// GetCellValue returns an object, while GetCellFormattedValue and GetCellStringValue
		/// return strings.
		/// </summary>
		string					GetCellFormattedValue			(string sheetName, string address);
		string					GetCellFormattedValue			(string sheetName, int row, int column);

		string					GetCellStringValue				(string sheetName, string address);
		string					GetCellStringValue				(string sheetName, int row, int column);

		void					SetCellStringValue				(string sheetName, string address, string value, ExcelFormat option);
		void					SetCellStringValue				(string sheetName, int row, int column, string value, ExcelFormat option);

		/// <summary>
		/// Font and Color are System.Drawing types; the alignment members use this namespace's
		/// HorizontalAlignment and VerticalAlignment enums.
		/// </summary>
		Font					GetCellFont						(string sheetName, string address);
		Font					GetCellFont						(string sheetName, int row, int column);

		void					SetCellFont						(string sheetName, string address, Font font);
		void					SetCellFont						(string sheetName, int row, int column, Font font);

		string					GetCellFormat					(string sheetName, string address);
		string					GetCellFormat					(string sheetName, int row, int column);

		void					SetCellFormat					(string sheetName, string address, string format);
		void					SetCellFormat					(string sheetName, int row, int column, string format);

		Color					GetCellForegroundColor			(string sheetName, string address);
		Color					GetCellForegroundColor			(string sheetName, int row, int column);

		void					SetCellForegroundColor			(string sheetName, string address, Color color);
		void					SetCellForegroundColor			(string sheetName, int row, int column, Color color);

		Color					GetCellBackgroundColor			(string sheetName, string address);
		Color					GetCellBackgroundColor			(string sheetName, int row, int column);

		void					SetCellBackgroundColor			(string sheetName, string address, Color color);
		void					SetCellBackgroundColor			(string sheetName, int row, int column, Color color);

		HorizontalAlignment		GetCellHorizontalAlignment		(string sheetName, string address);
		HorizontalAlignment		GetCellHorizontalAlignment		(string sheetName, int row, int column);

		VerticalAlignment		GetCellVerticalAlignment		(string sheetName, string address);
		VerticalAlignment		GetCellVerticalAlignment		(string sheetName, int row, int column);

		void					SetCellHorizontalAlignment		(string sheetName, string address, HorizontalAlignment alignment);
		void					SetCellHorizontalAlignment		(string sheetName, int row, int column, HorizontalAlignment alignment);

		void					SetCellVerticalAlignment		(string sheetName, string address, VerticalAlignment alignment);
		void					SetCellVerticalAlignment		(string sheetName, int row, int column, VerticalAlignment alignment);

		/// <summary>
		/// First and last cell searches return an address string for the whole sheet or for a range
		/// given by addresses or numbers, each with an ExcelSearch option.
		/// </summary>
		string					GetFirstCellAddress				(string sheetName, ExcelSearch option);
		string					GetFirstCellAddress				(string sheetName, string startAddress, string endAddress, ExcelSearch option);
		string					GetFirstCellAddress				(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option);

		string					GetLastCellAddress				(string sheetName, ExcelSearch option);
		string					GetLastCellAddress				(string sheetName, string startAddress, string endAddress, ExcelSearch option);
		string					GetLastCellAddress				(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option);

		/// <summary>
		/// These variants return an int index rather than an address.
		/// </summary>
		int						GetFirstRow						(string sheetName, int startRow, int endRow, ExcelSearch option);
		int						GetLastRow						(string sheetName, int startRow, int endRow, ExcelSearch option);

		int						GetFirstColumn					(string sheetName, int startColumn, int endColumn, ExcelSearch option);
		int						GetLastColumn					(string sheetName, int startColumn, int endColumn, ExcelSearch option);

		/// <summary>
		/// FindCellAddress reports a match as a bool and gives its location through out parameters,
		/// as an address or as a row and column; some overloads add a range given either way.
		/// </summary>
		bool					FindCellAddress					(string sheetName, string value, out string address);
		bool					FindCellAddress					(string sheetName, string value, out int row, out int column);

		bool					FindCellAddress					(string sheetName, string value, string startAddress, string endAddress, out string address);
		bool					FindCellAddress					(string sheetName, string value, string startAddress, string endAddress, out int row, out int column);

		bool					FindCellAddress					(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out string address);
		bool					FindCellAddress					(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out int row, out int column);

		/// <summary>
		/// FindCellAddresses returns its matches as an array of address strings.
		/// </summary>
		bool					FindCellAddresses				(string sheetName, string value, out string[] addresses);
		bool					FindCellAddresses				(string sheetName, string value, string startAddress, string endAddress, out string[] addresses);
		bool					FindCellAddresses				(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out string[] addresses);

		/// <summary>
		/// Row and column finders return int arrays and take an optional column or row argument.
		/// </summary>
		bool					FindRowAddresses				(string sheetName, string value, out int[] rows);
		bool					FindRowAddresses				(string sheetName, string value, int column, out int[] rows);

		bool					FindColumnAddresses				(string sheetName, string value, out int[] columns);
		bool					FindColumnAddresses				(string sheetName, string value, int row, out int[] columns);

		/// <summary>
		/// FindRows and FindColumns return their matches in a DataTable, with ExcelFormat choosing
		/// formatted or unformatted values; searchColumns and searchRows are passed as strings.
		/// </summary>
		bool					FindRows						(string sheetName, string searchValue, ExcelFormat formatOption, out DataTable dataTable);
		bool					FindRows						(string sheetName, string searchValue, string searchColumns, ExcelFormat formatOption, out DataTable dataTable);
		/// <summary>
		/// The out DataTable comes first because a params array must be the last parameter; callers
		/// may pass no filters at all.
		/// </summary>
		bool					FindRowsWithFilters				(out DataTable dataTable, string sheetName, ExcelFormat formatOption, params RowFilter[] filters);

		bool					FindColumns						(string sheetName, string searchValue, ExcelFormat formatOption, out DataTable dataTable);
		bool					FindColumns						(string sheetName, string searchValue, string searchRows, ExcelFormat formatOption, out DataTable dataTable);

		/// <summary>
		/// Sort takes the columns to sort by as a single string, sortColumns.
		/// </summary>
		void					Sort							(string sheetName, string startAddress, string endAddress, string sortColumns);
		void					Sort							(string sheetName, int startRow, int startColumn, int endRow, int endColumn, string sortColumns);

		string					GetCellFormula					(string sheetName, string address);
		string					GetCellFormula					(string sheetName, int row, int column);

		void					SetCellFormula					(string sheetName, string address, string formula);
		void					SetCellFormula					(string sheetName, int row, int column, string formula);

		/// <summary>
		/// NewRow and NewColumn take a single index; DeleteRows and DeleteColumns take a start and
		/// end index.
		/// </summary>
		void					NewRow							(string sheetName, int row);
		void					NewColumn						(string sheetName, int column);

		void					DeleteRows						(string sheetName, int startRow, int endRow);
		void					DeleteColumns					(string sheetName, int startColumn, int endColumn);

		/// <summary>
		/// Copy and move members take both a source sheet and a destinationSheet, so data can go
		/// between sheets; CopyCells alone takes a full rectangle and a destination corner.
		/// </summary>
		void					CopyCells						(string sheetName, string destinationSheet, int startRow, int startColumn, int endRow, int endColumn, int destinationRow, int destinationColumn, ExcelOption option);
		void					CopyRows						(string sheetName, string destinationSheet, int startRow, int endRow, int destinationRow, ExcelOption option);
		void					CopyColumns						(string sheetName, string destinationSheet, int startColumn, int endColumn, int destinationColumn, ExcelOption option);

		void					MoveRows						(string sheetName, string destinationSheet, int startRow, int endRow, int destinationRow, ExcelOption option);
		void					MoveColumns						(string sheetName, string destinationSheet, int startColumn, int endColumn, int destinationColumn, ExcelOption option);

		void					SetRowForegroundColor			(string sheetName, int row, Color color);
		void					SetRowBackgroundColor			(string sheetName, int row, Color color);

		void					SetColumnForegroundColor		(string sheetName, int column, Color color);
		void					SetColumnBackgroundColor		(string sheetName, int column, Color color);

		/// <summary>
		/// Heights and widths are doubles; IExcelValidator has matching ValidateRowHeight and
		/// ValidateColumnWidth checks.
		/// </summary>
		double					GetRowHeight					(string sheetName, int row);
		void					SetRowHeight					(string sheetName, int row, double height);

		double					GetColumnWidth					(string sheetName, int column);
		void					SetColumnWidth					(string sheetName, int column, double width);

		/// <summary>
		/// Save and Reload take GemBox LoadSaveOptions; Reload also takes a save flag and a file
		/// name.
		/// </summary>
		void					Save							(string fileName, LoadSaveOptions saveOption);
		void					Reload							(bool save, string fileName, LoadSaveOptions options);

		/// <summary>
		/// ImportFromTable has three tiers of overloads: a basic one, one with containsHeader, and
		/// a bool form that adds overwriteFormulas and returns a message through an out parameter.
		/// </summary>
		void					ImportFromTable					(string sheetName, string address, DataTable table, ExcelFormat option);
		void					ImportFromTable					(string sheetName, int row, int column, DataTable table, ExcelFormat option);

		void					ImportFromTable					(string sheetName, string address, DataTable table, ExcelFormat option, bool containsHeader);
		void					ImportFromTable					(string sheetName, int row, int column, DataTable table, ExcelFormat option, bool containsHeader);

		bool					ImportFromTable					(string sheetName, string address, DataTable table, ExcelFormat option, bool containsHeaders, bool overwriteFormulas, out string message);
		bool					ImportFromTable					(string sheetName, int row, int column, DataTable table, ExcelFormat option, bool containsHeaders, bool overwriteFormulas, out string message);

		/// <summary>
		/// ExportToTable reads the whole sheet or a range given by addresses or numbers, with
		/// ExcelHeader saying whether a header row is present.
		/// </summary>
		DataTable				ExportToTable					(string sheetName, ExcelFormat option, ExcelHeader header);
		DataTable				ExportToTable					(string sheetName, string startAddress, string endAddress, ExcelFormat option, ExcelHeader header);
		DataTable				ExportToTable					(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header);

		/// <summary>
		/// The WithFilters variants add a trailing params array of RowFilter.
		/// </summary>
		DataTable				ExportToTableWithFilters		(string sheetName, ExcelFormat option, ExcelHeader header, params RowFilter[] filters);
		DataTable				ExportToTableWithFilters		(string sheetName, string startAddress, string endAddress, ExcelFormat option, ExcelHeader header, params RowFilter[] filters);
		DataTable				ExportToTableWithFilters		(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header, params RowFilter[] filters);

		/// <summary>
		/// SaveToPDF returns a bool and has an overload taking an array of sheet names.
		/// </summary>
		bool					SaveToPDF						(string fileName);
		bool					SaveToPDF						(string fileName, string[] sheetNames);

		/// <summary>
		/// Used-range members take ignoreCellsWithoutValue and return a GemBox CellRange, two
		/// address strings or four indexes.
		/// </summary>
		CellRange				GetUsedCellRange				(string sheetName, bool ignoreCellsWithoutValue);

		void					GetUsedCellAddresses			(string sheetName, bool ignoreCellsWithoutValue, out string startAddress, out string endAddress);
		void					GetUsedCellIndexes				(string sheetName, bool ignoreCellsWithoutValue, out int startRow, out int startColumn, out int endRow, out int endColumn);

		/// <summary>
		/// Takes a value and a format string but no sheet or cell.
		/// </summary>
		string					GetUpdatedFormattedValue		(object value, string format);

		/// <summary>
		/// LoadRange returns a DataRange for an IExcelRange; SaveRange takes the range and an
		/// ExcelFormat option.
		/// </summary>
		DataRange				LoadRange						(IExcelRange range);
		void					SaveRange						(IExcelRange range, ExcelFormat option);

		#endregion
	}
}
