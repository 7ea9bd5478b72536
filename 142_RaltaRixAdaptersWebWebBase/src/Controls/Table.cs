/*
 * Wraps an HTML table element target so automation code can read and set layout properties and
 * reach rows, cells and cell text by zero-based position. Each member casts the attached Element
 * to the table target interface through TableElement, and most call VerifyElement first. Row and
 * cell lookups check bounds against the target's row array and against each row's own cell array,
 * so rows with different cell counts are handled one row at a time. GetRow and GetCell reuse a
 * control already bound to a virtual target, or create one. MatchInProcess matches the table
 * against a provider, attaches either this control or a clone for each result, and turns ignorable
 * web exceptions into a skipped, detached control.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Applications;
using RaltaRix.TypeManagement;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Summary for a table control.
    /// A table is a changable box element of zero or more rows containing zero or more columns that define the contents of the table.  This class is implemented as
    /// an <see cref="WebControl"/>.
    /// </summary>
    [ToolboxBitmap(typeof(Table), "Table.bmp")]
    [ObjectExplorerContainerAttribute(true, false)]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class Table : WebControl
    {

        /// <summary>
        /// Gets the type of the allowed target given the mode that is defined on the parent class.
        /// </summary>
        /// <returns>The type of the allowed target</returns>
        protected override Type GetAllowedTargetType()
        {
            // Declares the table element interface as the only target type this control accepts;
            // TableElement casts to the same interface.
            return typeof(IHtmlTableElementTarget);
        }

        /// <summary>
        /// Gets the HTML target for this target.  If the target of this type is not set, throws a TargetNotSetException.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        protected IHtmlTableElementTarget TableElement
        {
            get
            {
                // A soft cast: null when nothing suitable is attached, which is why the public
                // members call VerifyElement before reading it.
                return this.Element as IHtmlTableElementTarget;
            }
        }

        #region Public Specific Properties
        /// <summary>
        /// Gets the collection of rows for this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public TableRowCollection Rows
        {
            get
            {
                VerifyElement();
                // A new wrapper is built over the target's current row array on every read;
                // nothing is cached, so each read reflects the table as it is at that moment.
                return new TableRowCollection(this.TableElement.Rows);
            }
        }

        /// <summary>
        /// Gets the collection of cells for this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TableCellCollection Cells
        {
            get
            {
                VerifyElement();
                // Wrapped anew on every read, in the same way as Rows, here over the target's
                // cells.
                return new TableCellCollection(this.TableElement.Cells);
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of text within the cell.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                VerifyElement();
                return this.TableElement.HorizontalAlignment;
            }
            set
            {
                VerifyElement();
                this.TableElement.HorizontalAlignment = value;
            }
        }
        /// <summary>
        /// Gets or sets the background image for this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string BackgroundImage
        {
            get
            {
                VerifyElement();
                // The target's Uri is handed back in its string form.
                return this.TableElement.BackgroundImage.ToString();
            }
            set
            {
                VerifyElement();
                // new Uri accepts only an absolute URI. A relative path or malformed text throws
                // UriFormatException and null throws ArgumentNullException, in each case before
                // the target is changed.
                this.TableElement.BackgroundImage = new Uri(value);
            }
        }

        /// <summary>
        /// Gets or sets the background color associated with this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public Color BackgroundColor
        {
            get
            {
                VerifyElement();
                return this.TableElement.BackgroundColor;
            }
            set
            {
                VerifyElement();
                this.TableElement.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Gets or sets the border width for this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public int Border
        {
            get
            {
                VerifyElement();
                return this.TableElement.Border;
            }
            set
            {
                VerifyElement();
                this.TableElement.Border = value;
            }
        }
        /// <summary>
        /// Gets or sets the border color for this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public Color BorderColor
        {
            get
            {
                VerifyElement();
                return this.TableElement.BorderColor;
            }
            set
            {
                VerifyElement();
                this.TableElement.BorderColor = value;
            }
        }

        /// <summary>
        /// Gets the amount of space between the edges of the table and any text inside of it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public int CellPadding
        {
            // Read-only here. The amount and its unit are set together through SetCellPadding, and
            // CellPaddingUnit tells how to read this number.
            get
            {
                VerifyElement();
                return this.TableElement.CellPadding;
            }
        }
        /// <summary>
        /// Gets the unit used for CellPadding.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public SizeUnit CellPaddingUnit
        {
            get
            {
                VerifyElement();
                return this.TableElement.CellPaddingUnit;
            }
        }
        /// <summary>
        /// Gets the amount of space between cells for a table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public int CellSpacing
        {
            // Read-only here. The amount and its unit are set together through SetCellSpacing, and
            // CellSpacingUnit tells how to read this number.
            get
            {
                VerifyElement();
                return this.TableElement.CellSpacing;
            }
        }
        /// <summary>
        /// Gets the unit used for CellSpacing.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public SizeUnit CellSpacingUnit
        {
            get
            {
                VerifyElement();
                return this.TableElement.CellSpacingUnit;
            }
        }

        /// <summary>
        /// Gets the number of columns in this table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int ColumnCount
        {
            get
            {
                VerifyElement();
                // Taken straight from the target. The cell checks below compare against each row's
                // own cell array, not against this count.
                return this.TableElement.ColumnCount;
            }
        }

        /// <summary>
        /// Gets the width of the table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public override int Width
        {
            // Overrides the base Width with the table's own value, measured in WidthUnit. It is
            // read-only here and is changed through SetWidth.
            get
            {
                VerifyElement();
                return this.TableElement.Width;
            }
        }
        /// <summary>
        /// Gets the unit used for the width.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public SizeUnit WidthUnit
        {
            get
            {
                VerifyElement();
                return this.TableElement.WidthUnit;
            }
        }

        /// <summary>
        /// Gets the height of the table.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public override int Height
        {
            // Overrides the base Height with the table's own value, measured in HeightUnit. It is
            // read-only here and is changed through SetHeight.
            get
            {
                VerifyElement();
                return this.TableElement.Height;
            }
        }
        /// <summary>
        /// Gets the unit used for the height.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public SizeUnit HeightUnit
        {
            get
            {
                VerifyElement();
                return this.TableElement.HeightUnit;
            }
        }
        #endregion

        #region Hidden overrides
        /// <inheritdoc/>
        [Browsable(false)]
        public override string Name
        {
            // Overridden only to hide Name from the property browser. Get and set defer to the
            // base, and the debugger steps over the getter.
            [System.Diagnostics.DebuggerStepThrough]
            get { return base.Name; }
            set { base.Name = value; }
        }
        #endregion 
        #region Public General Methods

        /// <summary>
        /// Set the width of the table.
        /// </summary>
        /// <param name="width">The width</param>
        /// <param name="unit">The unit of the width</param>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public void SetWidth(int width, SizeUnit unit)
        {
            VerifyElement();
            // The number and its unit go to the target in a single call, so WidthUnit describes
            // the new Width.
            this.TableElement.SetWidth(width, unit);
        }

        /// <summary>
        /// Set the height of the table.
        /// </summary>
        /// <param name="height">The height</param>
        /// <param name="unit">The unit of the height</param>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public void SetHeight(int height, SizeUnit unit)
        {
            VerifyElement();
            // The number and its unit go to the target in a single call, so HeightUnit describes
            // the new Height.
            this.TableElement.SetHeight(height, unit);
        }
        
        /// <summary>
        /// Sets the cell padding.
        /// </summary>
        /// <param name="padding">The padding</param>
        /// <param name="unit">The unit of the padding</param>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public void SetCellPadding(int padding, SizeUnit unit)
        {
            VerifyElement();
            // The number and its unit are set together; CellPadding and CellPaddingUnit read them
            // back.
            this.TableElement.SetCellPadding(padding, unit);
        }

        /// <summary>
        /// Sets the cell spacing.
        /// </summary>
        /// <param name="spacing">The spacing.</param>
        /// <param name="unit">The unit of the spacing</param>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public void SetCellSpacing(int spacing, SizeUnit unit)
        {
            VerifyElement();
            // The number and its unit are set together; CellSpacing and CellSpacingUnit read them
            // back.
            this.TableElement.SetCellSpacing(spacing, unit);
        }

        /// <summary>
        /// Returns whether a row exists at the given index.
        /// </summary>
        /// <param name="row">The current row index (0 based)</param>
        /// <returns>bool indicating whether the row exists.</returns>
        [Description("Returns whether a row exists at the given index.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool RowExists(int row)
        {
            // Stays false unless the index is non-negative and below the row count. With 3 rows, 2
            // gives true and 3 gives false. An index of -1 gives false without reading Rows, and a
            // null row array also gives false.
            bool result = false;
            VerifyElement();
            if (row >= 0)
            {
                var col = TableElement.Rows;
                result = col != null && row < col.Length;
            }
            return result;
        }

        /// <summary>
        /// Returns whether the cell at the given row and column index exist
        /// </summary>
        /// <param name="row">Zero based row index</param>
        /// <param name="col">Zero based column index</param>
        /// <returns>True if the cell exists</returns>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool CellExists(int row, int col)
        {
            bool result = false;
            VerifyElement();
            // Both indexes must be non-negative before any array is read.
            if (row >= 0 && col >= 0)
            {
                var rows = TableElement.Rows;
                if (rows != null && row < rows.Length)
                {
                    // The column is checked against this row's own cells. If row 0 has 4 cells and
                    // row 1 has 2, CellExists(0,3) is true and CellExists(1,3) is false. An entry
                    // that is not a row target gives false.
                    if (rows[row] is IHtmlTableRowElementTarget rowElement)
                    {
                        var cols = rowElement.Cells;
                        result = cols != null && col < cols.Length;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the row at the given index
        /// </summary>
        /// <param name="row">The current row index (0 based)</param>
        /// <returns>The row at the given index</returns>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TableRow GetRow(int row)
        {
            // Returns null for a negative or out-of-range index, a null row array, or a row that
            // is not a VirtualHtmlTableRowElementTarget. This is stricter than RowExists, which
            // only checks bounds.
            TableRow result = null;
            VerifyElement();
            if (row >= 0)
            {
                var table = TableElement.Rows;
                if (table != null && row < table.Length)
                {
                    var target = table[row] as VirtualHtmlTableRowElementTarget;
                    if (target != null)
                    {
                        // A control already bound to the virtual target is reused; otherwise one
                        // is created. The result is null when neither is a TableRow.
                        result = target.Control as TableRow;
                        if (result == null)
                            result = WebControl.CreateControl(target) as TableRow;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the cell at the given row and column
        /// </summary>
        /// <param name="row">The row for the cell (0 based)</param>
        /// <param name="col">The column for the cell (0 based)</param>
        /// <returns>The cell at the given row and column</returns>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TableCell GetCell(int row, int col)
        {
            TableCell result = null;
            VerifyElement();
            // Returns null unless both indexes are in range and both the row and the cell are
            // virtual targets.
            if (row >= 0 && col >=0 )
            {
                var table = TableElement.Rows;
                if (table != null && row < table.Length)
                {
                    var target = table[row] as VirtualHtmlTableRowElementTarget;
                    if (target != null)
                    {
                        var cols = target.Cells;
                        // The column is checked against this row's own cells, as in CellExists.
                        if (cols != null && col < cols.Length)
                        {
                            var colTarget = cols[col] as VirtualHtmlTableCellElementTarget;
                            if (colTarget != null)
                            {
                                // A control already bound to the cell target is reused; otherwise
                                // one is created. The result is null when neither is a TableCell.
                                result = colTarget.Control as TableCell;
                                if (result == null)
                                    result = WebControl.CreateControl(colTarget) as TableCell;
                            }
                        }
                    } // if result == null, the VirtualTableCellElementTarget may not have a corresponding control
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the string representing the text of the cell at the given row and column
        /// </summary>
        /// <param name="row">The row for the cell (0 based)</param>
        /// <param name="col">The column for the cell (0 based)</param>
        /// <returns>The cell value at the given row and column</returns>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellValue(int row, int col)
        {
            string result = null;
            VerifyElement();
            if (row >= 0 && col >= 0)
            {
                var table = TableElement.Rows;
                if (table != null && row < table.Length)
                {
                    // Unlike GetCell, only the row and cell interfaces are required and no control
                    // is created. The cell's InnerText is returned, or null when any index or type
                    // check fails.
                    if (table[row] is IHtmlTableRowElementTarget target)
                    {
                        var cols = target.Cells;
                        if (cols != null && col < cols.Length)
                        {
                            if (cols[col] is IHtmlTableCellElementTarget colTarget)
                            {
                                result = colTarget.InnerText;
                            }
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region "Internal overrides/ hidden methods"

        /// <summary>
        /// Attaches controls to target.
        /// </summary>
        /// <param name="target"></param>
        protected override void AttachControls(ITarget target)
        {
            // Table sections are attached before the base attaches the remaining controls. A
            // target that is not a table element reaches AttachTableSections as null.
            AttachTableSections(target as IHtmlTableElementTarget);
            
            base.AttachControls(target);
        }
        
        /// <summary>
        /// Attaches table controls and sections to target.
        /// </summary>
        /// <param name="tableElement"></param>
        protected void AttachTableSections (IHtmlTableElementTarget tableElement)
        {
            AttachTableSectionControls(tableElement);
        }

        private void AttachTableSectionControls(IHtmlTableElementTarget tableElement)
        {
        }

        #endregion
        #region "Virtual Image and H-ref matching"

        /// <inheritdoc/>
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool MatchInProcess(ITargetProvider provider)
        {
            // True only when the in-process match reports failure, in which case the trace records
            // a move to out-of-process matching. CanMatch being false, a completed match and a
            // caught exception all return false.
            bool useJavaScript = false;
            try
            {
                if (!this.CanMatch)
                {
                    Diagnostic.TraceVerbose(TraceCategory.MANIFEST, this.Adapter, this, "Table.MatchInProcess: CanMatch=false");
                    return false;
                }
                // Filled by the overload below with one entry per matched element.
                List<MatchElementResult> results = new List<MatchElementResult>();

                if (MatchInProcess(provider, results, this.UseKeys, false))
                {
                    foreach (MatchElementResult result in results)
                    {
                        // A result that carries additional results gets its own cloned Table: the
                        // clone is attached to the matched table target, given the additional
                        // results with a counter starting at 0, and then raised as created.
                        // Results without extras attach to this control directly.
                        if (result.AdditionalResults.Count > 0)
                        {
                            IHtmlTableElementTarget table = (IHtmlTableElementTarget)result.HtmlElement;
                            // The clone is cast to Table, so SetupCloning must return a Table here
                            // or an InvalidCastException escapes to the general catch below.
                            Table clonedTable = (Table)SetupCloning(table);
                            clonedTable.AttachTarget(table);
                            int count = 0;
                            clonedTable.AttachResults(table, result.AdditionalResults, ref count);
                            // OnCreated is raised only after the target and the additional results
                            // have been attached to the clone.
                            clonedTable.OnCreated(EventArgs.Empty);
                        }
                        else
                            AttachInternal(result.HtmlElement);
                    }
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.MANIFEST, Adapter, this, "MatchInProcess: Javascript failed. Matching out of process.");
                    useJavaScript = true;
                }
            }
            catch (Torrovio.Exceptions.BaseApplicationException bae) // Certain exceptions can be allowed to continue; re-throw all the rest
            {
                // Application exceptions are traced as a warning naming the control, given in full
                // at verbose level and published. The control is then skipped without any detach,
                // and the method returns false.
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, 
                    String.Format("Table.MatchInProcess : {0} occurred for control '{1}'; skipping control", bae.GetType().Name, Name));
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, bae.ToString());

                Diagnostic.PublishException(bae, null);
            }
            catch (Exception e)
            {
                // Ignorable web exceptions are logged in the same way as application exceptions,
                // and any partial attachment is also undone. Every other exception is rethrown
                // with a bare throw, which keeps its original stack trace.
                if (HtmlUtilities.IsIgnorableWebException(e))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, 
                        String.Format("Table.MatchInProcess : {0} occurred for control '{1}'; skipping control", e.GetType().Name, Name));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, e.ToString());

                    Diagnostic.PublishException(e, null);
                    //If control was attached, detach it
                    if (this.IsCreated || this.Target != null)
                    {
                        // Detach runs if the control was created or still has a target. A failure
                        // there is published, not thrown, so the target detach below still runs.
                        try
                        {
                            Detach();
                        }
                        catch (Exception detachEx)
                        {
                            NameValueCollection nvc = new NameValueCollection();
                            nvc.Add("Additional Information:", String.Format("An exception occurred while detaching the table {0}", this));
                            Diagnostic.PublishException(detachEx, nvc);
                        }
                    }
                    // Target is read again here because Detach has already run. A failure in
                    // DetachTarget is published, not thrown, so the method still returns.
                    if (this.Target != null)
                    {
                        try
                        {
                            DetachTarget();
                        }
                        catch (Exception detachTargetEx)
                        {
                            NameValueCollection nvc = new NameValueCollection();
                            nvc.Add("Additional Information:", String.Format("An exception occurred while detaching target for table {0}", this));
                            Diagnostic.PublishException(detachTargetEx, nvc);
                        }
                    }                    
                }
                else
                {
                    // Re-throw 
                    throw;
                }
            }
            return useJavaScript;
        }

        void AttachResults(IHtmlTableElementTarget table, List<VirtualHtmlElementTarget> results, ref int index)
        {
        }
        #endregion

    }
}
