/*
 * Contract for a region of a sheet tied to a connector: it carries a sheet name, start and end
 * addresses, row, column and cell collections, and a read-only Modified flag. Load and Commit move
 * the region's data through the connector, Clear empties it, and Notify passes on connector state
 * changes. Members for cells, colours, finding, first and last searches, table import and export,
 * and copy and move all address cells by row and column numbers. AddressToRowColumn turns a
 * textual address into those numbers.
 */
using Torrovio.RaltaRix;
using RaltaRix.Office.Excel.Hierarchy.Models;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace RaltaRix.Office.Excel
{
	public interface IExcelRange
	{
		#region Properties

		string					SheetName				{ get; set; }

		CellAddress				StartAddress			{ get; set; }
		CellAddress				EndAddress				{ get; set; }

		bool					SkipEmptyRows			{ get; set; }

		List<Column>			Columns					{ get; set; }
		List<Row>				Rows					{ get; set; }

		SafeList<SafeList<Cell>> Cells					{ get; set; }

		/// <summary>
		/// The contract gives callers no setter for Modified, unlike IExcelWrapper.Modified.
		/// </summary>
		bool					Modified				{ get; }

		#endregion

		#region Connector Properties

		/// <summary>
		/// ConnectorId is settable while Connector, RowCount and ColumnCount are read-only.
		/// </summary>
		RaltaRix.Design.ComponentIdentity ConnectorId	{ get; set; }

		string					Connector				{ get; }

		int						RowCount				{ get; }
		int						ColumnCount				{ get; }

		#endregion

		#region Connector Methods

		/// <summary>
		/// Load reports its outcome as a bool; Commit and Clear return nothing, so their failures
		/// can only surface as exceptions.
		/// </summary>
		bool					Load					();
		void					Commit					();

		void					Clear					();

		void					Notify					(ExcelConnectorState state);

		string					ToConnectorAddress		(int row, int column);

		#endregion

		#region Clear Methods

		/// <summary>
		/// Each clear takes an ExcelOption choosing value with style or value only.
		/// </summary>
		void					ClearCells				(ExcelOption option);
		void					ClearRow				(int row, ExcelOption option);
		void					ClearColumn				(int column, ExcelOption option);

		#endregion

		#region Cell Methods

		/// <summary>
		/// Cell members come in get and set pairs keyed by row and column; GetCellFormattedValue
		/// has no setter, and the value pair uses object where the string pair uses string.
		/// </summary>
		object					GetCellValue			(int row, int column);
		void					SetCellValue			(int row, int column, object value);

		string					GetCellFormattedValue	(int row, int column);

		string					GetCellStringValue		(int row, int column);
		void					SetCellStringValue		(int row, int column, string value);

		Font					GetCellFont				(int row, int column);
		void					SetCellFont				(int row, int column, Font font);

		string					GetCellFormat			(int row, int column);
		void					SetCellFormat			(int row, int column, string format);

		string					GetCellFormula			(int row, int column);
		void					SetCellFormula			(int row, int column, string formula);

		Color					GetCellForegroundColor	(int row, int column);
		void					SetCellForegroundColor	(int row, int column, Color color);

		Color					GetCellBackgroundColor	(int row, int column);
		void					SetCellBackgroundColor	(int row, int column, Color color);

		HorizontalAlignment		GetCellHorizontalAlignment	(int row, int column);
		void					SetCellHorizontalAlignment	(int row, int column, HorizontalAlignment alignment);

		VerticalAlignment		GetCellVerticalAlignment	(int row, int column);
		void					SetCellVerticalAlignment	(int row, int column, VerticalAlignment alignment);

		#endregion

		#region Color Methods

		void					SetRowForegroundColor			(int row, Color color);
		void					SetRowBackgroundColor			(int row, Color color);

		void					SetColumnForegroundColor		(int column, Color color);
		void					SetColumnBackgroundColor		(int column, Color color);

		#endregion

		#region Find Methods

		/// <summary>
		/// Find methods return whether a match exists and give positions through out parameters;
		/// plural forms return arrays, and some overloads add a column or row argument.
		/// </summary>
		bool					FindCell				(string value, out int row, out int column);
		bool					FindCells				(string value, out string[] rangeAddresses);

		bool					FindRow					(string value, int column, out int row);
		bool					FindRows				(string value, out int[] rows);
		bool					FindRows				(string value, int column, out int[] rows);

		bool					FindColumn				(string value, int row, out int column);
		bool					FindColumns				(string value, out int[] columns);
		bool					FindColumns				(string value, int row, out int[] columns);

		#endregion

		#region Get Methods

		/// <summary>
		/// The short overloads take only the ExcelSearch option; the longer ones also take start
		/// and end rows and columns.
		/// </summary>
		void					GetFirstCell			(ExcelSearch option, out int row, out int column);
		void					GetFirstCell			(int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option, out int row, out int column);

		void					GetLastCell				(ExcelSearch option, out int row, out int column);
		void					GetLastCell				(int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option, out int row, out int column);

		int						GetFirstRow				(int startRow, int endRow, ExcelSearch option);
		int						GetLastRow				(int startRow, int endRow, ExcelSearch option);

		int						GetFirstColumn			(int startColumn, int endColumn, ExcelSearch option);
		int						GetLastColumn			(int startColumn, int endColumn, ExcelSearch option);

		#endregion

		#region Table Methods

		/// <summary>
		/// ExportToTable takes ExcelHeader; ImportFromTable takes a DataTable and a row and column
		/// to place it at.
		/// </summary>
		DataTable				ExportToTable			(ExcelHeader header);
		void					ImportFromTable			(int row, int column, DataTable table);

		#endregion

		#region Range Methods

		void					AddressToRowColumn		(string rangeAddress, out int row, out int column);

		/// <summary>
		/// Copy and move members take a source span, a destination start index and an ExcelOption
		/// for value only or value with style.
		/// </summary>
		void					CopyRows				(int startRow, int endRow, int destinationRow, ExcelOption option);
		void					CopyColumns				(int startColumn, int endColumn, int destinationColumn, ExcelOption option);

		void					MoveRows				(int startColumn, int endColumn, int destinationColumn, ExcelOption option);
		void					MoveColumns				(int startColumn, int endColumn, int destinationColumn, ExcelOption option);

		#endregion
	}
}
