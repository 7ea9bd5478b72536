using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GemBox.Spreadsheet;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace RaltaRix.Office.Excel
{
	/// <summary>
	/// The workbook behind an <see cref="ExcelConnector"/>, read and written through GemBox.Spreadsheet.
	/// Rows and columns are counted from 1, as the connector counts them; GemBox counts from 0.
	/// </summary>
	public class ExcelWrapper : IExcelWrapper
	{
		private readonly IExcelValidator mValidator;
		private readonly CellAddressHelper mAddressHelper = new CellAddressHelper();
		private ExcelFile mFile;

		/// <summary>
		/// Opens the workbook <paramref name="fileName"/>.
		/// </summary>
		/// <param name="readOnly">The connector opens its workbooks for writing and passes false.</param>
		public ExcelWrapper(string fileName, SensitiveData password, LoadSaveOptions options, IExcelValidator validator, bool readOnly)
		{
			FileName = fileName;
			Password = password;
			mValidator = validator;
			mFile = Load(fileName, options);
		}

		#region Properties
		public ExcelFile GemBoxExcelFile => mFile;
		public string FileName { get; private set; }
		public bool Modified { get; set; }
		public SensitiveData Password { get; }
		#endregion

		#region Load and save
		/// <summary>Loads the workbook with the options of its kind, as <see cref="ExcelHelper"/> does; CSV text
		/// with the connector's CSV options.</summary>
		private ExcelFile Load(string fileName, LoadSaveOptions options)
		{
			if (options is CsvOptions csv)
			{
				var csvLoad = new CsvLoadOptions(csv.CsvType == Excel.CsvType.SemicolonDelimited ? GemBox.Spreadsheet.CsvType.SemicolonDelimited
					: csv.CsvType == Excel.CsvType.TabDelimited ? GemBox.Spreadsheet.CsvType.TabDelimited : GemBox.Spreadsheet.CsvType.CommaDelimited);
				if (csv.Delimiter != '\0')
					csvLoad.Separator = csv.Delimiter;
				return ExcelFile.Load(fileName, csvLoad);
			}
			string password = Password?.Data?.FromSecureString();
			switch (Path.GetExtension(fileName).ToLowerInvariant())
			{
				case ".xls":
				case ".xlt":
					return ExcelFile.Load(fileName, LoadOptions.XlsDefault);
				case ".ods":
				case ".ots":
					return ExcelFile.Load(fileName, LoadOptions.OdsDefault);
				case ".xlsb":
					return ExcelFile.Load(fileName, new XlsbLoadOptions { Password = password });
				default:
					return ExcelFile.Load(fileName, new XlsxLoadOptions { Password = password });
			}
		}

		public void Save(string fileName, LoadSaveOptions saveOption)
		{
			string password = Password?.Data?.FromSecureString();
			if (!string.IsNullOrEmpty(password) && Path.GetExtension(fileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
				mFile.Save(fileName, new XlsxSaveOptions { Password = password });
			else
				mFile.Save(fileName);
			FileName = fileName;
			Modified = false;
		}

		public void Reload(bool save, string fileName, LoadSaveOptions options)
		{
			if (save)
				Save(string.IsNullOrWhiteSpace(fileName) ? FileName : fileName, options);
			mFile = Load(FileName, options);
			Modified = false;
		}

		public bool SaveToPDF(string fileName) => SaveToPDF(fileName, GetAllSheets().ToArray());

		public bool SaveToPDF(string fileName, string[] sheetNames)
		{
			var hidden = mFile.Worksheets.Where(s => s.Visibility == SheetVisibility.Visible && !sheetNames.Contains(s.Name)).ToList();
			hidden.ForEach(s => s.Visibility = SheetVisibility.Hidden);
			try
			{
				mFile.Save(fileName, new PdfSaveOptions { SelectionType = true });
				return true;
			}
			finally
			{
				hidden.ForEach(s => s.Visibility = SheetVisibility.Visible);
			}
		}

		public void Dispose()
		{
			mFile = null;
		}
		#endregion

		#region Helpers
		private ExcelWorksheet Sheet(string sheetName)
		{
			mValidator.ValidateSheetName(sheetName);
			return mFile.Worksheets[sheetName] ?? throw new ArgumentException($"Sheet '{sheetName}' does not exist.");
		}

		private ExcelCell CellAt(string sheetName, int row, int column)
		{
			mValidator.ValidateAddress(row, column);
			return Sheet(sheetName).Cells[row - 1, column - 1];
		}

		private ExcelCell CellAt(string sheetName, string address)
		{
			ConvertAddressToRowColumn(address, out int row, out int column);
			return CellAt(sheetName, row, column);
		}

		private void Changed() => Modified = true;

		private IEnumerable<ExcelCell> CellsIn(string sheetName, int startRow, int startColumn, int endRow, int endColumn)
		{
			mValidator.ValidateAddressRange(startRow, startColumn, endRow, endColumn);
			var sheet = Sheet(sheetName);
			for (int r = startRow; r <= endRow; r++)
				for (int c = startColumn; c <= endColumn; c++)
					yield return sheet.Cells[r - 1, c - 1];
		}

		private static bool HasValue(ExcelCell cell, ExcelSearch option) =>
			cell.Value != null || option == ExcelSearch.ValueAndStyle && (cell.Style.NumberFormat != "General" || cell.Style.FillColor != Color.Empty);

		private static string Text(ExcelCell cell, ExcelFormat format) =>
			format == ExcelFormat.Formatted ? cell.GetFormattedValue() : Convert.ToString(cell.Value, CultureInfo.InvariantCulture) ?? string.Empty;

		private static IEnumerable<int> Numbers(string list) =>
			(list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture));

		private void Used(string sheetName, out int startRow, out int startColumn, out int endRow, out int endColumn) =>
			GetUsedCellIndexes(sheetName, true, out startRow, out startColumn, out endRow, out endColumn);
		#endregion

		#region Sheet Methods
		public IList<string> GetAllSheets() => mFile.Worksheets.Select(s => s.Name).ToList();
		public int GetSheetCount() => mFile.Worksheets.Count;
		public string GetSheetName(int index) => mFile.Worksheets[index].Name;
		public string GetDefaultSheetName() => (mFile.Worksheets.ActiveWorksheet ?? mFile.Worksheets.FirstOrDefault())?.Name;

		public bool AddSheet(string sheetName)
		{
			if (!mValidator.ValidateSheetName(sheetName, false) || SheetExists(sheetName))
				return false;
			mFile.Worksheets.Add(sheetName);
			Changed();
			return true;
		}

		public void InsertSheet(string sheetName, int index)
		{
			mValidator.ValidateSheetName(sheetName);
			if (SheetExists(sheetName))
				throw new ArgumentException($"Sheet '{sheetName}' already exists.");
			mFile.Worksheets.InsertEmpty(index, sheetName);
			Changed();
		}

		public bool DeleteSheet(string sheetName)
		{
			int index = GetAllSheets().IndexOf(sheetName);
			if (index < 0 || GetSheetCount() == 1)
				return false;
			mFile.Worksheets.Remove(index);
			Changed();
			return true;
		}

		public bool SheetExists(string sheetName) => mFile.Worksheets[sheetName] != null;
		public bool IsSheetHidden(string sheetName) => Sheet(sheetName).Visibility != SheetVisibility.Visible;
		public void CalculateSheet(string sheetName) => Sheet(sheetName).Calculate();
		public void RenameSheet(int index, string newSheetName) => RenameSheet(GetSheetName(index), newSheetName);

		public void RenameSheet(string oldSheetName, string newSheetName)
		{
			mValidator.ValidateSheetName(newSheetName);
			if (SheetExists(newSheetName))
				throw new ArgumentException($"Sheet '{newSheetName}' already exists.");
			Sheet(oldSheetName).Name = newSheetName;
			Changed();
		}

		public bool HideSheet(string sheetName)
		{
			if (IsSheetHidden(sheetName) || mFile.Worksheets.Count(s => s.Visibility == SheetVisibility.Visible) == 1)
				return false;
			Sheet(sheetName).Visibility = SheetVisibility.Hidden;
			Changed();
			return true;
		}

		public bool UnhideSheet(string sheetName)
		{
			if (!IsSheetHidden(sheetName))
				return false;
			Sheet(sheetName).Visibility = SheetVisibility.Visible;
			Changed();
			return true;
		}
		#endregion

		#region Cell Methods
		public void ClearCells(string sheetName, string startAddress, string endAddress, ExcelOption option)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			ClearCells(sheetName, r1, c1, r2, c2, option);
		}

		public void ClearCells(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelOption option)
		{
			foreach (var cell in CellsIn(sheetName, startRow, startColumn, endRow, endColumn))
			{
				cell.Value = null;
				cell.Formula = null;
				if (option == ExcelOption.ValueAndStyle)
					cell.Style.CopyFrom(new CellStyle());
			}
			Changed();
		}

		public void ClearRow(string sheetName, int row, ExcelOption option)
		{
			Used(sheetName, out _, out _, out _, out int endColumn);
			if (endColumn > 0)
				ClearCells(sheetName, row, 1, row, endColumn, option);
		}

		public void ClearColumn(string sheetName, int column, ExcelOption option)
		{
			Used(sheetName, out _, out _, out int endRow, out _);
			if (endRow > 0)
				ClearCells(sheetName, 1, column, endRow, column, option);
		}

		public string ConvertRowColumnToAddress(int row, int column) => mAddressHelper.ConvertRowColumnToAddress(row, column);
		public void ConvertAddressToRowColumn(string address, out int row, out int column) => mAddressHelper.ConvertAddressToRowColumn(address, out row, out column);

		public object GetCellValue(string sheetName, string address) => CellAt(sheetName, address).Value;
		public object GetCellValue(string sheetName, int row, int column) => CellAt(sheetName, row, column).Value;

		public void SetCellValue(string sheetName, string address, object value, ExcelFormat option, bool throwOnError = true)
		{
			ConvertAddressToRowColumn(address, out int row, out int column);
			SetCellValue(sheetName, row, column, value, option, throwOnError);
		}

		public void SetCellValue(string sheetName, int row, int column, object value, ExcelFormat option, bool throwOnError = true)
		{
			try
			{
				var cell = CellAt(sheetName, row, column);
				if (value is string text && option == ExcelFormat.Formatted)
					value = ParseText(text);
				cell.Value = value is DBNull ? null : value;
				Changed();
			}
			catch when (!throwOnError)
			{
			}
		}

		/// <summary>Text set as formatted is stored as the number, truth value or date it reads as.</summary>
		private static object ParseText(string text)
		{
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out double number)) return number;
			if (bool.TryParse(text, out bool truth)) return truth;
			if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)) return date;
			return text;
		}

		public string GetCellFormattedValue(string sheetName, string address) => CellAt(sheetName, address).GetFormattedValue();
		public string GetCellFormattedValue(string sheetName, int row, int column) => CellAt(sheetName, row, column).GetFormattedValue();
		public string GetCellStringValue(string sheetName, string address) => Text(CellAt(sheetName, address), ExcelFormat.Unformatted);
		public string GetCellStringValue(string sheetName, int row, int column) => Text(CellAt(sheetName, row, column), ExcelFormat.Unformatted);
		public void SetCellStringValue(string sheetName, string address, string value, ExcelFormat option) => SetCellValue(sheetName, address, value, option);
		public void SetCellStringValue(string sheetName, int row, int column, string value, ExcelFormat option) => SetCellValue(sheetName, row, column, value, option);

		public Font GetCellFont(string sheetName, string address) => FontOf(CellAt(sheetName, address));
		public Font GetCellFont(string sheetName, int row, int column) => FontOf(CellAt(sheetName, row, column));
		public void SetCellFont(string sheetName, string address, Font font) => SetFont(CellAt(sheetName, address), font);
		public void SetCellFont(string sheetName, int row, int column, Font font) => SetFont(CellAt(sheetName, row, column), font);

		private static Font FontOf(ExcelCell cell)
		{
			var f = cell.Style.Font;
			var style = (f.Bold ? FontStyle.Bold : 0) | (f.Italic ? FontStyle.Italic : 0) | (f.Strikeout ? FontStyle.Strikeout : 0) | (f.Underline ? FontStyle.Underline : 0);
			return new Font(f.Name, (float)f.Size, style);
		}

		private void SetFont(ExcelCell cell, Font font)
		{
			var f = cell.Style.Font;
			f.Name = font.Name;
			f.Size = font.SizeInPoints;
			f.Bold = font.Bold;
			f.Italic = font.Italic;
			f.Strikeout = font.Strikeout;
			f.Underline = font.Underline;
			Changed();
		}

		public string GetCellFormat(string sheetName, string address) => CellAt(sheetName, address).Style.NumberFormat;
		public string GetCellFormat(string sheetName, int row, int column) => CellAt(sheetName, row, column).Style.NumberFormat;
		public void SetCellFormat(string sheetName, string address, string format) { CellAt(sheetName, address).Style.NumberFormat = format; Changed(); }
		public void SetCellFormat(string sheetName, int row, int column, string format) { CellAt(sheetName, row, column).Style.NumberFormat = format; Changed(); }

		public Color GetCellForegroundColor(string sheetName, string address) => CellAt(sheetName, address).Style.Font.Color;
		public Color GetCellForegroundColor(string sheetName, int row, int column) => CellAt(sheetName, row, column).Style.Font.Color;
		public void SetCellForegroundColor(string sheetName, string address, Color color) { CellAt(sheetName, address).Style.Font.Color = color; Changed(); }
		public void SetCellForegroundColor(string sheetName, int row, int column, Color color) { CellAt(sheetName, row, column).Style.Font.Color = color; Changed(); }
		public Color GetCellBackgroundColor(string sheetName, string address) => CellAt(sheetName, address).Style.FillColor;
		public Color GetCellBackgroundColor(string sheetName, int row, int column) => CellAt(sheetName, row, column).Style.FillColor;
		public void SetCellBackgroundColor(string sheetName, string address, Color color) { CellAt(sheetName, address).Style.FillColor = color; Changed(); }
		public void SetCellBackgroundColor(string sheetName, int row, int column, Color color) { CellAt(sheetName, row, column).Style.FillColor = color; Changed(); }

		public HorizontalAlignment GetCellHorizontalAlignment(string sheetName, string address) => ToHorizontal(CellAt(sheetName, address).Style.HorizontalAlignment);
		public HorizontalAlignment GetCellHorizontalAlignment(string sheetName, int row, int column) => ToHorizontal(CellAt(sheetName, row, column).Style.HorizontalAlignment);
		public VerticalAlignment GetCellVerticalAlignment(string sheetName, string address) => ToVertical(CellAt(sheetName, address).Style.VerticalAlignment);
		public VerticalAlignment GetCellVerticalAlignment(string sheetName, int row, int column) => ToVertical(CellAt(sheetName, row, column).Style.VerticalAlignment);
		public void SetCellHorizontalAlignment(string sheetName, string address, HorizontalAlignment alignment) { CellAt(sheetName, address).Style.HorizontalAlignment = FromHorizontal(alignment); Changed(); }
		public void SetCellHorizontalAlignment(string sheetName, int row, int column, HorizontalAlignment alignment) { CellAt(sheetName, row, column).Style.HorizontalAlignment = FromHorizontal(alignment); Changed(); }
		public void SetCellVerticalAlignment(string sheetName, string address, VerticalAlignment alignment) { CellAt(sheetName, address).Style.VerticalAlignment = FromVertical(alignment); Changed(); }
		public void SetCellVerticalAlignment(string sheetName, int row, int column, VerticalAlignment alignment) { CellAt(sheetName, row, column).Style.VerticalAlignment = FromVertical(alignment); Changed(); }

		private static HorizontalAlignment ToHorizontal(HorizontalAlignmentStyle style) => (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), style.ToString());
		private static HorizontalAlignmentStyle FromHorizontal(HorizontalAlignment alignment) => (HorizontalAlignmentStyle)Enum.Parse(typeof(HorizontalAlignmentStyle), alignment.ToString());
		private static VerticalAlignment ToVertical(VerticalAlignmentStyle style) => (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), style.ToString());
		private static VerticalAlignmentStyle FromVertical(VerticalAlignment alignment) => (VerticalAlignmentStyle)Enum.Parse(typeof(VerticalAlignmentStyle), alignment.ToString());

		public string GetFirstCellAddress(string sheetName, ExcelSearch option)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			return r1 == 0 ? null : GetFirstCellAddress(sheetName, r1, c1, r2, c2, option);
		}

		public string GetFirstCellAddress(string sheetName, string startAddress, string endAddress, ExcelSearch option)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return GetFirstCellAddress(sheetName, r1, c1, r2, c2, option);
		}

		public string GetFirstCellAddress(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option)
		{
			var cell = CellsIn(sheetName, startRow, startColumn, endRow, endColumn).FirstOrDefault(c => HasValue(c, option));
			return cell == null ? null : ConvertRowColumnToAddress(cell.Row.Index + 1, cell.Column.Index + 1);
		}

		public string GetLastCellAddress(string sheetName, ExcelSearch option)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			return r1 == 0 ? null : GetLastCellAddress(sheetName, r1, c1, r2, c2, option);
		}

		public string GetLastCellAddress(string sheetName, string startAddress, string endAddress, ExcelSearch option)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return GetLastCellAddress(sheetName, r1, c1, r2, c2, option);
		}

		public string GetLastCellAddress(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option)
		{
			var cell = CellsIn(sheetName, startRow, startColumn, endRow, endColumn).LastOrDefault(c => HasValue(c, option));
			return cell == null ? null : ConvertRowColumnToAddress(cell.Row.Index + 1, cell.Column.Index + 1);
		}

		private IEnumerable<int> RowsWithValue(string sheetName, int startRow, int endRow, ExcelSearch option)
		{
			Used(sheetName, out _, out _, out _, out int endColumn);
			return endColumn == 0 ? Enumerable.Empty<int>()
				: Enumerable.Range(startRow, endRow - startRow + 1).Where(r => CellsIn(sheetName, r, 1, r, endColumn).Any(c => HasValue(c, option)));
		}

		private IEnumerable<int> ColumnsWithValue(string sheetName, int startColumn, int endColumn, ExcelSearch option)
		{
			Used(sheetName, out _, out _, out int endRow, out _);
			return endRow == 0 ? Enumerable.Empty<int>()
				: Enumerable.Range(startColumn, endColumn - startColumn + 1).Where(k => CellsIn(sheetName, 1, k, endRow, k).Any(c => HasValue(c, option)));
		}

		public int GetFirstRow(string sheetName, int startRow, int endRow, ExcelSearch option) => RowsWithValue(sheetName, startRow, endRow, option).DefaultIfEmpty(0).First();
		public int GetLastRow(string sheetName, int startRow, int endRow, ExcelSearch option) => RowsWithValue(sheetName, startRow, endRow, option).DefaultIfEmpty(0).Last();
		public int GetFirstColumn(string sheetName, int startColumn, int endColumn, ExcelSearch option) => ColumnsWithValue(sheetName, startColumn, endColumn, option).DefaultIfEmpty(0).First();
		public int GetLastColumn(string sheetName, int startColumn, int endColumn, ExcelSearch option) => ColumnsWithValue(sheetName, startColumn, endColumn, option).DefaultIfEmpty(0).Last();

		private IEnumerable<ExcelCell> Matches(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn) =>
			startRow == 0 ? Enumerable.Empty<ExcelCell>()
				: CellsIn(sheetName, startRow, startColumn, endRow, endColumn).Where(c => c.Value != null && string.Equals(Text(c, ExcelFormat.Formatted), value, StringComparison.CurrentCulture));

		private IEnumerable<ExcelCell> Matches(string sheetName, string value)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			return Matches(sheetName, value, r1, c1, r2, c2);
		}

		public bool FindCellAddress(string sheetName, string value, out string address) =>
			FindFirst(Matches(sheetName, value), out address);

		public bool FindCellAddress(string sheetName, string value, out int row, out int column) =>
			FindFirst(Matches(sheetName, value), out row, out column);

		public bool FindCellAddress(string sheetName, string value, string startAddress, string endAddress, out string address)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return FindCellAddress(sheetName, value, r1, c1, r2, c2, out address);
		}

		public bool FindCellAddress(string sheetName, string value, string startAddress, string endAddress, out int row, out int column)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return FindCellAddress(sheetName, value, r1, c1, r2, c2, out row, out column);
		}

		public bool FindCellAddress(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out string address) =>
			FindFirst(Matches(sheetName, value, startRow, startColumn, endRow, endColumn), out address);

		public bool FindCellAddress(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out int row, out int column) =>
			FindFirst(Matches(sheetName, value, startRow, startColumn, endRow, endColumn), out row, out column);

		private bool FindFirst(IEnumerable<ExcelCell> cells, out string address)
		{
			bool found = FindFirst(cells, out int row, out int column);
			address = found ? ConvertRowColumnToAddress(row, column) : null;
			return found;
		}

		private static bool FindFirst(IEnumerable<ExcelCell> cells, out int row, out int column)
		{
			var cell = cells.FirstOrDefault();
			row = cell == null ? 0 : cell.Row.Index + 1;
			column = cell == null ? 0 : cell.Column.Index + 1;
			return cell != null;
		}

		public bool FindCellAddresses(string sheetName, string value, out string[] addresses) =>
			(addresses = Matches(sheetName, value).Select(c => ConvertRowColumnToAddress(c.Row.Index + 1, c.Column.Index + 1)).ToArray()).Length > 0;

		public bool FindCellAddresses(string sheetName, string value, string startAddress, string endAddress, out string[] addresses)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return FindCellAddresses(sheetName, value, r1, c1, r2, c2, out addresses);
		}

		public bool FindCellAddresses(string sheetName, string value, int startRow, int startColumn, int endRow, int endColumn, out string[] addresses) =>
			(addresses = Matches(sheetName, value, startRow, startColumn, endRow, endColumn).Select(c => ConvertRowColumnToAddress(c.Row.Index + 1, c.Column.Index + 1)).ToArray()).Length > 0;

		public bool FindRowAddresses(string sheetName, string value, out int[] rows) =>
			(rows = Matches(sheetName, value).Select(c => c.Row.Index + 1).Distinct().ToArray()).Length > 0;

		public bool FindRowAddresses(string sheetName, string value, int column, out int[] rows)
		{
			Used(sheetName, out int r1, out _, out int r2, out _);
			return (rows = Matches(sheetName, value, r1, column, r2, column).Select(c => c.Row.Index + 1).ToArray()).Length > 0;
		}

		public bool FindColumnAddresses(string sheetName, string value, out int[] columns) =>
			(columns = Matches(sheetName, value).Select(c => c.Column.Index + 1).Distinct().OrderBy(c => c).ToArray()).Length > 0;

		public bool FindColumnAddresses(string sheetName, string value, int row, out int[] columns)
		{
			Used(sheetName, out _, out int c1, out _, out int c2);
			return (columns = Matches(sheetName, value, row, c1, row, c2).Select(c => c.Column.Index + 1).ToArray()).Length > 0;
		}

		public bool FindRows(string sheetName, string searchValue, ExcelFormat formatOption, out DataTable dataTable) =>
			FindRows(sheetName, searchValue, null, formatOption, out dataTable);

		/// <summary>The rows that hold the value in one of the search columns (a comma separated list; all when empty).</summary>
		public bool FindRows(string sheetName, string searchValue, string searchColumns, ExcelFormat formatOption, out DataTable dataTable)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			var columns = string.IsNullOrWhiteSpace(searchColumns) ? Enumerable.Range(c1, Math.Max(0, c2 - c1 + 1)).ToList() : Numbers(searchColumns).ToList();
			var rows = r1 == 0 ? new List<int>() : Enumerable.Range(r1, r2 - r1 + 1)
				.Where(r => columns.Any(k => Text(CellAt(sheetName, r, k), formatOption) == searchValue)).ToList();
			dataTable = Table(sheetName, rows, Enumerable.Range(c1, Math.Max(0, c2 - c1 + 1)).ToList(), formatOption, null);
			return rows.Count > 0;
		}

		public bool FindRowsWithFilters(out DataTable dataTable, string sheetName, ExcelFormat formatOption, params RowFilter[] filters)
		{
			dataTable = ExportToTableWithFilters(sheetName, formatOption, ExcelHeader.NoHeader, filters);
			return dataTable.Rows.Count > 0;
		}

		public bool FindColumns(string sheetName, string searchValue, ExcelFormat formatOption, out DataTable dataTable) =>
			FindColumns(sheetName, searchValue, null, formatOption, out dataTable);

		/// <summary>The columns that hold the value in one of the search rows (a comma separated list; all when empty).</summary>
		public bool FindColumns(string sheetName, string searchValue, string searchRows, ExcelFormat formatOption, out DataTable dataTable)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			var rows = string.IsNullOrWhiteSpace(searchRows) ? Enumerable.Range(r1, Math.Max(0, r2 - r1 + 1)).ToList() : Numbers(searchRows).ToList();
			var columns = c1 == 0 ? new List<int>() : Enumerable.Range(c1, c2 - c1 + 1)
				.Where(k => rows.Any(r => Text(CellAt(sheetName, r, k), formatOption) == searchValue)).ToList();
			dataTable = Table(sheetName, Enumerable.Range(r1, Math.Max(0, r2 - r1 + 1)).ToList(), columns, formatOption, null);
			return columns.Count > 0;
		}

		public void Sort(string sheetName, string startAddress, string endAddress, string sortColumns)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			Sort(sheetName, r1, c1, r2, c2, sortColumns);
		}

		/// <summary>Sorts the rows of the range by the columns listed ("1,3+,4-": a minus sorts descending).</summary>
		public void Sort(string sheetName, int startRow, int startColumn, int endRow, int endColumn, string sortColumns)
		{
			var keys = (sortColumns ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(k => k.Trim()).Select(k => (Column: int.Parse(k.TrimEnd('+', '-'), CultureInfo.InvariantCulture), Descending: k.EndsWith("-"))).ToList();
			var rows = Enumerable.Range(startRow, endRow - startRow + 1)
				.Select(r => Enumerable.Range(startColumn, endColumn - startColumn + 1).Select(k => CellAt(sheetName, r, k)).Select(c => (c.Value, c.Formula)).ToArray()).ToList();
			IOrderedEnumerable<(object Value, string Formula)[]> sorted = null;
			foreach (var key in keys)
			{
				Func<(object Value, string Formula)[], object> by = r => r[key.Column - startColumn].Value;
				sorted = sorted == null ? (key.Descending ? rows.OrderByDescending(by, Comparer<object>.Create(CompareValues)) : rows.OrderBy(by, Comparer<object>.Create(CompareValues)))
					: (key.Descending ? sorted.ThenByDescending(by, Comparer<object>.Create(CompareValues)) : sorted.ThenBy(by, Comparer<object>.Create(CompareValues)));
			}
			var result = (sorted ?? rows.OrderBy(r => 0)).ToList();
			for (int i = 0; i < result.Count; i++)
				for (int k = 0; k < result[i].Length; k++)
				{
					var cell = CellAt(sheetName, startRow + i, startColumn + k);
					cell.Value = result[i][k].Value;
					cell.Formula = result[i][k].Formula;
				}
			Changed();
		}

		/// <summary>Empty cells sort last; numbers before text.</summary>
		private static int CompareValues(object x, object y)
		{
			if (x == null || y == null) return x == null ? (y == null ? 0 : 1) : -1;
			bool xn = x is IConvertible && !(x is string) && !(x is DateTime), yn = y is IConvertible && !(y is string) && !(y is DateTime);
			if (xn && yn) return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
			if (x is DateTime dx && y is DateTime dy) return dx.CompareTo(dy);
			if (xn != yn) return xn ? -1 : 1;
			return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
		}

		public string GetCellFormula(string sheetName, string address) => CellAt(sheetName, address).Formula;
		public string GetCellFormula(string sheetName, int row, int column) => CellAt(sheetName, row, column).Formula;
		public void SetCellFormula(string sheetName, string address, string formula) { CellAt(sheetName, address).Formula = formula; Changed(); }
		public void SetCellFormula(string sheetName, int row, int column, string formula) { CellAt(sheetName, row, column).Formula = formula; Changed(); }

		public void NewRow(string sheetName, int row) { mValidator.ValidateRow(row); Sheet(sheetName).Shift(true, row - 1, 1); Changed(); }
		public void NewColumn(string sheetName, int column) { mValidator.ValidateColumn(column); Sheet(sheetName).Shift(false, column - 1, 1); Changed(); }

		public void DeleteRows(string sheetName, int startRow, int endRow)
		{
			mValidator.ValidateAddressRange(startRow, 1, endRow, 1);
			Sheet(sheetName).Shift(true, startRow - 1, startRow - endRow - 1);
			Changed();
		}

		public void DeleteColumns(string sheetName, int startColumn, int endColumn)
		{
			mValidator.ValidateAddressRange(1, startColumn, 1, endColumn);
			Sheet(sheetName).Shift(false, startColumn - 1, startColumn - endColumn - 1);
			Changed();
		}

		public void CopyCells(string sheetName, string destinationSheet, int startRow, int startColumn, int endRow, int endColumn, int destinationRow, int destinationColumn, ExcelOption option)
		{
			var source = CellsIn(sheetName, startRow, startColumn, endRow, endColumn)
				.Select(c => (Row: c.Row.Index + 1 - startRow, Column: c.Column.Index + 1 - startColumn, c.Value, c.Formula, c.Style)).ToList();
			foreach (var s in source)
			{
				var target = CellAt(destinationSheet, destinationRow + s.Row, destinationColumn + s.Column);
				target.Value = s.Value;
				target.Formula = s.Formula;
				if (option == ExcelOption.ValueAndStyle)
					target.Style.CopyFrom(s.Style);
			}
			Changed();
		}

		public void CopyRows(string sheetName, string destinationSheet, int startRow, int endRow, int destinationRow, ExcelOption option)
		{
			Used(sheetName, out _, out _, out _, out int endColumn);
			if (endColumn > 0)
				CopyCells(sheetName, destinationSheet, startRow, 1, endRow, endColumn, destinationRow, 1, option);
		}

		public void CopyColumns(string sheetName, string destinationSheet, int startColumn, int endColumn, int destinationColumn, ExcelOption option)
		{
			Used(sheetName, out _, out _, out int endRow, out _);
			if (endRow > 0)
				CopyCells(sheetName, destinationSheet, 1, startColumn, endRow, endColumn, 1, destinationColumn, option);
		}

		public void MoveRows(string sheetName, string destinationSheet, int startRow, int endRow, int destinationRow, ExcelOption option)
		{
			CopyRows(sheetName, destinationSheet, startRow, endRow, destinationRow, option);
			DeleteRows(sheetName, startRow, endRow);
		}

		public void MoveColumns(string sheetName, string destinationSheet, int startColumn, int endColumn, int destinationColumn, ExcelOption option)
		{
			CopyColumns(sheetName, destinationSheet, startColumn, endColumn, destinationColumn, option);
			DeleteColumns(sheetName, startColumn, endColumn);
		}

		public void SetRowForegroundColor(string sheetName, int row, Color color) => ForRow(sheetName, row, c => c.Style.Font.Color = color);
		public void SetRowBackgroundColor(string sheetName, int row, Color color) => ForRow(sheetName, row, c => c.Style.FillColor = color);
		public void SetColumnForegroundColor(string sheetName, int column, Color color) => ForColumn(sheetName, column, c => c.Style.Font.Color = color);
		public void SetColumnBackgroundColor(string sheetName, int column, Color color) => ForColumn(sheetName, column, c => c.Style.FillColor = color);

		private void ForRow(string sheetName, int row, Action<ExcelCell> action)
		{
			Used(sheetName, out _, out _, out _, out int endColumn);
			CellsIn(sheetName, row, 1, row, Math.Max(1, endColumn)).ToList().ForEach(action);
			Changed();
		}

		private void ForColumn(string sheetName, int column, Action<ExcelCell> action)
		{
			Used(sheetName, out _, out _, out int endRow, out _);
			CellsIn(sheetName, 1, column, Math.Max(1, endRow), column).ToList().ForEach(action);
			Changed();
		}

		public double GetRowHeight(string sheetName, int row) { mValidator.ValidateRow(row); return Sheet(sheetName).Rows[row - 1].Height; }
		public void SetRowHeight(string sheetName, int row, double height) { mValidator.ValidateRow(row); mValidator.ValidateRowHeight(height); Sheet(sheetName).Rows[row - 1].Height = height; Changed(); }
		public double GetColumnWidth(string sheetName, int column) { mValidator.ValidateColumn(column); return Sheet(sheetName).Columns[column - 1].Width; }
		public void SetColumnWidth(string sheetName, int column, double width) { mValidator.ValidateColumn(column); mValidator.ValidateColumnWidth(width); Sheet(sheetName).Columns[column - 1].Width = width; Changed(); }

		public void ImportFromTable(string sheetName, string address, DataTable table, ExcelFormat option) => ImportFromTable(sheetName, address, table, option, false);
		public void ImportFromTable(string sheetName, int row, int column, DataTable table, ExcelFormat option) => ImportFromTable(sheetName, row, column, table, option, false);

		public void ImportFromTable(string sheetName, string address, DataTable table, ExcelFormat option, bool containsHeader)
		{
			ConvertAddressToRowColumn(address, out int row, out int column);
			ImportFromTable(sheetName, row, column, table, option, containsHeader);
		}

		public void ImportFromTable(string sheetName, int row, int column, DataTable table, ExcelFormat option, bool containsHeader)
		{
			if (!ImportFromTable(sheetName, row, column, table, option, containsHeader, true, out string message))
				throw new InvalidOperationException(message);
		}

		public bool ImportFromTable(string sheetName, string address, DataTable table, ExcelFormat option, bool containsHeaders, bool overwriteFormulas, out string message)
		{
			ConvertAddressToRowColumn(address, out int row, out int column);
			return ImportFromTable(sheetName, row, column, table, option, containsHeaders, overwriteFormulas, out message);
		}

		/// <summary>Writes the table from the cell on (its column names first when <paramref name="containsHeaders"/>);
		/// cells holding a formula keep it unless <paramref name="overwriteFormulas"/>.</summary>
		public bool ImportFromTable(string sheetName, int row, int column, DataTable table, ExcelFormat option, bool containsHeaders, bool overwriteFormulas, out string message)
		{
			message = null;
			if (table == null)
			{
				message = "No table to import.";
				return false;
			}
			int r = row;
			if (containsHeaders)
			{
				for (int k = 0; k < table.Columns.Count; k++)
					CellAt(sheetName, r, column + k).Value = table.Columns[k].ColumnName;
				r++;
			}
			int skipped = 0;
			foreach (DataRow dataRow in table.Rows)
			{
				for (int k = 0; k < table.Columns.Count; k++)
				{
					var cell = CellAt(sheetName, r, column + k);
					if (!overwriteFormulas && !string.IsNullOrEmpty(cell.Formula)) { skipped++; continue; }
					cell.Formula = null;
					SetCellValue(sheetName, r, column + k, dataRow[k], option);
				}
				r++;
			}
			if (skipped > 0)
				message = $"{skipped} cell(s) holding a formula were kept.";
			Changed();
			return true;
		}

		public DataTable ExportToTable(string sheetName, ExcelFormat option, ExcelHeader header) =>
			ExportToTableWithFilters(sheetName, option, header);

		public DataTable ExportToTable(string sheetName, string startAddress, string endAddress, ExcelFormat option, ExcelHeader header) =>
			ExportToTableWithFilters(sheetName, startAddress, endAddress, option, header);

		public DataTable ExportToTable(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header) =>
			ExportToTableWithFilters(sheetName, startRow, startColumn, endRow, endColumn, option, header);

		public DataTable ExportToTableWithFilters(string sheetName, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
		{
			Used(sheetName, out int r1, out int c1, out int r2, out int c2);
			return r1 == 0 ? new DataTable(sheetName) : ExportToTableWithFilters(sheetName, r1, c1, r2, c2, option, header, filters);
		}

		public DataTable ExportToTableWithFilters(string sheetName, string startAddress, string endAddress, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
		{
			ConvertAddressToRowColumn(startAddress, out int r1, out int c1);
			ConvertAddressToRowColumn(endAddress, out int r2, out int c2);
			return ExportToTableWithFilters(sheetName, r1, c1, r2, c2, option, header, filters);
		}

		/// <summary>The range as a table (its first row naming the columns when <paramref name="header"/> says so),
		/// keeping the rows that pass every filter.</summary>
		public DataTable ExportToTableWithFilters(string sheetName, int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
		{
			mValidator.ValidateAddressRange(startRow, startColumn, endRow, endColumn);
			int first = header == ExcelHeader.Header ? startRow + 1 : startRow;
			var rows = Enumerable.Range(first, Math.Max(0, endRow - first + 1))
				.Where(r => (filters ?? new RowFilter[0]).All(f => Passes(f, Text(CellAt(sheetName, r, f.Column), option)))).ToList();
			return Table(sheetName, rows, Enumerable.Range(startColumn, endColumn - startColumn + 1).ToList(), option, header == ExcelHeader.Header ? startRow : (int?)null);
		}

		private static bool Passes(RowFilter filter, string text)
		{
			switch (filter.FilterType)
			{
				case FilterType.Exact: return text == filter.FilterText;
				case FilterType.RegEx: return Regex.IsMatch(text, filter.FilterText);
				case FilterType.StartsWith: return text.StartsWith(filter.FilterText, StringComparison.CurrentCulture);
				case FilterType.EndsWith: return text.EndsWith(filter.FilterText, StringComparison.CurrentCulture);
				case FilterType.Contains: return text.Contains(filter.FilterText ?? string.Empty);
				default: return !text.Contains(filter.FilterText ?? string.Empty);
			}
		}

		/// <summary>A table of the given rows and columns; the columns are named by the header row, or by their letter.</summary>
		private DataTable Table(string sheetName, IList<int> rows, IList<int> columns, ExcelFormat option, int? headerRow)
		{
			var table = new DataTable(sheetName);
			foreach (int k in columns)
			{
				string name = headerRow.HasValue ? GetCellStringValue(sheetName, headerRow.Value, k) : null;
				if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
					name = ConvertRowColumnToAddress(1, k).TrimEnd('1');
				table.Columns.Add(name, option == ExcelFormat.Formatted ? typeof(string) : typeof(object));
			}
			foreach (int r in rows)
				table.Rows.Add(columns.Select(k => option == ExcelFormat.Formatted ? Text(CellAt(sheetName, r, k), option) : CellAt(sheetName, r, k).Value ?? DBNull.Value).ToArray());
			return table;
		}

		public CellRange GetUsedCellRange(string sheetName, bool ignoreCellsWithoutValue) => Sheet(sheetName).GetUsedCellRange(ignoreCellsWithoutValue);

		public void GetUsedCellAddresses(string sheetName, bool ignoreCellsWithoutValue, out string startAddress, out string endAddress)
		{
			GetUsedCellIndexes(sheetName, ignoreCellsWithoutValue, out int r1, out int c1, out int r2, out int c2);
			startAddress = r1 == 0 ? null : ConvertRowColumnToAddress(r1, c1);
			endAddress = r1 == 0 ? null : ConvertRowColumnToAddress(r2, c2);
		}

		/// <summary>The used range counted from 1; all zero when the sheet is empty.</summary>
		public void GetUsedCellIndexes(string sheetName, bool ignoreCellsWithoutValue, out int startRow, out int startColumn, out int endRow, out int endColumn)
		{
			var range = GetUsedCellRange(sheetName, ignoreCellsWithoutValue);
			startRow = range == null ? 0 : range.FirstRowIndex + 1;
			startColumn = range == null ? 0 : range.FirstColumnIndex + 1;
			endRow = range == null ? 0 : range.LastRowIndex + 1;
			endColumn = range == null ? 0 : range.LastColumnIndex + 1;
		}

		public string GetUpdatedFormattedValue(object value, string format) =>
			value is IFormattable f && !string.IsNullOrEmpty(format) && format != "General" ? f.ToString(format, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

		/// <summary>Reads the range's cells (its first row naming the columns) into a data range.</summary>
		public DataRange LoadRange(IExcelRange range)
		{
			var data = new DataRange();
			var start = range.StartAddress;
			var end = range.EndAddress;
			for (int k = start.Column; k <= end.Column; k++)
			{
				string name = GetCellStringValue(range.SheetName, start.Row, k);
				data.Columns.Add(new Column(k, string.IsNullOrWhiteSpace(name) ? ConvertRowColumnToAddress(1, k).TrimEnd('1') : name));
			}
			for (int r = start.Row + 1; r <= end.Row; r++)
			{
				var cells = new SafeList<Cell>();
				for (int k = start.Column; k <= end.Column; k++)
				{
					var source = CellAt(range.SheetName, r, k);
					var cell = new Cell(r, k);
					cell.SuspendChanges();
					cell.Value = source.Value;
					cell.StringValue = Text(source, ExcelFormat.Unformatted);
					cell.FormattedValue = source.GetFormattedValue();
					cell.Format = source.Style.NumberFormat;
					cell.Formula = source.Formula;
					cell.Font = FontOf(source);
					cell.ForegroundColor = source.Style.Font.Color;
					cell.BackgroundColor = source.Style.FillColor;
					cell.HorizontalAlignment = ToHorizontal(source.Style.HorizontalAlignment);
					cell.VerticalAlignment = ToVertical(source.Style.VerticalAlignment);
					cell.ResumeChanges();
					cells.Add(cell);
				}
				if (range.SkipEmptyRows && cells.All(c => c.Value == null))
					continue;
				data.Rows.Add(new Row(r));
				data.Cells.Add(cells);
			}
			return data;
		}

		/// <summary>Writes back the cells of the range that changed.</summary>
		public void SaveRange(IExcelRange range, ExcelFormat option)
		{
			foreach (var cell in range.Cells.SelectMany(r => r).Where(c => c != null && c.Changed))
			{
				var target = CellAt(range.SheetName, cell.SourceRow, cell.SourceColumn);
				if (cell.ValueChanged) SetCellValue(range.SheetName, cell.SourceRow, cell.SourceColumn, cell.Value, option);
				if (cell.FormulaChanged) target.Formula = cell.Formula;
				if (cell.FontChanged) SetFont(target, cell.Font);
				if (cell.StyleChanged)
				{
					target.Style.NumberFormat = cell.Format;
					target.Style.Font.Color = cell.ForegroundColor;
					target.Style.FillColor = cell.BackgroundColor;
					target.Style.HorizontalAlignment = FromHorizontal(cell.HorizontalAlignment);
					target.Style.VerticalAlignment = FromVertical(cell.VerticalAlignment);
				}
			}
			Changed();
		}
		#endregion
	}
}
