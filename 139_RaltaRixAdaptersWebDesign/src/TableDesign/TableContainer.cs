/*
 * A scrollable WinForms user control that hosts the row, cell and table-section controls of a
 * table designer and manages which of them is selected. It owns three lists: cells, rows and
 * top-level table elements. Outside code fills these through the exposed IList properties, and
 * this class only reads them. Every selection call first clears the existing cell selection and
 * section highlights. It then marks a cell or row by index, or resolves a schema part by its type
 * and scrolls the matching control into view. GetControl walks the nested control tree to find the
 * control bound to a schema part, and Dispose clears and drops the three lists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion


namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    /// <summary>
    /// Represents the container for tables
    /// </summary>
    public class TableContainer : UserControl, ITableElementContainer
    {
        /// <summary>
        /// Contains the list of cells stored in this container
        /// </summary>
        private List<TableCellElement> mCells;

        /// <summary>
        /// Contains the list of rows stored in this container
        /// </summary>
        private List<TableRowElement> mRows;

        /// <summary>
        /// Contains the list of table elements stored in this container
        /// </summary>
        private List<ITableElement> mTableElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableContainer"/> class.
        /// </summary>
        public TableContainer()
        {
            // Designer setup turns on AutoScroll, which the ScrollControlIntoView and
            // AutoScrollPosition calls below depend on.
            InitializeComponent();

            // All three lists start empty and are never filled by this class; the Cells, Rows and
            // TableElements getters hand out these same instances, so callers add to them
            // directly.
            this.mCells = new List<TableCellElement>();
            this.mRows = new List<TableRowElement>();
            this.mTableElements = new List<ITableElement>();
        }


        #region ITableElementContainer Members

        /// <summary>
        /// Gets the cells stored in this container
        /// </summary>
        /// <value>The cells.</value>
        public IList<TableCellElement> Cells
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Returns the live list rather than a copy, so changes made through it change the
                // container's state.
                return this.mCells;
            }
        }

        /// <summary>
        /// Gets the selected cells.
        /// </summary>
        /// <value>The selected cells.</value>
        public IList<TableCellElement> SelectedCells
        {
            get
            {
                // A new list is built on every read, in row-major order, from the cells under Rows
                // rather than from the separate Cells list; a cell that is only in Cells is never
                // reported as selected.
                List<TableCellElement> selected = new List<TableCellElement>();
                for (int i = 0; i < this.Rows.Count; i++)
                {
                    TableRowElement row = this.Rows[i];
                    for (int j = 0; j < row.Cells.Count; j++)
                    {
                        TableCellElement cell = row.Cells[j];
                        if (cell.Selected)
                            selected.Add(cell);
                    }
                }
                return selected;
            }   
        }

        /// <summary>
        /// Gets the rows stored in this container
        /// </summary>
        /// <value>The rows.</value>
        public IList<TableRowElement> Rows
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.mRows;
            }
        }

        /// <summary>
        /// Gets the table elements stored in this container
        /// </summary>
        /// <value>The table elements.</value>
        public IList<ITableElement> TableElements
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.mTableElements;
            }
        }

        /// <summary>
        /// Gets the last row index.
        /// </summary>
        /// <value>The last row index.</value>
        public int LastRowIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // With no rows this is -1.
                return this.mRows.Count - 1;
            }
        }

        /// <summary>
        /// Deselects all the cells in this table.
        /// </summary>
        public void DeselectAllCells()
        {
            // Each read of SelectedCells rescans every row; iterating a fresh snapshot means
            // setting Selected to false does not alter the collection being enumerated.
            if (this.SelectedCells.Count > 0)
            {
                IList<TableCellElement> selected = this.SelectedCells;
                foreach(TableCellElement cell in selected) 
                    cell.Selected = false;
            }

            // Runs even when no cell was selected, so section highlights are always cleared as
            // part of deselection.
            DeselectAllTableSections(this);
        }

        /// <summary>
        /// Deselects all the highlighted table sections.
        /// </summary>
        public void DeselectAllTableSections()
        {
            DeselectAllTableSections(this);
        }

        /// <summary>
        /// Deselects all table sections.
        /// </summary>
        /// <param name="table">The table.</param>
        private void DeselectAllTableSections(ITableElementContainer table)
        {
            // Each TableSectionElement is itself passed back in as a container, so nested sections
            // are cleared at every depth; elements of other types are skipped and not descended
            // into.
            foreach (ITableElement iElement in table.TableElements)
            {
                TableSectionElement element = iElement as TableSectionElement;
                if (element != null)
                {
                    // The highlight flag lives on the control two parent levels up; if that
                    // control is not a TableSectionContainerElement, nothing is cleared at this
                    // level, but recursion still continues.
                    TableSectionContainerElement container = element.Parent.Parent as TableSectionContainerElement;
                    if (container != null) container.Highlighted = false;

                    DeselectAllTableSections(element);
                }
            }
        }

        /// <summary>
        /// Selects the schema part in this container.
        /// </summary>
        /// <param name="tableSchemaPart">The table schema part to select.</param>
        public void SelectSchemaPart(ITableSchemaPart tableSchemaPart)
        {
            // Clearing first ensures only the newly chosen part stays selected; if the part
            // matches nothing, the table is left with no selection at all.
            DeselectAllCells();
            InternalSelectSchemaPart(tableSchemaPart);
        }

        /// <summary>
        /// Gets the control from the control collection by finding
        /// the control with the schema part.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="tableSchemaPart">The table schema part.</param>
        /// <returns></returns>
        public Control GetControl(Control.ControlCollection elements, ITableSchemaPart tableSchemaPart)
        {
            // Scans from the last control to the first, recursing depth-first, so when two
            // controls match, the one with the higher index in its collection wins.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                Control control = elements[i];
                // A section container matches on its own Schema, then searches its
                // pnlTableSections children.
                if (control is TableSectionContainerElement)
                {
                    TableSchemaSection schema = (control as TableSectionContainerElement).Schema;
                    if(schema == tableSchemaPart)
                        return control;
                    
                    Control c = GetControl(
                            (control as TableSectionContainerElement).pnlTableSections.Controls, tableSchemaPart);
                    
                    if (c != null) return c;
                    // Each branch ends in continue, so a control is tested against only the first
                    // type it matches.
                    continue;
                }

                // A section matches on its own Schema, then searches its pnlMain children.
                if (control is TableSectionElement)
                {
                    TableSchemaSection schema = (control as TableSectionElement).Schema;
                    if (schema == tableSchemaPart)
                        return control;

                    Control c = GetControl(
                            (control as TableSectionElement).pnlMain.Controls, tableSchemaPart);
                    if (c != null) return c;
                    continue;
                }

                // Cells are leaves: they are compared but never descended into.
                if (control is TableCellElement)
                {
                    TableSchemaCell schema = (control as TableCellElement).Schema;
                    if (schema == tableSchemaPart)
                        return control;
                    continue;
                }

                if (control is TableRowElement)
                {
                    TableSchemaRow schema = (control as TableRowElement).Schema;
                    if (schema == tableSchemaPart)
                        return control;

                    // Inside a row only direct cell children are compared, with no further
                    // recursion, so sections nested in a row's cells would not be found.
                    Control c = GetFirstCellControlFromRow(
                        (control as TableRowElement).Controls, tableSchemaPart);
                   
                    if (c != null) return c;
                    continue;
                }
            }
            // Null when no control at any depth carries the given schema part.
            return null;
        }

        /// <summary>
        /// Gets the first cell control from row.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="tableSchemaPart">The table schema part.</param>
        public Control GetFirstCellControlFromRow(Control.ControlCollection elements, ITableSchemaPart tableSchemaPart)
        {
            // Unlike GetControl this scans forward, so the first matching cell in collection order
            // is returned.
            for (int i = 0; i < elements.Count; i++)
            {
                Control control = elements[i];
                if (control is TableCellElement)
                {
                    TableSchemaCell schema = (control as TableCellElement).Schema;
                    if (schema == tableSchemaPart)
                        return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the cell with the specified row and column index.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnIndex">Index of the column.</param>
        public void SelectCell(int rowIndex, int columnIndex)
        {
            DeselectAllCells();

            TableRowElement row;
            // An index past the end falls back to the last row and selects the whole row; for
            // example, with 3 rows and rowIndex 5, Rows[2] is selected and the column is ignored.
            if (rowIndex >= this.Rows.Count)
            {
                row = this.Rows[this.Rows.Count - 1];
                row.Selected = true;
            }
            else
            {
                row = this.Rows[rowIndex];
                // An out-of-range column, including -1, selects the whole row instead of a cell;
                // for a row of 4 cells, columnIndex 4 selects the row.
                if (columnIndex < 0 || columnIndex >= row.Cells.Count)
                {
                    row.Selected = true;
                }
                else
                {
                    row.Cells[columnIndex].Selected = true;
                }
            }
           
            // The row is scrolled into view even when only one of its cells was selected.
            this.ScrollControlIntoView(row);
        }

        /// <summary>
        /// Scrolls to top.
        /// </summary>
        public void ScrollToTop()
        {
            // Only the first top-level element is considered; if it is not a Control, the method
            // does nothing.
            Control firstControl = mTableElements[0] as Control;
            if (firstControl != null)
            {
                // Focusing, scrolling the element into view and then forcing AutoScrollPosition to
                // the origin leaves the view at the top-left, whatever position
                // ScrollControlIntoView chose.
                firstControl.Focus();
                AutoScrollOffset = new Point(0, 0);
                ScrollControlIntoView(firstControl);
                AutoScrollPosition = new Point(0, 0);
            }
        }
        #endregion

        /// <summary>
        /// Internals the select schema part.
        /// </summary>
        /// <param name="tableSchemaPart">The table schema part.</param>
        private void InternalSelectSchemaPart(ITableSchemaPart tableSchemaPart)
        {
            // The part is dispatched on its concrete type; any other type selects nothing,
            // although DeselectAllCells has already run.
            if (tableSchemaPart is TableSchemaCell)
            {
                SelectCellBySchema(tableSchemaPart);
                return;
            }
            if (tableSchemaPart is TableSchemaRow)
            {
                SelectRowBySchema(tableSchemaPart);
                return;
            }
            if (tableSchemaPart is TableSchemaSection)
            {
                SelectTableSectionBySchema(tableSchemaPart);
                return;
            }
        }

        /// <summary>
        /// Selects the cell by schema.
        /// </summary>
        /// <param name="schema">The schema.</param>
        private void SelectCellBySchema(ITableSchemaPart schema)
        {
            // Searches the cells under each row, not the separate mCells list, and stops at the
            // first match, so duplicate schemas select only the earliest cell in row-major order.
            foreach (TableRowElement row in mRows)
            {
                foreach (TableCellElement cell in row.Cells)
                {
                    if (cell.Schema == schema)
                    {
                        cell.Selected = true;
                        ScrollControlIntoView(cell);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the row by schema.
        /// </summary>
        /// <param name="schema">The schema.</param>
        private void SelectRowBySchema(ITableSchemaPart schema)
        {
            foreach (TableRowElement row in mRows)
            {
                // Only the first row whose Schema matches is selected and scrolled to.
                if (row.Schema == schema)
                {
                    row.Selected = true;
                    ScrollControlIntoView(row);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the table section by schema.
        /// </summary>
        /// <param name="schema">The schema.</param>
        private void SelectTableSectionBySchema(ITableSchemaPart schema)
        {
            // Each top-level section is asked to resolve the schema, and the first non-null result
            // is scrolled into view; no Selected or Highlighted flag is set here, so a section is
            // only brought into view.
            foreach (ITableElement element in mTableElements)
            {
                TableSectionElement section = element as TableSectionElement;
                if (section != null)
                {
                    TableSectionElement tableSectionElement = section.GetTableSectionBySchema(schema);
                    if (tableSectionElement != null)
                    {
                        ScrollControlIntoView(tableSectionElement);
                        break;
                    }
                    continue;
                }
            }
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Lists are released only on explicit disposal; afterwards Cells, Rows and
            // TableElements return null, and methods that use them fail.
            if (disposing)
            {
                if (this.mTableElements != null)
                {
                    this.mTableElements.Clear();
                    this.mTableElements = null;
                }
                if (this.mRows != null)
                {
                    this.mRows.Clear();
                    this.mRows = null;
                }
                if (this.mCells != null)
                {
                    this.mCells.Clear();
                    this.mCells = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base class is disposed in both paths, including finalizer-driven disposal.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TableContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TableContainer";
            this.Size = new System.Drawing.Size(347, 224);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
