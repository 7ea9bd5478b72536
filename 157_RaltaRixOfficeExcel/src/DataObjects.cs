/*
 * Holds worksheet data in memory and converts cell addresses. A Cell keeps a value, formula and
 * style, and sets ValueChanged, StyleChanged, FontChanged or FormulaChanged whenever one of these
 * is set, unless SuspendChanges is in force. A caller can therefore load cells silently, call
 * ResumeChanges, and later read Changed to find which cells were edited. Column and DataRange
 * group cells by zero-based source position. CellAddress and CellAddressHelper convert between
 * 1-based row/column pairs and Excel "A1" text through GemBox.Spreadsheet's CellRange.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using GemBox.Spreadsheet;
using RaltaRix.TypeManagement;

namespace RaltaRix.Office.Excel
{
	/// <summary>
	/// Represents an Excel cell contained in a worksheet.
	/// </summary>
	/// <remarks>
	/// Do not persist cell objects.
	/// </remarks>
	[DebuggerDisplay("Cell #{SourceRow}:{SourceColumn} - {StringValue}")]
	public class Cell
	{
		/// <summary>
		/// Backing fields for the public properties. Their setters compare against these fields or
		/// overwrite them, then decide whether to raise a change flag.
		/// </summary>
		private object mValue;
		private string mFormat;
		private System.Drawing.Font mFont;
		private HorizontalAlignment mHorizontalAlignment;
		private VerticalAlignment mVerticalAlignment;
		private System.Drawing.Color mForegroundColor;
		private System.Drawing.Color mBackgroundColor;
		private string mFormula;

		/// <summary>
		/// While true, every setter still stores its value but leaves the change flags untouched.
		/// Clear is the exception, because it sets its flags directly.
		/// </summary>
		private bool mChangesSuspended;

		/// <summary>
		/// Creates an instance of the Cell class for a particular source cell.
		/// </summary>
		internal Cell(int sourceRow, int sourceColumn)
		{
			// Source positions are zero-based, so 0 is accepted and only negative values throw.
			if (sourceRow < 0)
				throw new ArgumentException($"Invalid row source {sourceRow}");

			if (sourceColumn < 0)
				throw new ArgumentException($"Invalid column source {sourceColumn}");

			SourceRow = sourceRow;
			SourceColumn = sourceColumn;

			// Both strings start empty rather than null, so a new cell reads as blank text before
			// any Value is assigned.
			StringValue = String.Empty;
			FormattedValue = String.Empty;
		}

		/// <summary>
		/// Source row of this in a data range.
		/// </summary>
		public int SourceRow { get; internal set; }

		/// <summary>
		/// Source column of this in a data range.
		/// </summary>
		public int SourceColumn { get; internal set; }

		/// <summary>
		/// Has anything in the cell changed?
		/// </summary>
		public bool Changed => ValueChanged || FontChanged || StyleChanged || FormulaChanged;

		/// <summary>
		/// Value.
		/// </summary>
		public object Value
		{
			get => mValue;
			set
			{
				// Setting the current value again leaves StringValue, FormattedValue and the flag
				// untouched.
				if (mValue != value)
				{
					mValue = value;

					// A null value gives an empty StringValue. FormattedValue is reset because any
					// earlier formatted text no longer matches the new value.
					this.StringValue = mValue != null ? mValue.ToString() : String.Empty;
					this.FormattedValue = String.Empty;

					if (!mChangesSuspended)
						this.ValueChanged = true;
				}
			}
		}

		/// <summary>
		/// String value.
		/// </summary>
		public string StringValue { get; internal set; }

		/// <summary>
		/// Formatted value.
		/// </summary>
		public string FormattedValue { get; internal set; }

		/// <summary>
		/// Format.
		/// </summary>
		public string Format
		{
			get => mFormat;
			set
			{
				if (mFormat != value)
				{
					// Null or empty input falls back to DefaultFormat. If DefaultFormat is also
					// null, the stored format becomes null.
					mFormat = String.IsNullOrEmpty(value) ? DefaultFormat : value;

					if (!mChangesSuspended)
						this.StyleChanged = true;
				}
			}
		}

		public string DefaultFormat { get; set; }

		/// <summary>
		/// Formula.
		/// </summary>
		public string Formula
		{
			get => mFormula;
			set
			{
				if (mFormula != value)
				{
					// Null is stored as an empty string. Assigning null over an existing empty
					// formula still differs by reference comparison, so it still raises
					// FormulaChanged.
					mFormula = value == null ? String.Empty : value;

					if (!mChangesSuspended)
						this.FormulaChanged = true;
				}
			}
		}

		/// <summary>
		/// Font.
		/// </summary>
		public System.Drawing.Font Font
		{
			get => mFont;
			set
			{
				mFont = value; // no way of telling if different or not (without doing a font compare, which is useless)
				if (!mChangesSuspended)
					this.FontChanged = true;
			}
		}

		public System.Drawing.Font DefaultFont { get; set; }

		public HorizontalAlignment HorizontalAlignment
		{
			get => mHorizontalAlignment;
			set
			{
				// Unlike Value, Format and Formula, this setter and the colour setters do not
				// compare first, so assigning the same value still raises StyleChanged.
				mHorizontalAlignment = value;

				if (!mChangesSuspended)
					this.StyleChanged = true;
			}
		}

		/// <summary>
		/// Nullable defaults mean "no default". Clear restores only the defaults that are set.
		/// </summary>
		public HorizontalAlignment? DefaultHorizontalAlignment { get; set; }

		public System.Drawing.Color ForegroundColor
		{
			get => mForegroundColor;
			set
			{
				mForegroundColor = value;

				if (!mChangesSuspended)
					this.StyleChanged = true;
			}
		}

		public VerticalAlignment VerticalAlignment
		{
			get => mVerticalAlignment;
			set
			{
				mVerticalAlignment = value;

				if (!mChangesSuspended)
					this.StyleChanged = true;
			}
		}


		public VerticalAlignment? DefaultVerticalAlignment { get; set; }

		public System.Drawing.Color? DefaultForegroundColor { get; set; }


		public System.Drawing.Color BackgroundColor
		{
			get => mBackgroundColor;
			set
			{
				mBackgroundColor = value;

				if (!mChangesSuspended)
					this.StyleChanged = true;
			}
		}

		public System.Drawing.Color? DefaultBackgroundColor { get; set; }

		/// <summary>
		/// Has the value changed.
		/// </summary>
		public bool ValueChanged { get; internal set; }

		/// <summary>
		/// Has the style changed.
		/// </summary>
		public bool StyleChanged { get; internal set; }

		/// <summary>
		/// Has the font changed.
		/// </summary>
		public bool FontChanged { get; internal set; }

		public bool FormulaChanged { get; internal set; }

		/// <summary>
		/// Suspend the flagging of all changes in the cell.
		/// </summary>
		public void SuspendChanges()
		{
			// Suspending does not clear flags that are already raised, and resuming does not flag
			// anything changed in the meantime.
			mChangesSuspended = true;
		}

		/// <summary>
		/// Resume the flagging of all changes in the cell.
		/// </summary>
		public void ResumeChanges()
		{
			mChangesSuspended = false;
		}

		/// <summary>
		/// Clears all data from this cell.
		/// </summary>
		/// <param name="option">Option.</param>
		public void Clear(ExcelOption option)
		{
			// The flags are set explicitly after each assignment, so Clear always reports a
			// change, even when changes are suspended or the cell was already empty.
			this.Value = String.Empty;
			this.ValueChanged = true;
			this.Formula = String.Empty;
			this.FormulaChanged = true;

			// With ValueAndStyle, each style part is reset to its default only when that default
			// is set. Parts without a default keep their current setting.
			if (option == ExcelOption.ValueAndStyle)
			{
				if (this.DefaultFormat != null)
				{
					this.Format = DefaultFormat;
					this.StyleChanged = true;
				}
				if (this.DefaultFont != null)
				{
					//Don't want ot reference to the original font (because Printing seems to dispose of the reference...)
					this.Font = (this.DefaultFont?.Clone() as System.Drawing.Font);
					this.FontChanged = true;
				}
				if (this.DefaultHorizontalAlignment != null)
				{
					this.HorizontalAlignment = (HorizontalAlignment)this.DefaultHorizontalAlignment;
					this.StyleChanged = true;
				}
				if (this.DefaultVerticalAlignment != null)
				{
					this.VerticalAlignment = (VerticalAlignment)this.DefaultVerticalAlignment;
					this.StyleChanged = true;
				}
				if (this.DefaultForegroundColor != null)
				{
					this.ForegroundColor = this.DefaultForegroundColor.Value;
					this.StyleChanged = true;
				}
				if (this.DefaultBackgroundColor != null)
				{
					this.BackgroundColor = this.DefaultBackgroundColor.Value;
					this.StyleChanged = true;
				}
			}
		}

		/// <summary>
		/// Copies the value and FormattedValue from this cell to destinationCell. The destination's
		/// own setters decide which change flags are raised, according to whether its changes are
		/// suspended.
		/// </summary>
		public void CopyTo(Cell destinationCell, ExcelOption option)
		{
			if (destinationCell == null)
				throw new ArgumentNullException("destinationCell");

			destinationCell.Value = this.Value;
			// Runs after the Value assignment, because that setter empties FormattedValue.
			destinationCell.FormattedValue = this.FormattedValue;
			// A value-only copy always leaves the destination without a formula. With
			// ValueAndStyle, the next block puts the source formula back.
			destinationCell.Formula = null;

			if (option == ExcelOption.ValueAndStyle)
			{
				destinationCell.Formula = this.Formula;
				destinationCell.Format = this.Format;
				// The destination shares the same Font instance as the source; nothing is cloned
				// here, unlike in Clear.
				destinationCell.Font = this.Font;
				destinationCell.VerticalAlignment = this.VerticalAlignment;
				destinationCell.HorizontalAlignment = this.HorizontalAlignment;
				destinationCell.BackgroundColor = BackgroundColor;
				destinationCell.ForegroundColor = this.ForegroundColor;

				destinationCell.DefaultFormat = this.DefaultFormat;
				destinationCell.DefaultFont = this.DefaultFont;
				destinationCell.DefaultHorizontalAlignment = this.DefaultHorizontalAlignment;
				destinationCell.DefaultVerticalAlignment = this.DefaultVerticalAlignment;
				destinationCell.DefaultForegroundColor = this.DefaultForegroundColor;
				destinationCell.DefaultBackgroundColor = this.DefaultBackgroundColor;
			}
		}
	}

	/// <summary>
	/// A 1-based worksheet address that can be edited either as Row and Column numbers or as
	/// Address text.
	/// </summary>
	[DebuggerDisplay("{Row}:{Column} - {Address}")]
	[TypeConverter(typeof(CellAddressConverter))]
	public class CellAddress
	{
		#region constructors

		public CellAddress()
		{
			// The parameterless constructor starts at row 1, column 1 ("A1"). The Row and Column
			// setters do not validate, so later assignments can go below 1.
			Row = 1;
			Column = 1;
		}

		public CellAddress(int row, int column)
		{
			if (row <= 0)
				throw new ArgumentException($"Invalid row {row}");

			if (column <= 0)
				throw new ArgumentException($"Invalid column {column}");

			Row = row;
			Column = column;
		}

		#endregion

		#region properties

		/// <summary>
		/// Numeric row number.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.File)]
		[System.ComponentModel.Description("Numeric row number.")]
		public int Row { get; set; }

		/// <summary>
		/// Numeric column number.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.File)]
		[System.ComponentModel.Description("Numeric column number.")]
		public int Column { get; set; }

		/// <summary>
		/// Alphanumeric column/row address.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.File)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Alphanumeric column/row address.")]
		public string Address
		{
			get => ToString();
			set
			{
				// Blank input is ignored and the current position is kept. Any other unparsable
				// text throws ArgumentException from the helper.
				if (!String.IsNullOrWhiteSpace(value))
				{
					var a = FromString(value);
					Row = a.Row;
					Column = a.Column;
				}
			}
		}

		#endregion

		/// <summary>
		/// Converts this instance of the CellAddress class to its Excel equivalent (e.g. A1).
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public override string ToString()
		{
			// For example, Row 3 and Column 2 give "B3".
			var helper = new CellAddressHelper();
			return helper.ConvertRowColumnToAddress(this.Row, this.Column);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public static CellAddress FromString(string address)
		{
			// For example, "b3" becomes row 3, column 2. Invalid text throws before any
			// CellAddress is constructed.
			var helper = new CellAddressHelper();
			helper.ConvertAddressToRowColumn(address, out int row, out int column);
			return new CellAddress(row, column);
		}
	}

	/// <summary>
	/// Converts between 1-based row/column numbers and address text. It shifts by one because
	/// CellRange uses zero-based indices.
	/// </summary>
	public class CellAddressHelper
	{
		/// <summary>
		/// Converts a row and column number to an Excel cell address.
		/// </summary>
		public string ConvertRowColumnToAddress(int row, int column)
		{
			// The 1-based inputs must be at least 1, so that the zero-based values passed on are
			// never negative.
			if (row <= 0)
				throw new ArgumentException($"Invalid row {row}");

			if (column <= 0)
				throw new ArgumentException($"Invalid column {column}");

			// 0-indexed.
			return CellRange.RowColumnToPosition(row - 1, column - 1);
		}

		/// <summary>
		/// Converts an Excel cell address into a row and column number.
		/// </summary>
		/// <param name="address">Address to convert.</param>
		/// <param name="row">Row number.</param>
		/// <param name="column">Column number.</param>
		public void ConvertAddressToRowColumn(string address, out int row, out int column)
		{
			// Whitespace-only input is reported as ArgumentNullException, the same as null.
			if (String.IsNullOrWhiteSpace(address))
				throw new ArgumentNullException(nameof(address));

			// Upper-casing makes lower-case input such as "b3" parse like "B3".
			address = address.ToUpper();

			Int32 rowNumber;
			Int32 columnNumber;

			// Every failure in this block, whether a parse error or a range check, is rethrown as
			// one ArgumentException that names the address (in upper case).
			try
			{
				CellRange.PositionToRowColumn(address, out rowNumber, out columnNumber);

				if (rowNumber < 0)
					throw new ArgumentOutOfRangeException();

				// The upper bound is tested on the zero-based row, before the +1 below.
				if (rowNumber > 1048576)
					throw new ArgumentOutOfRangeException();
			}
			catch
			{
				throw new ArgumentException("Invalid address '" + address + "'.", nameof(address));
			}

			// 0-indexed, so plus one.
			row = rowNumber + 1;
			column = columnNumber + 1;

			// correct row number using the hex value of itself.
			string rowNumberResult = row.ToString("X");
			row = Int32.Parse(rowNumberResult, NumberStyles.HexNumber);

			// correct column number using the hex value of itself.
			rowNumberResult = column.ToString("X");
			column = Int32.Parse(rowNumberResult, NumberStyles.HexNumber);
		}
	}

	/// <summary>
	/// Represents an Excel column contained in a worksheet.
	/// </summary>
	/// <remarks>
	/// Do not persist column objects.
	/// </remarks>
	[DebuggerDisplay("Column #{SourceColumn} - {Name}")]
	public class Column
	{
		/// <summary>
		/// Creates an instance of the Column class for a particular source column.
		/// </summary>
		/// <param name="sourceColumn">Source column.</param>
		/// <param name="name">Column name.</param>
		internal Column(int sourceColumn, string name, bool bound = true)
		{
			// Like Cell, the source column is zero-based and 0 is valid.
			if (sourceColumn < 0)
				throw new ArgumentException($"Invalid column source {sourceColumn}");

			// Whitespace-only names throw ArgumentNullException as well.
			if (String.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException("name");

			SourceColumn = sourceColumn;
			Name = name;
			// The bound parameter defaults to true, so callers that omit it create bound columns.
			Bound = bound;
		}

		// ---------------------------------------------------------------------//
		// Properties.                                                          //
		// ---------------------------------------------------------------------//
		/// <summary>
		/// Source column of this column.
		/// </summary>
		public int SourceColumn { get; internal set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Is the column bound
		/// </summary>
		public bool Bound { get; internal set; }
	}

	/// <summary>
	/// Represents a range of data contained in a worksheet comprised of Column and Cell structures.
	/// </summary>
	[DebuggerDisplay("{Columns.Count} columns, {Rows.Count} rows")]
	public class DataRange
	{
		#region constructors

		public DataRange()
		{
			// 10 is only the starting capacity; all three collections grow as items are added.
			Columns = new System.Collections.Generic.List<Column>(10);
			Rows = new System.Collections.Generic.List<Row>(10);
			// The nested lists are indexed as Cells[row][column], with the row list on the
			// outside.
			Cells = new SafeList<SafeList<Cell>>(10);
		}

		#endregion

		#region properties

		/// <summary>
		/// Collection of columns.
		/// </summary>
		public System.Collections.Generic.List<Column> Columns { get; protected internal set; }

		public System.Collections.Generic.List<Row> Rows { get; protected internal set; }

		/// <summary>
		/// Two dimensional array of Cell structures where Cells[row,column].
		/// </summary>
		public SafeList<SafeList<Cell>> Cells { get; protected internal set; }
		#endregion
	}

}
