/*
 * Checks worksheet names, column widths, row heights and cell addresses or ranges against fixed
 * limits before they are used. The bool methods take a throwOnError flag: when it is true they
 * throw an ArgumentException or ArgumentNullException, and when it is false they return false. The
 * void methods always throw on a failed check and simply return when the input passes. The class
 * keeps no state beyond its constants, so calls are independent and can run in any order. An
 * optional description is prefixed with a space and spliced into the error messages to say which
 * value failed.
 */
using System;
using System.Text.RegularExpressions;


namespace RaltaRix.Office.Excel
{
    /// <summary>
    /// Has no instance fields, so one instance can serve any number of callers without calls
    /// affecting each other.
    /// </summary>
    public class ExcelValidator : IExcelValidator
    {
        /// <summary>
        /// Compared with a strict greater-than, so a 31-character name passes and a 32-character
        /// name fails.
        /// </summary>
        private const int MAX_SHEETNAME_LENGTH = 31;
        /// <summary>
        /// Inclusive limits: a width of 255 passes but 255.5 fails, and a row height of 409 passes
        /// but 409.25 fails.
        /// </summary>
        internal const int MAX_COLUMN_WIDTH = 255;
        internal const int MAX_ROW_HEIGHT = 409;
        /// <summary>
        /// Upper bounds for 1-based row and column numbers; row 1048576 and column 16384 are
        /// accepted, one more is rejected.
        /// </summary>
        protected internal const int MAX_ROW_SIZE = 1048576;
        protected internal const int MAX_COLUMN_SIZE = 16384;


        /// <summary>
        /// Validates the name  of a Excel worksheet.
        /// </summary>
        /// <param name="sheetName">Name of the worksheet.</param>
        public bool ValidateSheetName(string sheetName, bool throwOnError = true, string description = null)
        {
            // Null and empty are both caught here, before Length is read, so the later checks
            // never see null. A whitespace-only name such as " " is not caught by this check.
            if (string.IsNullOrEmpty(sheetName))
            {

                if (throwOnError)
                {

                    // With description "target" the message starts "Invalid target sheet name";
                    // without one it reads "Invalid sheet name".
                    description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;
                    throw new ArgumentNullException("Invalid" + description + " sheet name - value cannot be null or an empty string.");
                }
                else
                {
                    return false;
                }
            }

            // Length is checked before the character check, so an over-long name with bad
            // characters reports the length problem.
            if (sheetName.Length > MAX_SHEETNAME_LENGTH)
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"'{sheetName}' sheet name is too long. Sheet name must be up to {MAX_SHEETNAME_LENGTH} characters.");
                }

                return false;
            }

            // See http://support.microsoft.com/kb/211485
            // See Appendix A for character constraints, including invalid characters
            Regex re = new Regex(@"^[^\\\/\*\[\]:\?]*$");
            // The pattern matches only strings that contain none of backslash, forward slash,
            // asterisk, square brackets, colon or question mark. For example, "Q1:Sales" fails and
            // "Q1 Sales" passes. A new Regex is built on every call.
            if (!re.IsMatch(sheetName))
            {

                if (throwOnError)
                {
                    throw new ArgumentException($"'{sheetName}' is not a valid sheet name. Please use alphanumeric characters and under {MAX_SHEETNAME_LENGTH} characters.");

                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the width of a Excel worksheet's column.
        /// </summary>
        /// <param name="width">Width value.</param>
        public bool ValidateColumnWidth(double width, bool throwOnError = true)
        {
            // Zero is accepted because only strictly negative values fail here.
            if (width < 0)
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"Invalid column width {width}.");
                }

                return false;
            }

            // The negative check runs first, so the two failures produce distinct messages.
            if (width > MAX_COLUMN_WIDTH)
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"Maximum column width is {MAX_COLUMN_WIDTH}.");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the height of a Excel worksheet's row.
        /// </summary>
        /// <param name="height">Height value.</param>
        public bool ValidateRowHeight(double height, bool throwOnError = true)
        {
            if (height < 0)
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"Invalid row height {height}.");
                }

                return false;
            }

            if (height > MAX_ROW_HEIGHT)
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"Maximum row height is {MAX_ROW_HEIGHT}.");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the address range of cells.
        /// </summary>
        /// <param name="startRow">The starting row.</param>
        /// <param name="startColumn">The starting column.</param>
        /// <param name="endRow">The ending row.</param>
        /// <param name="endColumn">The ending column.</param>
        public void ValidateAddressRange(int startRow, int startColumn, int endRow, int endColumn)
        {
            // Only the ordering is compared; each value's own bounds are not checked here. Equal
            // start and end values, which describe a single cell, pass. Rows are checked before
            // columns, so when both are reversed only the row message is raised.
            if (startRow > endRow)
            {
                throw new ArgumentException($"Start row {startRow} cannot be greater than end row {endRow}.");
            }

            if (startColumn > endColumn)
            {
                throw new ArgumentException($"Start column {startColumn} cannot be greater than end column {endColumn}.");
            }
        }

        /// <summary>
        /// Validates the address range cells.
        /// </summary>
        /// <param name="startAddress">The starting address (row, column).</param>
        /// <param name="endAddress">The ending address (row, column).</param>
        public void ValidateAddressRange(CellAddress startAddress, CellAddress endAddress)
        {
            // Both nulls are rejected before Row or Column is dereferenced below.
            if (startAddress == null)
            {
                throw new ArgumentNullException("startAddress");
            }

            if (endAddress == null)
            {
                throw new ArgumentNullException("endAddress");
            }

            if (startAddress.Row > endAddress.Row)
            {
                throw new ArgumentException($"Start row {startAddress.Row} cannot be greater than end row {endAddress.Row}.");
            }

            if (startAddress.Column > endAddress.Column)
            {
                throw new ArgumentException($"Start column {startAddress.Column} cannot be greater than end column {endAddress.Column}.");
            }
        }

        /// <summary>
        /// Validates the row value.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="description">The description given </param>
        public void ValidateRow(int row, string description = null)
        {
            // The description appears only in the lower-bound message; the upper-bound message
            // never includes it.
            description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;

            // Rows are 1-based, so zero and negative values are rejected.
            if (row <= 0)
            {
                throw new ArgumentException($"Invalid{description} row {row}.");
            }

            if (row > MAX_ROW_SIZE)
            {
                throw new ArgumentException($"Row {row} cannot be larger than {MAX_ROW_SIZE}.");
            }

        }

        /// <summary>
        /// Validates the column value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="description">The description given </param>
        public void ValidateColumn(int column, string description = null)
        {

            // Follows the same pattern as ValidateRow: a leading space is added only when a
            // description is given.
            description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;

            if (column <= 0)
            {
                throw new ArgumentException($"Invalid{description} column {column}.");
            }

            if (column > MAX_COLUMN_SIZE)
            {
                throw new ArgumentException($"Column {column} cannot be larger than {MAX_COLUMN_SIZE}.");
            }

        }

        /// <summary>
        /// Validates the address.
        /// </summary>
        /// <param name="row">The row of the address.</param>
        /// <param name="column">The column of the address.</param>        
        /// <param name="description">The description given </param>
        public void ValidateAddress(int row, int column, string description = null)
        {
            description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;

            // Both lower bounds are checked before either upper bound. For example, row 2000000
            // with column 0 reports the invalid column rather than the row that is too large.
            if (row <= 0)
            {
                throw new ArgumentException($"Invalid{description} row {row}.");
            }

            if (column <= 0)
            {
                throw new ArgumentException($"Invalid{description} column {column}.");
            }

            if (row > MAX_ROW_SIZE)
            {
                throw new ArgumentException($"Row {row} cannot be larger than {MAX_ROW_SIZE}.");
            }

            if (column > MAX_COLUMN_SIZE)
            {
                throw new ArgumentException($"Column {column} cannot be larger than {MAX_COLUMN_SIZE}.");
            }
        }

        /// <summary>
        /// Validates the cell address.
        /// </summary>
        /// <param name="address">The cell address.</param>        
        /// <param name="description">The description given </param>
        public void ValidateAddress(CellAddress address, string description = null)
        {
            // The description is built before the null check so that it can appear in the null
            // message.
            description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;

            if (address == null)
            {
                throw new ArgumentNullException("Invalid" + description + " address - value cannot be null or an empty string.");
            }
            // After the null check, the same order applies as in the integer overload: row low,
            // column low, row high, column high.
            if (address.Row <= 0)
            {
                throw new ArgumentException($"Invalid{description} row {address.Row}");
            }
            if (address.Column <= 0)
            {
                throw new ArgumentException($"Invalid{description} column {address.Column}");
            }

            if (address.Row > MAX_ROW_SIZE)
            {
                throw new ArgumentException($"Row {address.Row} cannot be larger than {MAX_ROW_SIZE}.");
            }

            if (address.Column > MAX_COLUMN_SIZE)
            {
                throw new ArgumentException($"Column {address.Column} cannot be larger than {MAX_COLUMN_SIZE}.");
            }

        }

        public void ValidateAddress(string address, string description = null)
        {
            // Only null or empty input is rejected. The text is not parsed as a cell reference, so
            // any non-empty string passes, for example "ZZZ0".
            if (string.IsNullOrEmpty(address))
            {
                description = string.IsNullOrEmpty(description) ? string.Empty : " " + description;
                throw new ArgumentNullException("Invalid" + description + " address - value cannot be null or an empty string.");

            }
        }
    }
}
