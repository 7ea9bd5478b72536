/*
 * Turns a spreadsheet file into an ExcelWorkbookHierarchy model. BuildHierarchy loads the workbook
 * with GemBox.Spreadsheet, choosing load options by extension when a password is given, and passes
 * each worksheet in workbook order to BuildWorksheet. BuildWorksheet measures the used range,
 * looks for a header row, measures how densely the range is filled, infers a type per column and
 * decides whether the sheet is one table; only non-tabular sheets are split into data regions,
 * which are then searched for label/value fields and formula cells. Tables, named ranges, merged
 * cells, validations, hidden rows and columns, and unlocked cells on protected sheets each come
 * from a separate helper that reads the sheet directly. Positions stay 0-based internally and
 * become 1-based numbers, column letters or cell names only when written to the output models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using GemBox.Spreadsheet;
using GemBox.Spreadsheet.Tables;
using RaltaRix.Office.Excel.Hierarchy.Models;
using ExcelColumn = RaltaRix.Office.Excel.Hierarchy.Models.ExcelColumn;

namespace RaltaRix.Office.Excel.Hierarchy
{
    /// <summary>
    /// The only instance field is the logger, and nothing is cached between calls, so one instance
    /// can serve any number of BuildHierarchy calls. Every model it returns is built fresh per
    /// call.
    /// </summary>
    [Service(typeof(IExcelHierarchyBuilder), ServiceType.CrossSession, SupportedContainers.Collection | SupportedContainers.Manager)]
    public class ExcelHierarchyBuilder : IExcelHierarchyBuilder
    {
        private const string LOG_CATEGORY = "AI";
        /// <summary>
        /// These are compared against Path.GetExtension output, which includes the leading dot, and
        /// the comparison always ignores case, so ".XLSB" matches as well.
        /// </summary>
        private const string XLSB_EXTENSION = ".xlsb";
        private const string XLS_EXTENSION = ".xls";
        private const string ODS_EXTENSION = ".ods";

        private readonly ILogger mLogger;

        /// <summary>
        /// A static constructor runs once, before the first instance is created. The license is
        /// therefore registered before LoadWorkbook can reach ExcelFile.Load.
        /// </summary>
        static ExcelHierarchyBuilder()
        {
            SpreadsheetInfo.SetLicense("GEMBOX-LICENSE-KEY");
        }

        public ExcelHierarchyBuilder(ILogger logger)
        {
            this.mLogger = logger;
        }

        /// <summary>
        /// Returns one Worksheet entry per sheet, in the workbook's own order. ActiveSheetName
        /// records which of them is active; each entry's IsActive flag is derived from that same
        /// name inside BuildWorksheet.
        /// </summary>
        public ExcelWorkbookHierarchy BuildHierarchy(string filePath, string password = null)
        {
            // The check rejects whitespace-only paths as well as null and empty ones. All of them
            // raise ArgumentNullException, even though a whitespace path is not null.
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentNullException(nameof(filePath));

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "[Load] Opening workbook: " + filePath);

            ExcelFile workbook = this.LoadWorkbook(filePath, password);

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"[Load] Worksheets: {workbook.Worksheets.Count}");

            // The active sheet is found by comparing each sheet with ActiveWorksheet by reference.
            // If none matches, activeWs stays null.
            ExcelWorksheet activeWs = workbook.Worksheets.FirstOrDefault(ws => ws == workbook.Worksheets.ActiveWorksheet);
            // When no active sheet is found, the first sheet's name is used instead.
            // BuildWorksheet compares this name without regard to case to set each sheet's
            // IsActive flag.
            string activeSheetName = activeWs?.Name ?? workbook.Worksheets[0].Name;

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "[Load] Active sheet: " + activeSheetName);

            // WorkbookName keeps only the file name and extension from the path. The directory
            // part never reaches the model.
            ExcelWorkbookHierarchy hierarchy = new ExcelWorkbookHierarchy
            {
                Technology = "Excel",
                WorkbookName = Path.GetFileName(filePath),
                ActiveSheetName = activeSheetName,
                Worksheets = new List<Worksheet>()
            };

            // Sheets are processed one at a time in collection order, so the Worksheets list
            // mirrors the tab order the library reports.
            foreach (ExcelWorksheet ws in workbook.Worksheets)
            {
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "[Sheet] Processing: " + ws.Name);
                hierarchy.Worksheets.Add(this.BuildWorksheet(ws, activeSheetName));
            }

            return hierarchy;
        }

        /// <summary>
        /// Loads a workbook from file with optional password protection.
        /// For .xlsb (XLSB binary) files, uses XlsbLoadOptions with the Password property.
        /// For .xls files, uses XlsLoadOptions; .ods files are loaded with format detection.
        /// For all other formats (.xlsx, .xlsm, etc.), uses XlsxLoadOptions.
        /// </summary>
        private ExcelFile LoadWorkbook(string filePath, string password)
        {
            // With no password, or an empty one, every format takes the plain Load call.
            // Extension-specific options are built only for password-protected files.
            if (string.IsNullOrEmpty(password))
                return ExcelFile.Load(filePath);

            string extension = Path.GetExtension(filePath);

            // XLSB and XLS each need their own option type to carry the password. The order of
            // these checks matters only because the final branch is the fallback for everything
            // else.
            if (string.Equals(extension, XLSB_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                var options = new XlsbLoadOptions
                {
                    Password = password
                };
                return ExcelFile.Load(filePath, options);
            }

            if (string.Equals(extension, XLS_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                var xlsOptions = new XlsLoadOptions
                {
                    Password = password
                };
                return ExcelFile.Load(filePath, xlsOptions);
            }

            if (string.Equals(extension, ODS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                return ExcelFile.Load(filePath);

            // Any extension not matched above reaches this branch, including files with no
            // extension at all. The password is then handed over as XLSX load options.
            var xlsxOptions = new XlsxLoadOptions
            {
                Password = password
            };
            return ExcelFile.Load(filePath, xlsxOptions);
        }

        /// <summary>
        /// Builds one sheet model from the used cell range. Most helpers receive the same 0-based
        /// bounds. The order of steps follows the data: validations feed the column list, and the
        /// tables decide which cells region detection masks out.
        /// </summary>
        private Worksheet BuildWorksheet(ExcelWorksheet ws, string activeSheetName)
        {
            CellRange usedRange = ws.GetUsedCellRange(true);

            // A sheet with no used range gets a model with every position and count set to 0 and
            // empty column, region, hidden-row and hidden-column lists. Tables, named ranges,
            // merged regions and validations are still read, because they exist apart from cell
            // values.
            if (usedRange == null)
            {
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [Sheet:" + ws.Name + "] No used range -- empty sheet");

                // The validation list is built once and reused. It goes both into the Tables'
                // column lists and into the sheet's DataValidations.
                List<ExcelCellValidation> emptyValidations = this.BuildDataValidations(ws);

                return new Worksheet
                {
                    SheetName = ws.Name,
                    Visibility = this.MapVisibility(ws.Visibility),
                    IsActive = string.Equals(ws.Name, activeSheetName, StringComparison.OrdinalIgnoreCase),
                    IsTabular = false,
                    FillRatio = 0.0,
                    HeaderRowIndex = 0,
                    StartRow = 0,
                    StartColumn = 0,
                    LastRow = 0,
                    LastColumn = 0,
                    RowCount = 0,
                    ColumnCount = 0,
                    Columns = new List<ExcelColumn>(),
                    DataRegions = new List<ExcelDataRegion>(),
                    NamedRanges = this.BuildNamedRanges(ws),
                    Tables = this.BuildTables(ws, emptyValidations),
                    MergedRegions = this.BuildMergedRegions(ws),
                    DataValidations = emptyValidations,
                    UnlockedCells = ws.Protected ? this.BuildUnlockedCells(ws, null) : null,
                    HasFormulas = false,
                    IsProtected = ws.Protected,
                    HasPivotTable = ws.PivotTables.Count > 0,
                    HasChart = ws.Charts.Count > 0,
                    HiddenRows = new List<int>(),
                    HiddenColumns = new List<string>()
                };
            }

            // These four indexes are 0-based and inclusive. For example, a used range B2:E11 gives
            // firstRow 1, lastRow 10, firstCol 1 and lastCol 4, so usedColCount is 4.
            int firstRow = usedRange.FirstRowIndex;
            int lastRow = usedRange.LastRowIndex;
            int firstCol = usedRange.FirstColumnIndex;
            int lastCol = usedRange.LastColumnIndex;
            int usedColCount = lastCol - firstCol + 1;

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Sheet:{ws.Name}] Used range: rows {firstRow}-{lastRow}, cols {firstCol}-{lastCol} ({usedColCount} cols)");

            // The result is -1 when no header is found. Every later step treats any negative value
            // as no header.
            int headerRowIndex = this.DetectHeaderRow(ws, firstRow, lastRow, firstCol, usedColCount);

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Sheet:{ws.Name}] Header row (0-based): {headerRowIndex}");

            double fillRatio = this.ComputeFillRatio(ws, firstRow, lastRow, firstCol, lastCol);

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Sheet:{ws.Name}] Fill ratio: {fillRatio:F2}");

            // Merged regions must exist before the tabular test, which allows at most two of them.
            // Validations must exist before BuildColumns, so their list values can be attached to
            // matching columns.
            List<ExcelMergedRegion> mergedRegions = this.BuildMergedRegions(ws);
            List<ExcelCellValidation> dataValidations = this.BuildDataValidations(ws);

            List<ExcelColumn> columns = this.BuildColumns(ws, headerRowIndex, firstRow, lastRow, firstCol, usedColCount);
            // This attaches allowed-value lists to columns by column letter. The inferred DataType
            // of a column is left unchanged.
            this.ApplyListValidations(columns, dataValidations);

            // Columns typed Mixed or Empty both count against the sheet being tabular.
            int mixedColCount = 0;

            foreach (ExcelColumn col in columns)
            {
                if (col.DataType == ColumnDataType.Mixed || col.DataType == ColumnDataType.Empty)
                    mixedColCount++;
            }

            // With a header, the data rows are those below it. For example, header at 0 and
            // lastRow 10 gives 10 rows. Without a header, every used row counts: rows 1 to 10 give
            // 10.
            int dataRowCount = headerRowIndex >= 0 ? (lastRow - headerRowIndex) : (lastRow - firstRow + 1);

            // All four conditions must hold. For example, 10 columns with 3 Mixed or Empty gives
            // 0.3, which passes, while 4 gives 0.4, which fails. The ratio test is skipped when
            // there are no columns or no data rows.
            bool isTabular = headerRowIndex >= 0
                && fillRatio >= 0.6
                && (usedColCount == 0 || dataRowCount == 0 || (double)mixedColCount / usedColCount < 0.4)
                && mergedRegions.Count <= 2;

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Sheet:{ws.Name}] IsTabular: {isTabular} (header={headerRowIndex >= 0}, fill={fillRatio:F2}>=0.6, mixed={mixedColCount}/{usedColCount}<40%, merged={mergedRegions.Count}<=2)");

            // Tables are built before data regions because DetectDataRegions masks out every table
            // cell. Without that, table bodies would come back as free-form regions.
            List<ExcelTable> tables = this.BuildTables(ws, dataValidations);

            // Tabular sheets get an empty region list. Region detection, with its label/value and
            // formula scans, runs only for sheets that failed the tabular test.
            List<ExcelDataRegion> dataRegions = isTabular
                ? new List<ExcelDataRegion>()
                : this.DetectDataRegions(ws, firstRow, lastRow, firstCol, lastCol, tables);

            // Every 0-based position is shifted by one for output. For example, used range B2:E11
            // becomes StartRow 2, StartColumn 2, LastRow 11, LastColumn 5. HeaderRowIndex becomes
            // 0 when there is no header, otherwise the 1-based row.
            return new Worksheet
            {
                SheetName = ws.Name,
                Visibility = this.MapVisibility(ws.Visibility),
                IsActive = string.Equals(ws.Name, activeSheetName, StringComparison.OrdinalIgnoreCase),
                IsTabular = isTabular,
                FillRatio = Math.Round(fillRatio, 2),
                HeaderRowIndex = headerRowIndex >= 0 ? headerRowIndex + 1 : 0,
                StartRow = firstRow + 1,
                StartColumn = firstCol + 1,
                LastRow = lastRow + 1,
                LastColumn = lastCol + 1,
                RowCount = Math.Max(dataRowCount, 0),
                ColumnCount = usedColCount,
                Columns = columns,
                DataRegions = dataRegions,
                NamedRanges = this.BuildNamedRanges(ws),
                Tables = tables,
                MergedRegions = mergedRegions,
                DataValidations = dataValidations,
                UnlockedCells = ws.Protected ? this.BuildUnlockedCells(ws, usedRange) : null,
                HasFormulas = this.DetectFormulas(ws, firstRow, lastRow, firstCol, lastCol),
                IsProtected = ws.Protected,
                HasPivotTable = ws.PivotTables.Count > 0,
                HasChart = ws.Charts.Count > 0,
                HiddenRows = this.BuildHiddenRows(ws, firstRow, lastRow),
                HiddenColumns = this.BuildHiddenColumns(ws, firstCol, lastCol)
            };
        }

        /// <summary>
        /// Gives the share of non-null cells in the inclusive rectangle. For example, 3 rows by 4
        /// columns is 12 cells; with 9 of them non-null the result is 0.75.
        /// </summary>
        private double ComputeFillRatio(ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            int totalCells = (lastRow - firstRow + 1) * (lastCol - firstCol + 1);
            // This guard returns 0.0 instead of dividing by zero when the bounds describe no
            // cells.
            if (totalCells <= 0) return 0.0;

            int filledCells = 0;

            for (int r = firstRow; r <= lastRow; r++)
            {
                for (int c = firstCol; c <= lastCol; c++)
                {
                    if (ws.Cells[r, c].ValueType != CellValueType.Null)
                        filledCells++;
                }
            }

            return (double)filledCells / totalCells;
        }

        /// <summary>
        /// Finds blocks of filled cells on a non-tabular sheet. Cells in multi-cell merges, Excel
        /// tables and user named ranges are excluded first. The remaining filled cells are grouped
        /// by 4-way adjacency, and each group of two or more cells becomes a region with fields and
        /// formulas.
        /// </summary>
        private List<ExcelDataRegion> DetectDataRegions(
            ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int lastCol,
            List<ExcelTable> tables)
        {
            int totalRows = lastRow - firstRow + 1;
            int totalCols = lastCol - firstCol + 1;
            // Both grids are indexed relative to the used range: entry [r, c] stands for sheet
            // cell [firstRow + r, firstCol + c].
            bool[,] filled = new bool[totalRows, totalCols];

            for (int r = 0; r < totalRows; r++)
            {
                for (int c = 0; c < totalCols; c++)
                {
                    ExcelCell cell = ws.Cells[firstRow + r, firstCol + c];
                    filled[r, c] = cell.ValueType != CellValueType.Null;

                    // Any cell in a merge spanning more than one cell is treated as unfilled.
                    // Merged titles and banners therefore neither form regions nor join
                    // neighbouring blocks together.
                    if (cell.MergedRange != null && cell.MergedRange.Width * cell.MergedRange.Height > 1)
                        filled[r, c] = false;
                }
            }

            foreach (ExcelTable table in tables)
            {
                // The address is expected in start:end form as built by BuildTables. When a table
                // has a totals row, that address already stops at the last data row, so the totals
                // row is not masked here.
                string[] addressParts = table.Address.Split(':');
                CellRange.PositionToRowColumn(addressParts[0], out int tFirstRow, out int tFirstCol);
                CellRange.PositionToRowColumn(addressParts[1], out int tLastRow, out int tLastCol);

                for (int r = tFirstRow; r <= tLastRow; r++)
                {
                    for (int c = tFirstCol; c <= tLastCol; c++)
                    {
                        int lr = r - firstRow;
                        int lc = c - firstCol;
                        // Table cells outside the used range have no slot in the grid, so they are
                        // skipped instead of indexing out of bounds.
                        if (lr >= 0 && lr < totalRows && lc >= 0 && lc < totalCols)
                            filled[lr, lc] = false;
                    }
                }

                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [DataRegions] Masked table cells: {table.Name} ({table.Address})");
            }

            foreach (NamedRange nr in ws.NamedRanges)
            {
                // Names starting with _xlnm. are skipped, both here and in BuildNamedRanges. Their
                // cells stay eligible for regions.
                if (nr.Name.StartsWith("_xlnm.", StringComparison.OrdinalIgnoreCase))
                    continue;

                // If reading a named range throws, the name is logged and skipped. The remaining
                // names are still masked.
                try
                {
                    CellRange nrRange = nr.Range;

                    for (int r = nrRange.FirstRowIndex; r <= nrRange.LastRowIndex; r++)
                    {
                        for (int c = nrRange.FirstColumnIndex; c <= nrRange.LastColumnIndex; c++)
                        {
                            int lr = r - firstRow;
                            int lc = c - firstCol;
                            if (lr >= 0 && lr < totalRows && lc >= 0 && lc < totalCols)
                                filled[lr, lc] = false;
                        }
                    }

                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [DataRegions] Masked named range cells: {nr.Name} ({nrRange})");
                }
                catch (Exception ex)
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [DataRegions] Skipped named range " + nr.Name + ": " + ex.Message);
                }
            }

            bool[,] visited = new bool[totalRows, totalCols];
            List<ExcelDataRegion> regions = new List<ExcelDataRegion>();

            for (int r = 0; r < totalRows; r++)
            {
                for (int c = 0; c < totalCols; c++)
                {
                    // Each unvisited filled cell starts a new breadth-first flood that claims its
                    // whole 4-connected group. Cells touching only diagonally end up in different
                    // regions.
                    if (!filled[r, c] || visited[r, c])
                        continue;

                    int minRow = r;
                    int maxRow = r;
                    int minCol = c;
                    int maxCol = c;
                    Queue<(int, int)> bfs = new Queue<(int, int)>();
                    bfs.Enqueue((r, c));
                    // A cell is marked visited when it is enqueued, not when it is dequeued. This
                    // way a cell reached from two neighbours is queued only once.
                    visited[r, c] = true;

                    while (bfs.Count > 0)
                    {
                        (int cr, int cc) = bfs.Dequeue();
                        if (cr < minRow) minRow = cr;
                        if (cr > maxRow) maxRow = cr;
                        if (cc < minCol) minCol = cc;
                        if (cc > maxCol) maxCol = cc;

                        int[] dr = new[] { -1, 1, 0, 0 };
                        int[] dc = new[] { 0, 0, -1, 1 };
                        for (int d = 0; d < 4; d++)
                        {
                            int nr = cr + dr[d];
                            int nc = cc + dc[d];
                            if (nr >= 0 && nr < totalRows && nc >= 0 && nc < totalCols && filled[nr, nc] && !visited[nr, nc])
                            {
                                visited[nr, nc] = true;
                                bfs.Enqueue((nr, nc));
                            }
                        }
                    }

                    // Here width holds the row span and height the column span of the bounding
                    // box. They are stored as RowCount and ColumnCount in that order.
                    int width = maxRow - minRow + 1;
                    int height = maxCol - minCol + 1;

                    // Groups of a single isolated cell are discarded. A region needs at least two
                    // adjacent filled cells.
                    if (width == 1 && height == 1)
                        continue;

                    // The label is the top-left cell of the bounding box, used only if it holds a
                    // string. That cell need not belong to the group itself.
                    ExcelCell labelCell = ws.Cells[firstRow + minRow, firstCol + minCol];
                    string label = labelCell.ValueType == CellValueType.String
                        ? (labelCell.Value?.ToString() ?? string.Empty)
                        : string.Empty;

                    string addr = CellRange.RowColumnToPosition(firstRow + minRow, firstCol + minCol)
                        + ":" + CellRange.RowColumnToPosition(firstRow + maxRow, firstCol + maxCol);

                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [ExcelDataRegion] {addr} ({width}x{height}) label=\"{label}\"");

                    // Both scans cover the whole bounding rectangle, not just the group's cells.
                    // Masked or unfilled cells inside the box are read too.
                    List<ExcelDataField> fields = this.DetectLabelValueFields(ws, firstRow + minRow, firstRow + maxRow, firstCol + minCol, firstCol + maxCol);
                    List<ExcelFormulaCell> formulas = this.DetectRegionFormulas(ws, firstRow + minRow, firstRow + maxRow, firstCol + minCol, firstCol + maxCol);

                    // When a region has both fields and formulas, a formula sitting at a field's
                    // value cell is removed from the list. The field already carries that formula.
                    // If either list is empty, nothing is removed.
                    if (fields.Count > 0 && formulas.Count > 0)
                    {
                        HashSet<string> fieldAddresses = new HashSet<string>();
                        foreach (ExcelDataField f in fields)
                            fieldAddresses.Add(f.ValueAddress);

                        List<ExcelFormulaCell> orphanedFormulas = new List<ExcelFormulaCell>();
                        foreach (ExcelFormulaCell f in formulas)
                        {
                            if (!fieldAddresses.Contains(f.Address))
                                orphanedFormulas.Add(f);
                        }

                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [Formulas] {formulas.Count - orphanedFormulas.Count} formula(s) moved to fields, {orphanedFormulas.Count} remaining");
                        formulas = orphanedFormulas;
                    }

                    // Type inference runs after the formula list is reduced. It reads both the
                    // field formulas and the remaining region formulas, so every formula in the
                    // region is considered exactly once.
                    this.InferEmptyFieldTypes(fields, formulas);

                    regions.Add(new ExcelDataRegion
                    {
                        Address = addr,
                        RowCount = width,
                        ColumnCount = height,
                        Label = label,
                        Fields = fields,
                        FormulaCells = formulas
                    });
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [DataRegions] Total: {regions.Count}");

            return regions;
        }

        /// <summary>
        /// Rectangles narrower than two columns yield no fields. A two-column rectangle is judged
        /// as a whole with a 70% text-label threshold. Wider rectangles are scanned pair by pair
        /// for runs.
        /// </summary>
        private List<ExcelDataField> DetectLabelValueFields(
            ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            List<ExcelDataField> fields = new List<ExcelDataField>();
            int totalCols = lastCol - firstCol + 1;

            if (totalCols < 2)
                return fields;

            if (totalCols == 2)
                return this.DetectLabelValuePair(ws, firstRow, lastRow, firstCol, firstCol + 1, 0.7);

            // Every adjacent column pair is tried in turn. For example, columns A to C give pairs
            // A-B and B-C, so one column can act as a value in one pair and a label in the next.
            for (int pairStart = firstCol; pairStart < lastCol; pairStart++)
            {
                int labelCol = pairStart;
                int valueCol = pairStart + 1;

                List<ExcelDataField> pairFields = this.DetectLabelValueRunsInPair(ws, firstRow, lastRow, labelCol, valueCol);
                fields.AddRange(pairFields);
            }

            return fields;
        }

        private List<ExcelDataField> DetectLabelValuePair(
            ExcelWorksheet ws, int firstRow, int lastRow, int labelCol, int valueCol, double threshold)
        {
            List<ExcelDataField> fields = new List<ExcelDataField>();
            int totalRows = lastRow - firstRow + 1;
            int labelRows = 0;

            for (int r = firstRow; r <= lastRow; r++)
            {
                if (ws.Cells[r, labelCol].ValueType == CellValueType.String)
                    labelRows++;
            }

            // At least 70% of the rows must have a text label. For example, 10 rows need 7 string
            // label cells; with 6 the pair is rejected and no fields are returned.
            if (labelRows < totalRows * threshold)
            {
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [LabelValue] Cols {this.ColumnIndexToLetter(labelCol)}-{this.ColumnIndexToLetter(valueCol)}: only {labelRows}/{totalRows} label cells are text");
                return fields;
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [LabelValue] Cols {this.ColumnIndexToLetter(labelCol)}-{this.ColumnIndexToLetter(valueCol)}: detected label-value pattern ({totalRows} rows)");

            // Once the pair is accepted, every row becomes a field except rows where both cells
            // are null, including rows whose label is not text.
            for (int r = firstRow; r <= lastRow; r++)
            {
                ExcelDataField field = this.BuildField(ws, r, labelCol, valueCol);
                if (field != null)
                    fields.Add(field);
            }

            return fields;
        }

        /// <summary>
        /// Collects fields only from runs of two or more consecutive rows. In each such row the
        /// label cell must be a string and the value cell must be non-null. Isolated single pairs
        /// are ignored.
        /// </summary>
        private List<ExcelDataField> DetectLabelValueRunsInPair(
            ExcelWorksheet ws, int firstRow, int lastRow, int labelCol, int valueCol)
        {
            List<ExcelDataField> fields = new List<ExcelDataField>();
            int runStart = -1;

            // The loop runs one row past lastRow, where hasPair is always false. This flushes a
            // run that reaches the last row; without it, that run would never be emitted.
            for (int r = firstRow; r <= lastRow + 1; r++)
            {
                bool hasPair = false;
                if (r <= lastRow)
                {
                    ExcelCell labelCell = ws.Cells[r, labelCol];
                    ExcelCell valueCell = ws.Cells[r, valueCol];
                    hasPair = labelCell.ValueType == CellValueType.String
                        && valueCell.ValueType != CellValueType.Null;
                }

                if (hasPair)
                {
                    if (runStart < 0)
                        runStart = r;
                }
                else if (runStart >= 0)
                {
                    int runEnd = r - 1;
                    int runLength = runEnd - runStart + 1;

                    // For example, pairs on rows 3 to 5 followed by a row without one give a run
                    // of length 3, and three fields are emitted. A lone pair has length 1 and is
                    // dropped.
                    if (runLength >= 2)
                    {
                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [LabelValue] Cols {this.ColumnIndexToLetter(labelCol)}-{this.ColumnIndexToLetter(valueCol)}, rows {runStart + 1}-{runEnd + 1}: {runLength} field(s)");

                        for (int r2 = runStart; r2 <= runEnd; r2++)
                        {
                            ExcelDataField field = this.BuildField(ws, r2, labelCol, valueCol);
                            if (field != null)
                                fields.Add(field);
                        }
                    }

                    runStart = -1;
                }
            }

            return fields;
        }

        /// <summary>
        /// Returns null only when both cells are null. The label is whatever the label cell's value
        /// prints as, even if it is not a string.
        /// </summary>
        private ExcelDataField BuildField(ExcelWorksheet ws, int row, int labelCol, int valueCol)
        {
            ExcelCell labelCell = ws.Cells[row, labelCol];
            ExcelCell valueCell = ws.Cells[row, valueCol];

            if (labelCell.ValueType == CellValueType.Null && valueCell.ValueType == CellValueType.Null)
                return null;

            string label = labelCell.Value?.ToString() ?? string.Empty;
            string valueAddress = CellRange.RowColumnToPosition(row, valueCol);
            // An empty formula string is stored as null. Later steps can then test Formula != null
            // to know the value cell is calculated.
            string formula = string.IsNullOrEmpty(valueCell.Formula) ? null : valueCell.Formula;

            string valueType;
            // This maps the value cell's type to the strings that InferEmptyFieldTypes later
            // checks. Int and Double both become "numeric", Null becomes "empty", and any other
            // type becomes "text".
            switch (valueCell.ValueType)
            {
                case CellValueType.String: valueType = "text"; break;
                case CellValueType.Int: case CellValueType.Double: valueType = "numeric"; break;
                case CellValueType.DateTime: valueType = "date"; break;
                case CellValueType.Boolean: valueType = "boolean"; break;
                case CellValueType.Null: valueType = "empty"; break;
                default: valueType = "text"; break;
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"      [Field] \"{label}\" => {valueAddress} ({valueType}){(formula != null ? " formula=" + formula : "")}");

            return new ExcelDataField
            {
                Label = label,
                ValueAddress = valueAddress,
                ValueType = valueType,
                Formula = formula
            };
        }

        /// <summary>
        /// Upgrades field types to "numeric" in two passes. First, text fields whose own formula
        /// looks arithmetic are upgraded. Then empty fields are upgraded when some formula in the
        /// region uses their address in a numeric way.
        /// </summary>
        private void InferEmptyFieldTypes(List<ExcelDataField> fields, List<ExcelFormulaCell> formulaCells)
        {
            foreach (ExcelDataField field in fields)
            {
                if (field.ValueType == "text" && field.Formula != null && FormulaHasNumericIntent(field.Formula))
                {
                    field.ValueType = "numeric";
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "      [Infer] " + field.ValueAddress + " inferred as numeric from own formula: " + field.Formula);
                }
            }

            // Keys are value addresses compared without regard to case. A repeated address keeps
            // the last field seen.
            Dictionary<string, ExcelDataField> emptyFields = new Dictionary<string, ExcelDataField>(StringComparer.OrdinalIgnoreCase);

            foreach (ExcelDataField field in fields)
            {
                if (field.ValueType == "empty")
                    emptyFields[field.ValueAddress] = field;
            }

            if (emptyFields.Count == 0)
                return;

            // The second pass draws on both sources: formulas stored on fields and formulas left
            // in the region's remaining formula list.
            List<string> allFormulas = new List<string>();
            foreach (ExcelDataField f in fields)
            {
                if (f.Formula != null) allFormulas.Add(f.Formula);
            }
            foreach (ExcelFormulaCell f in formulaCells)
                allFormulas.Add(f.Formula);

            foreach (string formula in allFormulas)
            {
                foreach (KeyValuePair<string, ExcelDataField> kvp in emptyFields)
                {
                    string addr = kvp.Key;
                    ExcelDataField field = kvp.Value;
                    // This skips fields already upgraded by an earlier formula, so each field is
                    // upgraded and logged at most once.
                    if (field.ValueType != "empty") continue;

                    int idx = formula.IndexOf(addr, StringComparison.OrdinalIgnoreCase);
                    if (idx < 0) continue;

                    // Only the first occurrence of the address is checked. The characters around
                    // it must not be letters or digits. For example, B3 found inside AB3 fails,
                    // because A comes before it.
                    bool hasBoundaryBefore = idx == 0 || !char.IsLetterOrDigit(formula[idx - 1]);
                    int afterIdx = idx + addr.Length;
                    bool hasBoundaryAfter = afterIdx >= formula.Length || !char.IsLetterOrDigit(formula[afterIdx]);

                    // For example, with the formula =B3*C3 and the empty field B3, the boundaries
                    // pass and IsNumericContext sees the '*' right after it, so B3 becomes
                    // numeric.
                    if (hasBoundaryBefore && hasBoundaryAfter && this.IsNumericContext(formula, addr))
                    {
                        field.ValueType = "numeric";
                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "      [Infer] " + addr + " inferred as numeric from formula: " + formula);
                    }
                }
            }
        }

        /// <summary>
        /// Reports numeric intent when a '*' or '/' appears outside double-quoted text, or when any
        /// listed function name with its opening parenthesis appears anywhere, quoted or not, in
        /// any letter case.
        /// </summary>
        private bool FormulaHasNumericIntent(string formula)
        {
            string upper = formula.ToUpperInvariant();

            bool inString = false;
            for (int i = 0; i < formula.Length; i++)
            {
                // Each double quote flips the in-string flag. An operator inside a literal such as
                // "a/b" therefore does not count.
                if (formula[i] == '"') inString = !inString;
                else if (!inString && (formula[i] == '*' || formula[i] == '/'))
                    return true;
            }

            string[] numericFunctions = new[] { "SUM(", "SUBTOTAL(", "AVERAGE(", "MIN(", "MAX(",
                "COUNT(", "ROUND(", "ROUNDUP(", "ROUNDDOWN(", "ABS(", "INT(", "MOD(",
                "POWER(", "PRODUCT(" };

            foreach (string func in numericFunctions)
            {
                if (upper.Contains(func))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the first occurrence of addr has an arithmetic operator right before or after
        /// it. Also true when addr appears anywhere after the opening parenthesis of a listed
        /// function. Unlike FormulaHasNumericIntent, '+' and '-' count here.
        /// </summary>
        private bool IsNumericContext(string formula, string addr)
        {
            int idx = formula.IndexOf(addr, StringComparison.OrdinalIgnoreCase);
            if (idx < 0) return false;

            int afterIdx = idx + addr.Length;

            if (idx > 0)
            {
                char before = formula[idx - 1];
                if (before == '*' || before == '/' || before == '+' || before == '-')
                    return true;
            }

            if (afterIdx < formula.Length)
            {
                char after = formula[afterIdx];
                if (after == '*' || after == '/' || after == '+' || after == '-')
                    return true;
            }

            // For example, =SUM(B2:B9) with addr B2: the characters around it are '(' and ':', so
            // the operator test fails. But SUM( sits at index 1, and B2 is found from index 5 on,
            // so the result is true.
            string upper = formula.ToUpperInvariant();
            string[] numericFunctions = new[] { "SUM(", "SUBTOTAL(", "AVERAGE(", "MIN(", "MAX(",
                "COUNT(", "ROUND(", "ROUNDUP(", "ROUNDDOWN(", "ABS(", "INT(", "MOD(",
                "POWER(", "PRODUCT(" };

            foreach (string func in numericFunctions)
            {
                int funcIdx = upper.IndexOf(func, StringComparison.Ordinal);
                if (funcIdx < 0) continue;

                int argStart = funcIdx + func.Length;
                // The search runs from the argument start to the end of the formula, so an address
                // after the function's closing parenthesis also counts.
                int found = upper.IndexOf(addr.ToUpperInvariant(), argStart, StringComparison.Ordinal);
                if (found >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lists every cell in the inclusive rectangle that has a non-empty formula, row by row.
        /// Each entry pairs the cell name with the formula text.
        /// </summary>
        private List<ExcelFormulaCell> DetectRegionFormulas(
            ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            List<ExcelFormulaCell> formulas = new List<ExcelFormulaCell>();

            for (int r = firstRow; r <= lastRow; r++)
            {
                for (int c = firstCol; c <= lastCol; c++)
                {
                    ExcelCell cell = ws.Cells[r, c];
                    if (!string.IsNullOrEmpty(cell.Formula))
                    {
                        string addr = CellRange.RowColumnToPosition(r, c);
                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "    [Formula] " + addr + " = " + cell.Formula);
                        formulas.Add(new ExcelFormulaCell
                        {
                            Address = addr,
                            Formula = cell.Formula
                        });
                    }
                }
            }

            if (formulas.Count > 0)
            {
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [Formulas] {formulas.Count} formula cell(s) in region");
            }

            return formulas;
        }

        /// <summary>
        /// Returns the first row among the top ten of the used range whose non-blank cells are all
        /// strings, with at least two such strings (one when there is a single column). Returns -1
        /// when no row qualifies.
        /// </summary>
        private int DetectHeaderRow(ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int colCount)
        {
            // The scan covers at most ten rows and never goes past lastRow. For example, firstRow
            // 0 and lastRow 4 limits it to rows 0 to 4.
            int scanLimit = Math.Min(firstRow + 9, lastRow);
            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [HeaderScan] Scanning rows {firstRow}-{scanLimit} for header");

            for (int r = firstRow; r <= scanLimit; r++)
            {
                int nonEmptyTextCount = 0;
                bool allText = true;

                for (int c = firstCol; c < firstCol + colCount; c++)
                {
                    ExcelCell cell = ws.Cells[r, c];
                    if (cell.ValueType != CellValueType.Null)
                    {
                        // Cells whose printed value is blank or whitespace neither count as text
                        // nor disqualify the row.
                        string text = cell.Value?.ToString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            if (cell.ValueType == CellValueType.String)
                                nonEmptyTextCount++;
                            else
                            {
                                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [HeaderScan] Row {r}, Col {c}: type={cell.ValueType}, value={cell.Value} -- not text, row disqualified");
                                allText = false;
                            }
                        }
                    }
                }

                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [HeaderScan] Row {r}: allText={allText}, nonEmptyTextCount={nonEmptyTextCount}, threshold={Math.Min(2, colCount)}");

                if (allText && nonEmptyTextCount >= Math.Min(2, colCount))
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [HeaderScan] Header found at row {r}");
                    return r;
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [HeaderScan] No header row found");
            return -1;
        }

        /// <summary>
        /// Produces one column per used column. Index is 1-based within the used range, while
        /// Letter is the sheet's real column letter. For example, with firstCol 2 the first entry
        /// has Index 1 and Letter C.
        /// </summary>
        private List<ExcelColumn> BuildColumns(
            ExcelWorksheet ws, int headerRowIndex, int firstRow, int lastRow, int firstCol, int usedColCount)
        {
            List<ExcelColumn> columns = new List<ExcelColumn>();

            for (int i = 0; i < usedColCount; i++)
            {
                int colIndex = firstCol + i;
                string headingName = string.Empty;

                if (headerRowIndex >= 0)
                {
                    ExcelCell headerCell = ws.Cells[headerRowIndex, colIndex];
                    // Without a header, every heading is empty. With one, the heading is the
                    // header cell's value as printed, whatever its type.
                    headingName = headerCell.Value?.ToString() ?? string.Empty;
                }

                ColumnDataType dataType = this.InferColumnDataType(ws, headerRowIndex, firstRow, lastRow, colIndex);

                columns.Add(new ExcelColumn
                {
                    Index = i + 1,
                    Letter = this.ColumnIndexToLetter(colIndex),
                    HeadingName = headingName,
                    DataType = dataType
                });

                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [ExcelColumn] {this.ColumnIndexToLetter(colIndex)} (idx {i + 1}): heading=\"{headingName}\", type={dataType}");
            }

            return columns;
        }

        /// <summary>
        /// Copies allowed-value lists from list validations onto columns whose letter lies inside a
        /// validation's column span. Row spans are ignored, so a validation on any rows of a column
        /// applies to the whole column.
        /// </summary>
        private void ApplyListValidations(List<ExcelColumn> columns, List<ExcelCellValidation> validations)
        {
            if (validations == null || validations.Count == 0)
                return;

            Dictionary<string, List<string>> listByColumnLetter = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (ExcelCellValidation v in validations)
            {
                // Only validations of type "list" that have resolved values are used. Other types,
                // and lists whose values could not be read, leave columns unchanged.
                if (v.ValidationType != "list" || v.AllowedValues == null || v.AllowedValues.Count == 0)
                    continue;

                // A single-cell address has no second part, so the span is just that one column.
                string[] parts = v.Address.Split(':');
                CellRange.PositionToRowColumn(parts[0], out _, out int colStart);
                int colEnd = colStart;
                if (parts.Length > 1)
                    CellRange.PositionToRowColumn(parts[1], out _, out colEnd);

                for (int c = colStart; c <= colEnd; c++)
                {
                    string letter = this.ColumnIndexToLetter(c);
                    // When several list validations cover the same column, the first one in the
                    // validation list wins. The list object itself is assigned, so columns sharing
                    // a validation share the same list.
                    if (!listByColumnLetter.ContainsKey(letter))
                        listByColumnLetter[letter] = v.AllowedValues;
                }
            }

            if (listByColumnLetter.Count == 0)
                return;

            foreach (ExcelColumn col in columns)
            {
                if (listByColumnLetter.TryGetValue(col.Letter, out List<string> values))
                {
                    col.AllowedValues = values;
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [ExcelColumn] {col.Letter}: applied list validation ({values.Count} values)");
                }
            }
        }

        /// <summary>
        /// Samples up to 20 rows below the header, or from firstRow when there is no header. A
        /// single non-empty type is returned as is. With several types, one covering at least 80%
        /// of non-empty cells wins; otherwise the result is Mixed.
        /// </summary>
        private ColumnDataType InferColumnDataType(ExcelWorksheet ws, int headerRowIndex, int firstRow, int lastRow, int colIndex)
        {
            int dataStart = headerRowIndex >= 0 ? headerRowIndex + 1 : firstRow;
            // For example, header at 4 and lastRow 100 scans rows 5 to 24. If the header is the
            // last row, the limit is 0 and the column is Empty.
            int scanLimit = Math.Min(20, lastRow - dataStart + 1);

            if (scanLimit <= 0)
                return ColumnDataType.Empty;

            Dictionary<ColumnDataType, int> typeCounts = new Dictionary<ColumnDataType, int>();
            int emptyCount = 0;

            for (int r = dataStart; r < dataStart + scanLimit && r <= lastRow; r++)
            {
                ExcelCell cell = ws.Cells[r, colIndex];
                if (cell.ValueType == CellValueType.Null)
                {
                    emptyCount++;
                    continue;
                }

                ColumnDataType cellType = this.ClassifyCellValue(cell);
                typeCounts.TryGetValue(cellType, out int count);
                typeCounts[cellType] = count + 1;
            }

            // Empty is returned when every sampled cell is null.
            if (typeCounts.Count == 0)
                return ColumnDataType.Empty;

            if (typeCounts.Count > 1)
            {
                // For example, 20 sampled rows with 2 empty, 15 Numeric and 3 Text: 18 non-empty,
                // and 15 is at least 14.4, so the column is Numeric. With 14 Numeric and 4 Text it
                // would be Mixed.
                int nonEmptyCount = scanLimit - emptyCount;
                foreach (KeyValuePair<ColumnDataType, int> kpv in typeCounts)
                {
                    if (kpv.Value >= nonEmptyCount * 0.8)
                        return kpv.Key;
                }
                return ColumnDataType.Mixed;
            }

            return typeCounts.First().Key;
        }

        /// <summary>
        /// Numeric cells are refined by their number format: "@" means Text, a currency symbol or
        /// the word currency means Currency, and date or time tokens mean Date; anything else is
        /// Numeric. Types not listed fall back to Text.
        /// </summary>
        private ColumnDataType ClassifyCellValue(ExcelCell cell)
        {
            switch (cell.ValueType)
            {
                case CellValueType.Boolean: return ColumnDataType.Boolean;
                case CellValueType.DateTime: return ColumnDataType.Date;
                case CellValueType.String: return ColumnDataType.Text;
                case CellValueType.Int: case CellValueType.Double:
                    string numFormat = cell.Style.NumberFormat;
                    if (!string.IsNullOrEmpty(numFormat))
                    {
                        if (numFormat == "@")
                            return ColumnDataType.Text;

                        string fmtLower = numFormat.ToLowerInvariant();
                        // This test runs on the raw format, before anything is stripped. A
                        // currency symbol inside a bracketed section therefore still counts.
                        if (fmtLower.Contains("$") || fmtLower.Contains("£") || fmtLower.Contains("€") || fmtLower.Contains("¥") || fmtLower.Contains("currency"))
                            return ColumnDataType.Currency;
                        // Bracketed sections and quoted literals are removed before the date test.
                        // For example, 0 "days" becomes "0 ", which stays Numeric, although the
                        // quoted text contains a d.
                        string dateFmt = Regex.Replace(fmtLower, @"\[[^\]]*\]|""[^""]*""", string.Empty);
                        // Any remaining d, or an m/, /y, yyyy or h: token, marks the format as a
                        // date. For example, dd/mm/yyyy qualifies, while #,##0.00 does not.
                        if (dateFmt.Contains("d") || dateFmt.Contains("m/") || dateFmt.Contains("/y") || dateFmt.Contains("yyyy") || dateFmt.Contains("h:"))
                            return ColumnDataType.Date;
                    }

                    return ColumnDataType.Numeric;
                default: return ColumnDataType.Text;
            }
        }

        /// <summary>
        /// Lists the sheet's named ranges by name and range text, skipping _xlnm. names. A name
        /// whose range cannot be read is logged and left out, and the rest are still listed.
        /// </summary>
        private List<ExcelNamedRange> BuildNamedRanges(ExcelWorksheet ws)
        {
            List<ExcelNamedRange> ranges = new List<ExcelNamedRange>();

            foreach (NamedRange nr in ws.NamedRanges)
            {
                if (nr.Name.StartsWith("_xlnm.", StringComparison.OrdinalIgnoreCase))
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [ExcelNamedRange] Skipped built-in: " + nr.Name);
                    continue;
                }

                try
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [ExcelNamedRange] {nr.Name} => {nr.Range}");
                    ranges.Add(new ExcelNamedRange
                    {
                        Name = nr.Name,
                        Address = nr.Range.ToString()
                    });
                }
                catch (Exception ex)
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [ExcelNamedRange] Skipped " + nr.Name + ": " + ex.Message);
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [NamedRanges] Total: {ranges.Count}");

            return ranges;
        }

        /// <summary>
        /// Builds one entry per sheet table with its address, data row count, empty data rows and
        /// typed columns. The shared validation list is passed down so table columns get the same
        /// list values as sheet columns.
        /// </summary>
        private List<ExcelTable> BuildTables(ExcelWorksheet ws, List<ExcelCellValidation> validations)
        {
            List<ExcelTable> tables = new List<ExcelTable>();

            foreach (global::GemBox.Spreadsheet.Tables.Table t in ws.Tables)
            {
                string tableAddress;

                // With a totals row, the address is rebuilt from the table's top-left header cell
                // to the data range's bottom-right cell. The totals row is excluded, and
                // downstream masking and addressing see only header and data.
                if (t.HasTotalsRow)
                {
                    CellRange headerRange = t.Range;
                    CellRange dataRange = t.DataRange;

                    string startCell = $"{this.ColumnIndexToLetter(headerRange.FirstColumnIndex)}{headerRange.FirstRowIndex + 1}";
                    string endCell = $"{this.ColumnIndexToLetter(dataRange.LastColumnIndex)}{dataRange.LastRowIndex + 1}";
                    tableAddress = startCell + ":" + endCell;

                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Table] {t.Name} => {t.Range} (totals row excluded, effective={tableAddress})");
                }
                else
                {
                    tableAddress = t.Range.ToString();
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [Table] " + t.Name + " => " + tableAddress);
                }

                List<ExcelColumn> columns = this.BuildTableColumns(ws, t, validations);

                // The count covers the data range only, so header and totals rows are never
                // included.
                int dataRowCount = t.DataRange.LastRowIndex - t.DataRange.FirstRowIndex + 1;
                List<int> emptyDataRows = this.FindEmptyTableDataRows(ws, t);

                tables.Add(new ExcelTable
                {
                    Name = t.Name,
                    Address = tableAddress,
                    DataRowCount = dataRowCount,
                    EmptyDataRows = emptyDataRows,
                    Columns = columns
                });

                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Table] {t.Name}: {dataRowCount} data rows, {emptyDataRows.Count} empty");
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [Tables] Total: {tables.Count}");

            return tables;
        }

        /// <summary>
        /// Returns 1-based row numbers of data rows in which no cell holds a literal value. A cell
        /// with a formula does not stop its row from being listed, so rows made only of calculated
        /// cells and blanks appear here.
        /// </summary>
        private List<int> FindEmptyTableDataRows(ExcelWorksheet ws, global::GemBox.Spreadsheet.Tables.Table table)
        {
            List<int> emptyRows = new List<int>();
            CellRange dataRange = table.DataRange;

            int firstRow = dataRange.FirstRowIndex;
            int lastRow = dataRange.LastRowIndex;
            int firstCol = dataRange.FirstColumnIndex;
            int lastCol = dataRange.LastColumnIndex;

            for (int r = firstRow; r <= lastRow; r++)
            {
                bool hasContent = true;

                for (int c = firstCol; c <= lastCol; c++)
                {
                    ExcelCell cell = ws.Cells[r, c];
                    if (string.IsNullOrEmpty(cell.Formula) && cell.Value != null)
                    {
                        hasContent = false;
                        break;
                    }
                }

                if (hasContent)
                    emptyRows.Add(r + 1);
            }

            return emptyRows;
        }

        /// <summary>
        /// Types each table column from the rows below the table's first row. It keeps the first
        /// data row's formula as the column formula, then lets formula references upgrade other
        /// columns' types before list validations are attached.
        /// </summary>
        private List<ExcelColumn> BuildTableColumns(ExcelWorksheet ws, global::GemBox.Spreadsheet.Tables.Table table,
            List<ExcelCellValidation> validations)
        {
            List<ExcelColumn> columns = new List<ExcelColumn>();
            CellRange tableRange = table.Range;
            CellRange dataRange = table.DataRange;

            int tableStartRow = tableRange.FirstRowIndex;
            int dataStartRow = dataRange.FirstRowIndex;
            int dataEndRow = dataRange.LastRowIndex;

            for (int i = 0; i < table.Columns.Count; i++)
            {
                int colIndex = tableRange.FirstColumnIndex + i;
                string headingName = table.Columns[i].Name ?? string.Empty;

                // The table's first row is passed as the header index, so sampling starts at the
                // first data row. The data range's last row is the limit, so a totals row is never
                // sampled.
                ColumnDataType dataType = this.InferColumnDataType(ws, tableStartRow, dataStartRow, dataEndRow, colIndex);

                string formula = null;
                ExcelCell firstDataCell = ws.Cells[dataStartRow, colIndex];
                if (!string.IsNullOrEmpty(firstDataCell.Formula))
                {
                    formula = firstDataCell.Formula;

                    // A calculated column whose sampled values came out Mixed is treated as
                    // Numeric when its formula looks arithmetic.
                    if (dataType == ColumnDataType.Mixed && this.FormulaHasNumericIntent(formula))
                    {
                        dataType = ColumnDataType.Numeric;
                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "    [TableCol] " + this.ColumnIndexToLetter(colIndex) + ": type upgraded Mixed->Numeric via formula");
                    }
                }

                columns.Add(new ExcelColumn
                {
                    Index = i + 1,
                    Letter = this.ColumnIndexToLetter(colIndex),
                    HeadingName = headingName,
                    DataType = dataType,
                    Formula = formula
                });

                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [TableCol] {this.ColumnIndexToLetter(colIndex)} (idx {i + 1}): heading=\"{headingName}\", type={dataType}{(formula != null ? ", formula=" + formula : "")}");
            }

            // Type upgrades must happen only after every column exists, because a formula in one
            // column can change the type of a column listed before or after it.
            this.InferTableColumnTypes(columns, table.Name);
            this.ApplyListValidations(columns, validations);

            return columns;
        }

        /// <summary>
        /// For each column whose formula looks arithmetic, Mixed or Empty columns referenced by it
        /// become Numeric. References are matched as TableName[[#This Row],[Heading]] by heading,
        /// or as plain cell references by column letter in a numeric context.
        /// </summary>
        private void InferTableColumnTypes(List<ExcelColumn> columns, string tableName)
        {
            // Headings are matched without regard to case. Empty headings are not indexed, and
            // with duplicate headings the last column wins.
            Dictionary<string, ExcelColumn> byHeading = new Dictionary<string, ExcelColumn>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, ExcelColumn> byLetter = new Dictionary<string, ExcelColumn>(StringComparer.OrdinalIgnoreCase);

            foreach (ExcelColumn col in columns)
            {
                if (!string.IsNullOrEmpty(col.HeadingName))
                    byHeading[col.HeadingName] = col;
                byLetter[col.Letter] = col;
            }

            foreach (ExcelColumn col in columns)
            {
                if (col.Formula == null) continue;

                string colFormula = col.Formula;
                bool hasNumericIntent = this.FormulaHasNumericIntent(colFormula);
                if (!hasNumericIntent) continue;

                // For example, for a table named Sales and the formula =Sales[[#This
                // Row],[Qty]]*2, the text between this prefix and the next ]] is Qty, which is
                // looked up by heading.
                string tableRef = tableName + "[[#This Row],[";
                int searchFrom = 0;
                while (true)
                {
                    int tableRefIdx = colFormula.IndexOf(tableRef, searchFrom, StringComparison.OrdinalIgnoreCase);
                    if (tableRefIdx < 0) break;

                    int nameStart = tableRefIdx + tableRef.Length;
                    int nameEnd = colFormula.IndexOf("]]", nameStart, StringComparison.Ordinal);
                    if (nameEnd < 0) break;

                    string referencedHeading = colFormula.Substring(nameStart, nameEnd - nameStart);
                    if (byHeading.TryGetValue(referencedHeading, out ExcelColumn refCol))
                    {
                        if (refCol.DataType == ColumnDataType.Mixed || refCol.DataType == ColumnDataType.Empty)
                        {
                            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [TableCol] {refCol.Letter} ({refCol.HeadingName}): type upgraded {refCol.DataType}->Numeric via reference in {col.HeadingName} formula");
                            refCol.DataType = ColumnDataType.Numeric;
                        }
                    }

                    // The search resumes after the closing brackets, so each structured reference
                    // in the formula is examined once.
                    searchFrom = nameEnd + 2;
                }

                // Plain references are checked against every column, including the formula column
                // itself, but only Mixed or Empty columns can be upgraded.
                foreach (KeyValuePair<string, ExcelColumn> kvp in byLetter)
                {
                    ExcelColumn refCol = kvp.Value;
                    if (refCol.DataType != ColumnDataType.Mixed && refCol.DataType != ColumnDataType.Empty) continue;

                    string cellRef = this.FindColumnReference(colFormula, kvp.Key);
                    if (cellRef != null && this.IsNumericContext(colFormula, cellRef))
                    {
                        this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"    [TableCol] {refCol.Letter} ({refCol.HeadingName}): type upgraded {refCol.DataType}->Numeric via cell reference in {col.HeadingName} formula");
                        refCol.DataType = ColumnDataType.Numeric;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first column letter in the formula, optionally followed by '$', then at
        /// least one digit, with no letter or digit on either side; returns null when there is
        /// none. For example, letter C in =$C$5*2 gives C$5.
        /// </summary>
        private string FindColumnReference(string formula, string letter)
        {
            int idx = formula.IndexOf(letter, StringComparison.OrdinalIgnoreCase);
            while (idx >= 0)
            {
                int end = idx + letter.Length;
                if (end < formula.Length && formula[end] == '$') end++;
                int digitStart = end;
                while (end < formula.Length && char.IsDigit(formula[end])) end++;

                // A leading '$' is not a letter or digit, so $C$5 passes the boundary test, but
                // the returned text starts at the letter.
                bool boundaryBefore = idx == 0 || !char.IsLetterOrDigit(formula[idx - 1]);
                bool boundaryAfter = end >= formula.Length || !char.IsLetterOrDigit(formula[end]);
                if (end > digitStart && boundaryBefore && boundaryAfter)
                    return formula.Substring(idx, end - idx);

                // On a failed match the search resumes one character later. For example, the C
                // inside CC7 is rejected before the standalone one is found.
                idx = formula.IndexOf(letter, idx + 1, StringComparison.OrdinalIgnoreCase);
            }
            return null;
        }

        /// <summary>
        /// Collects each merge that spans more than one cell, once. Every cell of a merge reports
        /// the same range, so its address text is used to remove duplicates.
        /// </summary>
        private List<ExcelMergedRegion> BuildMergedRegions(ExcelWorksheet ws)
        {
            List<ExcelMergedRegion> regions = new List<ExcelMergedRegion>();
            HashSet<string> processed = new HashSet<string>();

            CellRange usedRange = ws.GetUsedCellRange(true);
            if (usedRange == null)
                return regions;

            CellRangeEnumerator enumerator = usedRange.GetReadEnumerator();
            while (enumerator.MoveNext())
            {
                ExcelCell cell = enumerator.Current;
                CellRange merged = cell.MergedRange;

                if (merged == null || (merged.Width * merged.Height) <= 1)
                    continue;

                string addr = merged.ToString();
                if (processed.Add(addr))
                {
                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [ExcelMergedRegion] " + addr);
                    regions.Add(new ExcelMergedRegion { Address = addr });
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [MergedRegions] Total: {regions.Count}");

            return regions;
        }

        /// <summary>
        /// Converts a 0-based index to a bijective base-26 letter name. For example, index 27
        /// starts with i = 28: (28 - 1) % 26 = 1 gives B, then i = 1 gives A, so the result is AB.
        /// </summary>
        private string ColumnIndexToLetter(int colIndex)
        {
            string letter = string.Empty;

            for (int i = colIndex + 1; i > 0; i = (i - 1) / 26)
            {
                int mod = (i - 1) % 26;
                char c = (char)('A' + mod);
                letter = c + letter;
            }

            return letter;
        }

        /// <summary>
        /// Creates one entry per cell range of each validation, skipping validations of type
        /// AnyValue. List validations resolve their allowed values and drop their formulas; other
        /// types keep Formula1 and Formula2 and have no allowed values.
        /// </summary>
        private List<ExcelCellValidation> BuildDataValidations(ExcelWorksheet ws)
        {
            List<ExcelCellValidation> validations = new List<ExcelCellValidation>();

            foreach (DataValidation dv in ws.DataValidations)
            {
                if (dv.Type == DataValidationType.AnyValue)
                    continue;

                string validationType;

                switch (dv.Type)
                {
                    case DataValidationType.List: validationType = "list"; break;
                    case DataValidationType.WholeNumber: validationType = "wholeNumber"; break;
                    case DataValidationType.Decimal: validationType = "decimal"; break;
                    case DataValidationType.Date: validationType = "date"; break;
                    case DataValidationType.Time: validationType = "time"; break;
                    case DataValidationType.TextLength: validationType = "textLength"; break;
                    case DataValidationType.Custom: validationType = "custom"; break;
                    default: validationType = "none"; break;
                }

                foreach (CellRange range in dv.CellRanges)
                {
                    string addr = range.ToString();
                    List<string> allowedValues = null;

                    if (dv.Type == DataValidationType.List)
                    {
                        try
                        {
                            // List values are resolved relative to the range's top-left cell. A
                            // failure is logged and leaves AllowedValues null, which
                            // ApplyListValidations then ignores.
                            ExcelCell cell = ws.Cells[range.FirstRowIndex, range.FirstColumnIndex];
                            IList<string> values = dv.GetListValues(cell);
                            if (values != null && values.Count > 0)
                            {
                                allowedValues = new List<string>(values);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, "  [DataValidation] Could not resolve list values for " + addr + ": " + ex.Message);
                        }
                    }

                    string formula1 = dv.Formula1?.ToString();
                    string formula2 = dv.Formula2?.ToString();

                    // Empty formula text is stored as null, so consumers only have to test for
                    // null.
                    if (string.IsNullOrEmpty(formula1)) formula1 = null;
                    if (string.IsNullOrEmpty(formula2)) formula2 = null;

                    this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [DataValidation] {addr}: type={validationType}{(allowedValues != null ? " values=[" + string.Join(",", allowedValues) + "]" : "")}{(formula1 != null ? " f1=" + formula1 : "")}{(formula2 != null ? " f2=" + formula2 : "")}");

                    validations.Add(new ExcelCellValidation
                    {
                        Address = addr,
                        ValidationType = validationType,
                        AllowedValues = allowedValues,
                        Formula1 = dv.Type == DataValidationType.List ? null : formula1,
                        Formula2 = dv.Type == DataValidationType.List ? null : formula2
                    });
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [DataValidations] Total: {validations.Count}");

            return validations;
        }

        /// <summary>
        /// Lists the cell names of unlocked cells within the used range. A null range returns an
        /// empty list, which is what an empty protected sheet receives.
        /// </summary>
        private List<string> BuildUnlockedCells(ExcelWorksheet ws, CellRange usedRange)
        {
            List<string> unlocked = new List<string>();

            if (usedRange == null)
                return unlocked;

            CellRangeEnumerator enumerator = usedRange.GetReadEnumerator();
            while (enumerator.MoveNext())
            {
                ExcelCell cell = enumerator.Current;
                if (!cell.Style.Locked)
                {
                    string addr = CellRange.RowColumnToPosition(cell.Row.Index, cell.Column.Index);
                    unlocked.Add(addr);
                }
            }

            this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [UnlockedCells] {unlocked.Count} unlocked cell(s) on protected sheet");

            return unlocked;
        }

        /// <summary>
        /// Returns on the first cell with a formula. A sheet without any formula is scanned in
        /// full.
        /// </summary>
        private bool DetectFormulas(ExcelWorksheet ws, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            for (int r = firstRow; r <= lastRow; r++)
            {
                for (int c = firstCol; c <= lastCol; c++)
                {
                    if (!string.IsNullOrEmpty(ws.Cells[r, c].Formula))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any visibility other than Hidden or VeryHidden is reported as visible.
        /// </summary>
        private string MapVisibility(SheetVisibility visibility)
        {
            switch (visibility)
            {
                case SheetVisibility.Hidden: return "hidden";
                case SheetVisibility.VeryHidden: return "veryHidden";
                default: return "visible";
            }
        }

        /// <summary>
        /// Only rows inside the used range are checked, and they are reported as 1-based row
        /// numbers.
        /// </summary>
        private List<int> BuildHiddenRows(ExcelWorksheet ws, int firstRow, int lastRow)
        {
            List<int> hidden = new List<int>();

            for (int r = firstRow; r <= lastRow; r++)
            {
                ExcelRow row = ws.Rows[r];
                if (row != null && row.Hidden)
                    hidden.Add(r + 1);
            }

            if (hidden.Count > 0)
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [HiddenRows] {hidden.Count} hidden row(s)");

            return hidden;
        }

        /// <summary>
        /// Only columns inside the used range are checked, and they are reported by letter, for
        /// example C rather than index 2.
        /// </summary>
        private List<string> BuildHiddenColumns(ExcelWorksheet ws, int firstCol, int lastCol)
        {
            List<string> hidden = new List<string>();

            for (int c = firstCol; c <= lastCol; c++)
            {
                global::GemBox.Spreadsheet.ExcelColumn col = ws.Columns[c];
                if (col != null && col.Hidden)
                    hidden.Add(this.ColumnIndexToLetter(c));
            }

            if (hidden.Count > 0)
                this.mLogger.LogDebug<ExcelHierarchyBuilder>(LOG_CATEGORY, $"  [HiddenColumns] {hidden.Count} hidden column(s): {string.Join(", ", hidden)}");

            return hidden;
        }
    }
}
