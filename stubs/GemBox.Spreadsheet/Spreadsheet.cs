// Stands in for GemBox.Spreadsheet.dll, a paid spreadsheet component that no registry here serves. The component
// works only with a valid licence key; this stand-in holds none and accepts none, so loading or saving a workbook
// refuses. The cell-address helpers and the file-format checks that need no licence work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GemBox.Spreadsheet
{
    public enum CellValueType { Null, Int, Double, Decimal, String, Boolean, DateTime, Error }
    public enum SheetVisibility { Visible, Hidden, VeryHidden }
    public enum DataValidationType { AnyValue, WholeNumber, Decimal, List, Date, Time, TextLength, Custom }

    public class ExcelFileException : Exception
    {
        public ExcelFileException(string message) : base(message) { }
    }

    /// <summary>Licence registration.</summary>
    public static class SpreadsheetInfo
    {
        internal static string LicenseKey { get; private set; }

        public static void SetLicense(string serialKey) => LicenseKey = serialKey;

        internal static Exception NoLicence() => new InvalidOperationException(
            "GemBox.Spreadsheet: the licence key '" + LicenseKey + "' is not valid. This stand-in accepts no licence key.");
    }

    public class LoadOptions
    {
        public static LoadOptions XlsDefault { get; } = new LoadOptions();
        public static LoadOptions OdsDefault { get; } = new LoadOptions();
        public static LoadOptions CsvDefault { get; } = new CsvLoadOptions(CsvType.CommaDelimited);
    }

    public enum CsvType { CommaDelimited, SemicolonDelimited, TabDelimited }

    public class CsvLoadOptions : LoadOptions
    {
        public CsvLoadOptions(CsvType csvType)
        {
            Separator = csvType == CsvType.SemicolonDelimited ? ';' : csvType == CsvType.TabDelimited ? '\t' : ',';
        }

        public char Separator { get; set; }
    }

    public class XlsxLoadOptions : LoadOptions
    {
        public string Password { get; set; }

        /// <summary>Whether the file is a password-protected workbook: those are stored in an OLE compound file
        /// instead of a zip package.</summary>
        public static bool IsEncrypted(string path) => IsCompoundFile(path);

        internal static bool IsCompoundFile(string path)
        {
            var signature = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
            using (var stream = File.OpenRead(path))
            {
                var head = new byte[signature.Length];
                return stream.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(signature);
            }
        }
    }

    public class XlsLoadOptions : LoadOptions
    {
        public string Password { get; set; }
    }

    public class XlsbLoadOptions : LoadOptions
    {
        public string Password { get; set; }

        public static bool IsEncrypted(string path) => XlsxLoadOptions.IsCompoundFile(path);
    }

    public class SaveOptions
    {
        public static SaveOptions XlsxDefault => new XlsxSaveOptions();
    }

    public class PdfSaveOptions : SaveOptions
    {
        /// <summary>Whether every worksheet is written, or only the active one.</summary>
        public bool SelectionType { get; set; }
    }

    public class XlsxSaveOptions : SaveOptions
    {
        public string Password { get; set; }
    }

    /// <summary>A workbook. Loading and saving need the licence.</summary>
    public class ExcelFile
    {
        public ExcelFile() => throw SpreadsheetInfo.NoLicence();

        public ExcelWorksheetCollection Worksheets { get; } = new ExcelWorksheetCollection();

        public static ExcelFile Load(string path) => throw SpreadsheetInfo.NoLicence();
        public static ExcelFile Load(string path, LoadOptions options) => throw SpreadsheetInfo.NoLicence();
        public static ExcelFile Load(Stream stream, LoadOptions options) => throw SpreadsheetInfo.NoLicence();
        public void Save(string path) => throw SpreadsheetInfo.NoLicence();
        public void Save(string path, SaveOptions options) => throw SpreadsheetInfo.NoLicence();
    }

    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly List<ExcelWorksheet> mSheets = new List<ExcelWorksheet>();

        public int Count => mSheets.Count;
        public ExcelWorksheet this[int index] => mSheets[index];
        public ExcelWorksheet this[string name] => mSheets.FirstOrDefault(s => s.Name == name);
        public ExcelWorksheet ActiveWorksheet { get; set; }

        public ExcelWorksheet InsertEmpty(int index, string name)
        {
            var sheet = new ExcelWorksheet(name);
            mSheets.Insert(index, sheet);
            return sheet;
        }

        public void Remove(int index) => mSheets.RemoveAt(index);

        public ExcelWorksheet Add(string name)
        {
            var sheet = new ExcelWorksheet(name);
            mSheets.Add(sheet);
            ActiveWorksheet = ActiveWorksheet ?? sheet;
            return sheet;
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator() => mSheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExcelWorksheet
    {
        private readonly Dictionary<(int, int), ExcelCell> mCells = new Dictionary<(int, int), ExcelCell>();
        private readonly Dictionary<int, ExcelRow> mRows = new Dictionary<int, ExcelRow>();
        private readonly Dictionary<int, ExcelColumn> mColumns = new Dictionary<int, ExcelColumn>();

        internal ExcelWorksheet(string name)
        {
            Name = name;
            Cells = new CellRange(this, 0, 0, 1048575, 16383);
        }

        public string Name { get; set; }
        public bool Protected { get; set; }
        public SheetVisibility Visibility { get; set; }
        public CellRange Cells { get; }
        public ExcelRowCollection Rows => new ExcelRowCollection(i => GetRow(i));
        public ExcelColumnCollection Columns => new ExcelColumnCollection(i => GetColumn(i));
        public List<DataValidation> DataValidations { get; } = new List<DataValidation>();
        public List<NamedRange> NamedRanges { get; } = new List<NamedRange>();
        public List<Tables.Table> Tables { get; } = new List<Tables.Table>();
        public List<object> Charts { get; } = new List<object>();
        public List<object> PivotTables { get; } = new List<object>();

        /// <summary>Recalculates the formulas of the sheet: the engine is part of the licensed component.</summary>
        public void Calculate() => throw SpreadsheetInfo.NoLicence();

        /// <summary>Inserts <paramref name="count"/> empty rows (or columns) at <paramref name="index"/>; a negative
        /// count removes them, the cells after moving back.</summary>
        public void Shift(bool rows, int index, int count)
        {
            int Of(ExcelCell c) => rows ? c.Row.Index : c.Column.Index;
            foreach (var c in mCells.Values.Where(c => count < 0 && Of(c) >= index && Of(c) < index - count).ToList())
                mCells.Remove((c.Row.Index, c.Column.Index));
            var moved = mCells.Values.Where(c => Of(c) >= index).OrderBy(c => count > 0 ? -Of(c) : Of(c)).ToList();
            foreach (var c in moved)
            {
                mCells.Remove((c.Row.Index, c.Column.Index));
                var n = GetCell(c.Row.Index + (rows ? count : 0), c.Column.Index + (rows ? 0 : count));
                n.Value = c.Value;
                n.Formula = c.Formula;
                n.Style.CopyFrom(c.Style);
            }
        }

        internal ExcelRow GetRow(int index) => mRows.TryGetValue(index, out var r) ? r : mRows[index] = new ExcelRow(index);
        internal ExcelColumn GetColumn(int index) => mColumns.TryGetValue(index, out var c) ? c : mColumns[index] = new ExcelColumn(index);
        internal ExcelCell GetCell(int row, int column) => mCells.TryGetValue((row, column), out var c) ? c : mCells[(row, column)] = new ExcelCell(this, row, column);

        /// <summary>The smallest range that holds every cell with a value (and, when asked, every formatted cell).</summary>
        public CellRange GetUsedCellRange(bool ignoreCellsWithoutValue)
        {
            var used = mCells.Values.Where(c => !ignoreCellsWithoutValue || c.Value != null).ToList();
            if (used.Count == 0) return null;
            return new CellRange(this, used.Min(c => c.Row.Index), used.Min(c => c.Column.Index), used.Max(c => c.Row.Index), used.Max(c => c.Column.Index));
        }
    }

    public class ExcelRowCollection
    {
        private readonly Func<int, ExcelRow> mGet;
        internal ExcelRowCollection(Func<int, ExcelRow> get) { mGet = get; }
        public ExcelRow this[int index] => mGet(index);
    }

    public class ExcelColumnCollection
    {
        private readonly Func<int, ExcelColumn> mGet;
        internal ExcelColumnCollection(Func<int, ExcelColumn> get) { mGet = get; }
        public ExcelColumn this[int index] => mGet(index);
    }

    public class ExcelRow
    {
        internal ExcelRow(int index) { Index = index; }
        public int Index { get; }
        public bool Hidden { get; set; }
        public double Height { get; set; } = 15;
    }

    public class ExcelColumn
    {
        internal ExcelColumn(int index) { Index = index; }
        public int Index { get; }
        public bool Hidden { get; set; }
        public double Width { get; set; } = 8.43;
    }

    public enum HorizontalAlignmentStyle { General, Left, Center, Right, Fill, Justify, CenterAcross, Distributed }
    public enum VerticalAlignmentStyle { Top, Center, Bottom, Justify, Distributed }

    public class ExcelFont
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Strikeout { get; set; }
        public bool Underline { get; set; }
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;
    }

    public class CellStyle
    {
        public bool Locked { get; set; } = true;
        public string NumberFormat { get; set; } = "General";
        public ExcelFont Font { get; } = new ExcelFont();
        /// <summary>The solid fill of the cell; Empty when it has none.</summary>
        public System.Drawing.Color FillColor { get; set; } = System.Drawing.Color.Empty;
        public HorizontalAlignmentStyle HorizontalAlignment { get; set; }
        public VerticalAlignmentStyle VerticalAlignment { get; set; } = VerticalAlignmentStyle.Bottom;

        public void CopyFrom(CellStyle other)
        {
            Locked = other.Locked;
            NumberFormat = other.NumberFormat;
            Font.Name = other.Font.Name; Font.Size = other.Font.Size; Font.Bold = other.Font.Bold; Font.Italic = other.Font.Italic;
            Font.Strikeout = other.Font.Strikeout; Font.Underline = other.Font.Underline; Font.Color = other.Font.Color;
            FillColor = other.FillColor;
            HorizontalAlignment = other.HorizontalAlignment;
            VerticalAlignment = other.VerticalAlignment;
        }
    }

    public class ExcelCell
    {
        private readonly ExcelWorksheet mSheet;
        private object mValue;

        internal ExcelCell(ExcelWorksheet sheet, int row, int column)
        {
            mSheet = sheet;
            Row = sheet.GetRow(row);
            Column = sheet.GetColumn(column);
        }

        public ExcelRow Row { get; }
        public ExcelColumn Column { get; }
        public string Formula { get; set; }
        public CellStyle Style { get; } = new CellStyle();
        public CellRange MergedRange { get; internal set; }

        public object Value
        {
            get => mValue;
            set => mValue = value;
        }

        /// <summary>The value as the cell's number format shows it.</summary>
        public string GetFormattedValue()
        {
            if (mValue is IFormattable f && Style.NumberFormat != "General")
                return f.ToString(Style.NumberFormat, System.Globalization.CultureInfo.CurrentCulture);
            return mValue?.ToString() ?? string.Empty;
        }

        public CellValueType ValueType
        {
            get
            {
                switch (mValue)
                {
                    case null: return CellValueType.Null;
                    case int _: return CellValueType.Int;
                    case double _: return CellValueType.Double;
                    case decimal _: return CellValueType.Decimal;
                    case bool _: return CellValueType.Boolean;
                    case DateTime _: return CellValueType.DateTime;
                    default: return CellValueType.String;
                }
            }
        }
    }

    public class CellRangeEnumerator : IEnumerator<ExcelCell>
    {
        private readonly CellRange mRange;
        private int mRow;
        private int mColumn;

        internal CellRangeEnumerator(CellRange range)
        {
            mRange = range;
            Reset();
        }

        public ExcelCell Current => mRange[mRow - mRange.FirstRowIndex, mColumn - mRange.FirstColumnIndex];
        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (++mColumn > mRange.LastColumnIndex)
            {
                mColumn = mRange.FirstColumnIndex;
                mRow++;
            }
            return mRow <= mRange.LastRowIndex;
        }

        public void Reset()
        {
            mRow = mRange.FirstRowIndex;
            mColumn = mRange.FirstColumnIndex - 1;
        }

        public void Dispose() { }
    }

    /// <summary>A rectangle of cells.</summary>
    public class CellRange
    {
        private readonly ExcelWorksheet mSheet;

        internal CellRange(ExcelWorksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            mSheet = sheet;
            FirstRowIndex = firstRow;
            FirstColumnIndex = firstColumn;
            LastRowIndex = lastRow;
            LastColumnIndex = lastColumn;
        }

        public int FirstRowIndex { get; }
        public int FirstColumnIndex { get; }
        public int LastRowIndex { get; }
        public int LastColumnIndex { get; }
        public int Width => LastColumnIndex - FirstColumnIndex + 1;
        public int Height => LastRowIndex - FirstRowIndex + 1;

        public ExcelCell this[int relativeRow, int relativeColumn] => mSheet.GetCell(FirstRowIndex + relativeRow, FirstColumnIndex + relativeColumn);

        public ExcelCell this[string name]
        {
            get
            {
                PositionToRowColumn(name, out int row, out int column);
                return mSheet.GetCell(row, column);
            }
        }

        public CellRangeEnumerator GetReadEnumerator() => new CellRangeEnumerator(this);
        public CellRange GetSubrangeAbsolute(int firstRow, int firstColumn, int lastRow, int lastColumn) => new CellRange(mSheet, firstRow, firstColumn, lastRow, lastColumn);

        internal CellRange Inner(int top, int bottom) => new CellRange(mSheet, FirstRowIndex + top, FirstColumnIndex, LastRowIndex - bottom, LastColumnIndex);

        public override string ToString() => RowColumnToPosition(FirstRowIndex, FirstColumnIndex) + ":" + RowColumnToPosition(LastRowIndex, LastColumnIndex);

        /// <summary>Zero-based row and column of an A1-style position such as "B3".</summary>
        public static void PositionToRowColumn(string position, out int row, out int column)
        {
            if (string.IsNullOrEmpty(position)) throw new ArgumentException("The position is empty.", nameof(position));
            int i = 0;
            column = 0;
            var p = position.Replace("$", string.Empty).ToUpperInvariant();
            while (i < p.Length && p[i] >= 'A' && p[i] <= 'Z')
            {
                column = column * 26 + (p[i] - 'A' + 1);
                i++;
            }
            if (i == 0 || i == p.Length || !int.TryParse(p.Substring(i), out row) || row < 1)
            {
                throw new ArgumentException($"'{position}' is not a cell position.", nameof(position));
            }
            row -= 1;
            column -= 1;
        }

        /// <summary>The A1-style position of a zero-based row and column.</summary>
        public static string RowColumnToPosition(int row, int column)
        {
            if (row < 0 || column < 0) throw new ArgumentOutOfRangeException(row < 0 ? nameof(row) : nameof(column));
            var letters = new StringBuilder();
            for (int c = column + 1; c > 0; c = (c - 1) / 26)
            {
                letters.Insert(0, (char)('A' + (c - 1) % 26));
            }
            return letters.ToString() + (row + 1);
        }
    }

    public class NamedRange
    {
        public NamedRange(string name, CellRange range)
        {
            Name = name;
            Range = range;
        }

        public string Name { get; }
        public CellRange Range { get; }
    }

    public class DataValidation
    {
        public DataValidationType Type { get; set; }
        public string Formula1 { get; set; }
        public string Formula2 { get; set; }
        public List<CellRange> CellRanges { get; } = new List<CellRange>();

        /// <summary>The choices of a list validation whose first formula is a comma-separated list.</summary>
        public IList<string> GetListValues(ExcelCell cell)
        {
            if (Type != DataValidationType.List || string.IsNullOrEmpty(Formula1)) return new List<string>();
            return Formula1.Trim('"').Split(',').Select(s => s.Trim()).ToList();
        }
    }
}

namespace GemBox.Spreadsheet.Tables
{
    public class TableColumn
    {
        internal TableColumn(string name) { Name = name; }
        public string Name { get; }
    }

    public class Table
    {
        public Table(string name, CellRange range, bool hasTotalsRow, IEnumerable<string> columnNames)
        {
            Name = name;
            Range = range;
            HasTotalsRow = hasTotalsRow;
            Columns = columnNames.Select(n => new TableColumn(n)).ToList();
        }

        public string Name { get; }
        public CellRange Range { get; }
        public bool HasTotalsRow { get; }
        public List<TableColumn> Columns { get; }

        /// <summary>The range less its header row and its totals row.</summary>
        public CellRange DataRange => Range?.Inner(1, HasTotalsRow ? 1 : 0);
    }
}
