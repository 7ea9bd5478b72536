/*
 * Drives a designer window for an HTML table schema. The table's HTML is loaded into a hidden
 * browser, and once that document completes, a TableDesignerDriver is built over its DOM and the
 * original element, and a grid of row and cell controls is created from the driver's matching
 * cache. Actions in the grid, tree view, property grid, menus and toolbar become driver calls
 * (define, delete, rename, undo, save), and driver events come back to refresh the tree, property
 * grid, failure viewer and redrawn grid. An application-wide message filter handles clicks on
 * empty grid space, drag scrolling, wheel forwarding and F5. Most handlers use mDesignDriver,
 * which stays null until the document-completed handler has run.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Point=System.Drawing.Point;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop;
using RaltaRix.Interop.External.Windows;

#endregion

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    public partial class TableDesignerForm : Form , IMessageFilter
	{
        /// <summary>
        /// Texts for the busy states and for the two reasons SaveChanges refuses to save; each \n
        /// splits a message into two lines in the message box.
        /// </summary>
        private const string
            UPDATING_SCHEMA_MESSAGE = "Updating table schema...",
            INITIALIZING_SCHEMA_MESSAGE = "Initializing HTML Table Designer...",
            REFRESHING_MESSAGE = "Refreshing and rematching table...",
            SAVING_CHANGES_MESSAGE = "Saving table schema...",
            UNSAVED_TABLE_SECTION_CHANGES_EXIST = "Cannot save table schema while designing a table section.  \nPlease finalize all changes in the table section you are working on, and then try to save again.",
            ENTIRE_TABLE_NOT_YET_DEFINED_CAPTION = "Warning: Entire table is not defined",
            ENTIRE_TABLE_NOT_YET_DEFINED = "The schema you have defined does not match the entire table.  \nYou must define a schema that matches all rows in the table before you can save your changes.";

        /// <summary>
        /// Win32 key-up message and F5 virtual key code, matched in PreFilterMessage to trigger
        /// RefreshMatching.
        /// </summary>
        private const int WM_KEYUP = 0x0101;
        private const int VK_F5 = 0x74;

		#region Private Variables

        /// <summary>
        /// Null until webBrowser_DocumentCompleted creates it; every schema operation and most
        /// handlers go through it.
        /// </summary>
        private TableDesignerDriver mDesignDriver;
        /// <summary>
        /// Set after the first successful DocumentCompleted, so later completions do not rebuild
        /// the driver and grid.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Taken from the table element's site in the constructor and used for every message box.
        /// </summary>
        private IUIService mUIService;
		
        /// <summary>
        /// Every cell built by BuildTableCell is kept here so OnClosed can unhook its handlers and
        /// dispose it; cells stay listed across redraws.
        /// </summary>
        private List<TableCellElement> mAllCells = new List<TableCellElement>(20);

        /// <summary>
        /// True while OnClosing saves, so ActiveTableSectionChangedEventHandler does not rebuild
        /// the grid during shutdown; reset when the save is refused.
        /// </summary>
        private bool mClosing;

        /// <summary>
        /// The designed table element; its Disposed event closes this form.
        /// </summary>
        private HtmlTableElement mHtmlTable;
        /// <summary>
        /// Anchor for Shift-click range selection; cleared when a Ctrl-click deselects a cell.
        /// </summary>
        private TableCellElement mLastSelectedCell;
        /// <summary>
        /// Cell where the current drag began; SelectCells spans from it to the cell under the
        /// cursor. Cleared on every button-up message.
        /// </summary>
        private TableCellElement mSelectionStartCell;
        /// <summary>
        /// Selection that existed when a drag began with Shift or Ctrl held; SelectCells keeps
        /// these cells selected while the dragged area changes.
        /// </summary>
        private IList<TableCellElement> mPreSelectedCells;
        /// <summary>
        /// True from a cell mouse-down until the next button-up message, marking a drag selection
        /// in progress.
        /// </summary>
        private bool mSelectingCells;
        #endregion
        /// <summary>
        /// The grid host, created in InitializeComponent; it holds the rows, the table section
        /// elements and the cell selection.
        /// </summary>
        public TableContainer tableContainer;

		#region Constructors

		/// <summary>
		/// Builds the controls and registers this form as an application message filter, so
		/// PreFilterMessage sees mouse and key messages for every window of the thread until
		/// OnClosed removes it.
		/// </summary>
		public TableDesignerForm()
		{
			InitializeComponent();
            Application.AddMessageFilter(this);
            this.Icon = TableDesignerForm.ApplicationMainFormIcon;
		}

		/// <summary>
		/// Stores the table, hides the failure viewer and fetches IUIService. The rest of the setup
		/// waits for webBrowser_DocumentCompleted, which runs once the DocumentText assignment has
		/// loaded.
		/// </summary>
		public TableDesignerForm(HtmlTableElement htmlTable, RaltaRix.Adapters.Web.Controls.Table tableControl)
            : this()
        {
            mHtmlTable = htmlTable;
            mHtmlTable.Disposed += TableElementDisposedEventHandler;

            // Wraps the table's outer HTML in a bare body so the table is the body's first child,
            // which webBrowser_DocumentCompleted reads; the browser is a 1x1 control placed off
            // the visible area.
            webBrowser.DocumentText = string.Format("<HTML><BODY>{0}</BODY></HTML>",mHtmlTable.OuterHtml);

            // The failure viewer stays hidden until DisplayMatchFailures finds failures.
            GridDebuggerSplitContainer.Panel2Collapsed = true;

            mUIService = htmlTable.Site.GetService(typeof(IUIService)) as IUIService;
            // Without the service no message could be shown, so construction fails here.
            if (mUIService == null)
            {
                throw new ServiceNotAvailableException("Could not retrieve IUIService.");
            }

        }

		#endregion

        #region IMessageFilter Members

        /// <summary>
        /// Runs for every message of the thread while registered. Returning true swallows the
        /// message and false lets it continue; only the wheel case swallows.
        /// </summary>
        public bool PreFilterMessage(ref Message objMessage)
        {
            switch (objMessage.Msg)
            {
                // A left press on empty grid space clears the selection, unless it landed on a
                // text box or a cell or Shift or Ctrl is held. Toolbar state is refreshed for any
                // press inside the grid.
                case User.WM_LBUTTONDOWN:

                    Point cursorPosition = Cursor.Position;

                    if (TableDesignerForm.PointWithinControl(tableContainer, cursorPosition))
                    {
                        // Types of every control stacked under the cursor, from the form down to
                        // the deepest child.
                        List<Type> childControlTypes = GetChildControlTypesFromPoint(cursorPosition);

                        if (!childControlTypes.Contains(typeof(TextBox)) &&
                            !childControlTypes.Contains(typeof(TableCellElement)) &&
                            (Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0)
                        {
                            tableContainer.DeselectAllCells();
                        }
                        UpdateDesignerToolbarButtons();
                    }
                    break;
                // During a drag, the cell that got the mouse-down holds the mouse capture.
                // Releasing it lets MouseEnter fire on the other cells the cursor crosses.
                // RepositionAutoScroll scrolls by 30 pixels when the cursor is within 30 pixels of
                // an edge.
                case User.WM_MOUSEMOVE:
                    if (mSelectingCells)
                    {
                        User.ReleaseCapture();
                        RepositionAutoScroll(tableContainer, 30, 30);
                    }
                    break;
                // A button release ends any drag. If no drag was running and no modifier is held,
                // a release over a section container's own space (not a text box, picture box or
                // cell) clears the cell selection and activates the innermost section under the
                // cursor.
                case User.WM_LBUTTONUP:
                case User.WM_RBUTTONUP:
                    Point cursorPos = Cursor.Position;

                    if (!mSelectingCells && (Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0)
                    {
                        if (TableDesignerForm.PointWithinControl(tableContainer, cursorPos))
                        {
                            List<Type> childControlTypes = GetChildControlTypesFromPoint(cursorPos);

                            if (!childControlTypes.Contains(typeof(TextBox)) && !childControlTypes.Contains(typeof(PictureBox)) &&
                                !childControlTypes.Contains(typeof(TableCellElement)) && childControlTypes.Contains(typeof(TableSectionContainerElement)))
                            {
                                tableContainer.DeselectAllCells();

                                //iterate through ctls in reverse to find inner tablesections first
                                List<Control> childControls = GetChildControlsOfType(typeof(TableSectionContainerElement), cursorPos);
                                // GetChildControlsOfType lists controls outermost first, so
                                // walking backwards reaches the innermost section first.
                                for (int i = childControls.Count - 1; i >= 0; i--)
                                {
                                    TableSectionContainerElement tableSectionContainerElement = childControls[i] as TableSectionContainerElement;
                                    if (tableSectionContainerElement != null)
                                    {
                                        mDesignDriver.SetActiveSchemaPart(tableSectionContainerElement.Schema);
                                        tableContainer.ScrollControlIntoView(tableContainer.GetControl(
                                            tableContainer.Controls, mDesignDriver.ActiveDesignerTableSection.Schema));
                                        // Setting i to 0 makes the loop end after this pass, so
                                        // only the innermost section is activated.
                                        i = 0;
                                    }
                                }
                            }
                        }

                        UpdateDesignerToolbarButtons();
                    }

                    // Drag state is reset on every release, even when the block above was skipped.
                    mSelectingCells = false;
                    mSelectionStartCell = null;
                    mPreSelectedCells = null;
                    break;

                // Wheel messages over the grid are sent straight to its window and swallowed, so
                // the grid scrolls even when focus is in the tree or property grid.
                case User.WM_MOUSEWHEEL:
                    if (TableDesignerForm.PointWithinControl(tableContainer, Cursor.Position))
                    {
                        User.SendMessage(
                            tableContainer.Handle,
                            objMessage.Msg, objMessage.WParam, objMessage.LParam
                            );
                        return true;
                    }
                    break;

                // F5 in any of the thread's windows refreshes matching; RefreshMatching itself
                // returns when the refresh button is disabled.
                case WM_KEYUP:
                    if (objMessage.WParam == (IntPtr)VK_F5)
                    {
                        RefreshMatching();
                    }
                    break;
            }

            return false;
        }
        #endregion

        #region Private Event Handlers

        /// <summary>
        /// The table's Disposed event may arrive on another thread, so the call reposts itself to
        /// the UI thread with BeginInvoke before touching the driver or the form.
        /// </summary>
        private void CloseFormTableDisposed()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(CloseFormTableDisposed));
                return;
            }

            //revert and close the designer
            mDesignDriver.Revert();

            // Revert has already run, so when Close reaches OnClosing, its ContainsUnsavedChanges
            // check sees the reverted state.
            UIService.ShowMessage("The table you are designing is on a web page that has been closed.  \n" +
                "The designer must be closed now, and any unsaved changes to the table will be lost.","Warning - Closing Table Designer");
            Close();
        }

        /// <summary>
        /// Enables toolbar buttons from the current cell selection. Defining needs any selected
        /// cell, a section needs CanCreateTableSection over the first and last selected rows, and
        /// removing needs a selected cell or row that already has a schema. Removing a section
        /// depends only on whether a section is being designed, and refreshing only on the active
        /// section having no pending changes.
        /// </summary>
        private void UpdateDesignerToolbarButtons()
        {
            IList<TableCellElement> selectedCells = tableContainer.SelectedCells;

            if (selectedCells.Count > 0)
            {
                tbDefineMatchCell.Enabled = true;
                tbDefineDataCell.Enabled = true;
                tbDefineTableSection.Enabled = CanCreateTableSection(selectedCells);
                tbRemoveCell.Enabled = ContainsDefinedCell(selectedCells);
                tbRemoveRow.Enabled = ContainsDefinedRow(selectedCells);
            }
            else
            {
                tbDefineMatchCell.Enabled = false;
                tbDefineDataCell.Enabled = false;
                tbDefineTableSection.Enabled = false;
                tbRemoveCell.Enabled = false;
                tbRemoveRow.Enabled = false;
                tbRefreshMatching.Enabled = false;
            }
            tbRemoveTableSection.Enabled = mDesignDriver.DesigningTableSection;
            tbRefreshMatching.Enabled = !mDesignDriver.PendingChangesInActiveTableSection;
        }

        /// <summary>
        /// Retrieves a static reference to the icon that is associated with the 
        /// application's main form.
        /// </summary>
        private static Icon ApplicationMainFormIcon
        {
            get { return IconHelper.GetApplicationMainFormIcon(); }
        }
        
        /// <summary>
        /// Builds one TableRowElement per cached row, placing its cells left to right at their own
        /// widths. Example: cells 80 and 120 wide give x = 200, so the row's Width becomes 200; x
        /// is then raised to 300 and the row is pinned at 300 by its minimum and maximum sizes,
        /// with the last cell's height. An empty cache adds no rows.
        /// </summary>
        private void InitializeTableStructure()
        {
            try
            {
                ShowBusyDialog(TableDesignerForm.INITIALIZING_SCHEMA_MESSAGE);

                for (int rowIndex = 0; rowIndex < mDesignDriver.MatchingCache.RowCount; rowIndex++)
                {
                    TableMatchCacheRow rowCache = mDesignDriver.MatchingCache.GetRow(rowIndex);
                    TableRowElement row = new TableRowElement(rowCache, rowIndex);

                    int x = 0;
                    int height = 0;

                    for (int colIndex = 0; colIndex < rowCache.CellCount; colIndex++)
                    {
                        TableCellElement cell = this.BuildTableCell(row, rowIndex, colIndex);
                        cell.Location = new Point(x, 0);
                        // x tracks the right edge of the last placed cell, which is where the next
                        // cell starts.
                        x = cell.Right;
                        height = cell.Height;
                    }

                    row.SuspendLayout();
                    row.Dock = DockStyle.Top;
                    row.Width = x;
                    row.Height = height;
                    // Rows narrower than 300 pixels are pinned to 300 wide.
                    if (x < 300) x = 300;
                    row.MaximumSize = new Size(x, height);
                    row.MinimumSize = new Size(x, height);
                    row.Margin = new Padding(0, 0, 0, 0);
                    row.ResumeLayout();


                    tableContainer.Rows.Add(row);
                    // Pumps pending messages between rows so the window keeps painting while a
                    // large table is built.
                    System.Windows.Forms.Application.DoEvents();
                }
                // Reached only when every row was built; HideBusyDialog runs either way.
                ReEnableForm();
            }
            finally
            {
                HideBusyDialog();
            }
        }

        /// <summary>
        /// Creates a cell control, hooks the form's mouse and rename handlers, and registers the
        /// cell in the row's Cells list, the row's control collection and mAllCells, which OnClosed
        /// uses to undo the hooks.
        /// </summary>
        private TableCellElement BuildTableCell(TableRowElement row, int rowIndex, int cellIndex)
        {
            TableCellElement cell = new TableCellElement(mDesignDriver, rowIndex, cellIndex, row);

            cell.MouseClick += this.CellMouseClickEventHandler;
            cell.DoubleClick += CellDoubleClickEventHandler;
            cell.MouseDown += CellMouseDownEventHandler;
            cell.MouseEnter += CellMouseEnterEventHandler;
            cell.MouseLeave += CellMouseLeaveEventHandler;
            cell.MouseHover += CellMouseHoverEventHandler;
            cell.NameChanged += SchemaPartNameChangedEventHandler;

            row.Cells.Add(cell);
            row.Controls.Add(cell);

            mAllCells.Add(cell);

            return cell;
        }

        /// <summary>
        /// Scrolls a container by scrollStepSize when the cursor is within startScrollEdgeOffset
        /// pixels of an edge. AutoScrollPosition reads back negative offsets but is set with
        /// positive ones, hence the negations. Example with offset 30, step 30 and height 400: a
        /// cursor at Y 380 is past 370, so a current Y of -100 is set to 130. Moves up and left
        /// only happen when not already at zero.
        /// </summary>
        private static void RepositionAutoScroll(UserControl control, int startScrollEdgeOffset, int scrollStepSize)
        {
            System.Drawing.Point mousePosInControl = control.PointToClient(Cursor.Position);
            bool repaintControl = false;

            if (mousePosInControl.Y >= control.Height - startScrollEdgeOffset)
            {
                // cursor is at bottom - move scrollbar down
                control.AutoScrollPosition = 
                    new Point(-control.AutoScrollPosition.X, 
                    -control.AutoScrollPosition.Y + scrollStepSize);
                repaintControl = true;
            }

            if (mousePosInControl.Y <= startScrollEdgeOffset)
            {
                // cursor is at top - move scrollbar up
                if (control.AutoScrollPosition.Y != 0)
                {
                    control.AutoScrollPosition = 
                        new Point(-control.AutoScrollPosition.X, 
                        -control.AutoScrollPosition.Y - scrollStepSize);
                    repaintControl = true;
                }
            }

            if (mousePosInControl.X >= control.Width - startScrollEdgeOffset)
            {
                // cursor is at right - move scrollbar right
                control.AutoScrollPosition = 
                    new Point(-control.AutoScrollPosition.X + scrollStepSize, 
                    -control.AutoScrollPosition.Y);
                repaintControl = true;
            }

            if (mousePosInControl.X <= startScrollEdgeOffset)
            {
                // cursor is at left - move scrollbar left
                if (control.AutoScrollPosition.X != 0)
                {
                    control.AutoScrollPosition = 
                        new Point(-control.AutoScrollPosition.X - scrollStepSize, 
                        -control.AutoScrollPosition.Y);
                    repaintControl = true;
                }
            }

            // After any move, the visible part is repainted at once and the thread pauses 50 ms,
            // so repeated mouse-move messages don't scroll faster than the screen shows.
            if (repaintControl)
            {
                control.Invalidate(
                    new Rectangle(-control.AutoScrollPosition.X, -control.AutoScrollPosition.Y, 
                    control.Width, control.Height));
                control.Update();
                System.Threading.Thread.Sleep(50); // some time to see updated screen
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from the driver. It optionally rematches, then builds the
        /// logical element tree (ApplyTableSchema) before creating controls from it (DrawTable),
        /// since DrawTable reads TableElements. The tree view, undo/redo state and failure viewer
        /// are then refreshed, with drawing locked throughout. Failures are traced and rethrown.
        /// </summary>
        private void RefreshTableElements(bool rematch)
        {
            // Flushes pending paints before the redraw lock is taken.
            tableContainer.Update();
            using (new ControlRedrawLock(tableContainer))
            {

                try
                {
                    ShowBusyDialog(TableDesignerForm.REFRESHING_MESSAGE);

                    tableContainer.SuspendLayout();
                    bool showDebugViewer;

                    try
                    {
                        if (rematch)
                        {
                            // Rematching rebuilds the cache that ApplyTableSchema reads its
                            // sections from.
                            mDesignDriver.InitializeMatchCache();
                        }
                        tableContainer.DeselectAllCells();
                        ApplyTableSchema();
                        DrawTable();
                        tvTableSchema.Schema = mDesignDriver.Schema;
                        UpdateControls();
                        showDebugViewer = DisplayMatchFailures();
                    }
                    catch (System.Exception ex)
                    {
                        string message =
                            String.Format(
                                "Unable to refresh table elements, the entire table may not be correctly displayed. rematch={0}",
                                rematch);
                        Diagnostic.TraceError(TraceCategory.WEB, message);
                        Diagnostic.PublishException(ex);
                        throw;
                    }
                    finally
                    {
                        tableContainer.ResumeLayout();
                    }

                    // The view is reset to the top only when no failures are shown; otherwise the
                    // failure viewer's selection decides the position.
                    if (!showDebugViewer)
                    {
                        tableContainer.ScrollToTop();
                    }

                    ReEnableForm();
                }
                finally
                {
                    HideBusyDialog();
                }
            }
        }

        /// <summary>
        /// Shows the failure viewer with its first failure selected when the driver holds any
        /// failures, collapses it otherwise, and returns whether it is shown.
        /// </summary>
        private bool DisplayMatchFailures()
        {
            bool showDebugViewer = mDesignDriver.MatchFailureDetails.Count > 0;
            GridDebuggerSplitContainer.Panel2Collapsed = !showDebugViewer;

            if (showDebugViewer)
            {
                matchDebugViewer.MatchFailureDetails = mDesignDriver.MatchFailureDetails;
                matchDebugViewer.SelectFirstFailure();
            }

            return showDebugViewer;
        }

        /// <summary>
        /// Mirrors the driver's undo and redo availability on both the menu items and the toolbar
        /// buttons.
        /// </summary>
        private void UpdateControls()
        {
            bool canUndo = mDesignDriver.CanUndo;
            bool canRedo = mDesignDriver.CanRedo;

            this.miUndo.Enabled = canUndo;
            this.tbUndo.Enabled = canUndo;
            this.miRedo.Enabled = canRedo;
            this.tbRedo.Enabled = canRedo;
        }

        /// <summary>
        /// Clears and rebuilds the container's logical element list from the cache's top-level
        /// sections, starting at row 0.
        /// </summary>
        private void ApplyTableSchema()
        {
            tableContainer.TableElements.Clear();
            BuildTableSections(mDesignDriver.MatchingCache.TableSections, 0, tableContainer);
        }

        /// <summary>
        /// Fills a container with rows and nested section elements in row order and returns the
        /// index after the last row placed. Example with rows 0 to 9 and one section over rows 3 to
        /// 5: rows 0 to 2 are added, then the section. The recursive call adds rows 3 to 5 into the
        /// section and returns 6. After the loop, rows 6 to 9 are added and 10 is returned.
        /// </summary>
        private int BuildTableSections(IEnumerable<TableMatchCacheSection> tableSections, int firstRow,
                                       ITableElementContainer container)
        {
            int currentRow = firstRow;
            TableSectionElement lastTableSection = null;

            foreach (TableMatchCacheSection tableSection in tableSections)
            {
                if (ShouldDisplayTableSection(tableSection))
                {
                    // Rows between the current position and the start of this section go directly
                    // into the container.
                    AddRowsToContainer(container, currentRow, tableSection.FirstRowIndex - 1);
                    TableSectionElement tableSectionElement = new TableSectionElement(mDesignDriver, tableSection);
                    container.TableElements.Add(tableSectionElement);
                    // Each section starts as the last one; a following section of the same schema
                    // clears that flag on the one before it, so only the last of a consecutive
                    // same-schema run keeps it.
                    tableSectionElement.LastTableSectionInContainer = true;
                    currentRow = BuildTableSections(tableSection.TableSections, tableSectionElement.FirstRowIndex,
                                                    tableSectionElement);

                    if (lastTableSection != null &&
                        lastTableSection.Schema == tableSectionElement.Schema)
                    {
                        lastTableSection.LastTableSectionInContainer = false;
                    }
                    lastTableSection = tableSectionElement;
                }
            }

            // AddRowsToContainer returns its lastRow argument, so adding one gives the next row
            // index; when no rows remain it still returns the container's last row plus one.
            currentRow = AddRowsToContainer(container, currentRow, container.LastRowIndex) + 1;
            return currentRow;
        }

        /// <summary>
        /// While a section is being designed, only sections that enclose the active one or lie
        /// inside it are shown. Example with the active section on rows 4 to 6: sections over rows
        /// 2 to 8 or 5 to 5 are shown, but one over rows 7 to 9 is not. Without an active design
        /// every section is shown.
        /// </summary>
        private bool ShouldDisplayTableSection(TableMatchCacheSection tableSection)
        {
            if (mDesignDriver.DesigningTableSection)
            {
                if (mDesignDriver.ActiveDesignerTableSection.FirstRowIndex >= tableSection.FirstRowIndex &&
                    mDesignDriver.ActiveDesignerTableSection.LastRowIndex <= tableSection.LastRowIndex)
                {
                    return true;
                }
                if (tableSection.FirstRowIndex >= mDesignDriver.ActiveDesignerTableSection.FirstRowIndex &&
                    tableSection.LastRowIndex <= mDesignDriver.ActiveDesignerTableSection.LastRowIndex)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds rows firstRow through lastRow inclusive from the grid's row list, adding nothing
        /// when firstRow exceeds lastRow. Returns lastRow, not a count.
        /// </summary>
        private int AddRowsToContainer(ITableElementContainer container, int firstRow, int lastRow)
        {
            for (int i = firstRow; i <= lastRow; i++)
            {
                container.TableElements.Add(tableContainer.Rows[i]);
            }
            return lastRow;
        }

        /// <summary>
        /// Turns the logical element list into controls. Walking backwards, rows are queued
        /// directly, and consecutive section elements of the same schema are grouped into one
        /// TableSectionContainerElement. A group is queued once a row or a section of another
        /// schema precedes it. maxWidth tracks the widest queued element for the padding panel.
        /// </summary>
        private void DrawTable()
        {
            int maxWidth = 0;
            TableSchemaSection currentTableSchema = null;
            TableSectionContainerElement containerElement = null;
            int rowCount = tableContainer.TableElements.Count;

            //Add all the table elements in reverse order to a secondary collection which is then added to the tablecontainer
            //once complete. This gives much better performance than adding everything in order of appearance. 
            List<Control> controlsToAdd = new List<Control>(rowCount);

            // For controls docked to the top, the one added last is docked topmost, so adding in
            // reverse still shows the first element at the top.
            for (int j = tableContainer.TableElements.Count - 1; j >= 0; j--)
            {
                TableRowElement rowElement = tableContainer.TableElements[j] as TableRowElement;

                if (rowElement != null)
                {
                    //is about to be loose and need to be put in a container
                    if (containerElement != null)
                    {
                        // In reverse order, reaching a row means the pending group has no more
                        // sections, so the group is queued before the row.
                        maxWidth = Math.Max(maxWidth, containerElement.MinimumSize.Width);
                        controlsToAdd.Add(containerElement);
                        containerElement = null;
                    }

                    //append the row to the panel
                    maxWidth = Math.Max(maxWidth,
                                        rowElement.Size.Width + rowElement.Padding.Horizontal + rowElement.Margin.Horizontal);
                    controlsToAdd.Add(rowElement);            

                }
                else if (tableContainer.TableElements[j] is TableSectionElement)
                {
                    TableSectionElement tableSectionElement = (TableSectionElement)tableContainer.TableElements[j];

                    // A schema change starts a new group; the previous group, if any, is queued
                    // first.
                    if (currentTableSchema != tableSectionElement.Schema)
                    {
                        currentTableSchema = tableSectionElement.Schema;
                        if (containerElement != null)
                        {
                            maxWidth = Math.Max(maxWidth, containerElement.MinimumSize.Width);
                            controlsToAdd.Add(containerElement);
                        }
                        containerElement = CreateTableSectionContainer(tableSectionElement);
                    }

                    // Lays out the section's own rows and nested sections before its width is
                    // read.
                    tableSectionElement = DrawTableSection(tableSectionElement);

                    //add the table sect to the panel containing it
                    if (containerElement != null)
                    {
                        // The group widens to fit its widest section plus the inner panel's margin
                        // and padding; its height is left free.
                        int combinedColumnsWidth = tableSectionElement.MinimumSize.Width +
                                                   containerElement.pnlTableSections.Margin.Horizontal +
                                                   containerElement.pnlTableSections.Padding.Horizontal;
                        if (containerElement.MinimumSize.Width < combinedColumnsWidth)
                        {
                            containerElement.MinimumSize = new Size(combinedColumnsWidth, 0);
                            containerElement.MaximumSize = new Size(combinedColumnsWidth, 10000000);
                        }

                        containerElement.pnlTableSections.Controls.Add(tableSectionElement);
                    }
                }
            }

		    controlsToAdd.TrimExcess();

            this.tableContainer.SuspendLayout();
            // All previous controls are removed before the queued ones are added in one AddRange.
            this.tableContainer.Controls.Clear();
            try
            {
                this.tableContainer.Controls.AddRange(controlsToAdd.ToArray());

                //add the outermost table section panel, if any
                if (containerElement != null)
                {
                    // A group still pending after the loop holds the topmost sections; being added
                    // last, it is docked at the top.
                    maxWidth = Math.Max(maxWidth, containerElement.MinimumSize.Width);
                    this.tableContainer.Controls.Add(containerElement);
                }

                //add a padding element to the control collection
                Panel padding = new Panel();
                // A panel 10 pixels high and as wide as the widest element, anchored rather than
                // docked, so it keeps maxWidth as its width in the scrolling container.
                padding.Size = new Size(maxWidth, 10);
                padding.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                padding.TabStop = false;

                this.tableContainer.Controls.Add(padding);
		    }
            catch (System.Exception ex)
            {
                // rowCount counts top-level elements, rows and sections together.
                string message =
                    String.Format(
                        "Unable to add all the table elements. The table may be too large, tableElementCount={0}",
                        rowCount);
                Diagnostic.TraceError(TraceCategory.WEB, message);
                Diagnostic.PublishException(ex);
                throw;
            }
            finally
            {
                this.tableContainer.ResumeLayout();
            }

        }

        /// <summary>
        /// Lays out one section element the way DrawTable lays out the grid, filling its pnlMain
        /// and recursing into nested sections. It then pins the section's width to its widest
        /// content, including the margins and padding of pnlMain and of the section itself. Height
        /// is left to auto-size under the large maximum.
        /// </summary>
        private TableSectionElement DrawTableSection(TableSectionElement tableSection)
        {
            tableSection.SuspendLayout();
            
            int maxWidth = 0;
            TableSchemaSection currentTableSchema = null;
            TableSectionContainerElement containerElement = null;

            tableSection.Dock = DockStyle.Top;
            tableSection.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableSection.AutoSize = true;

            for (int j = tableSection.TableElements.Count - 1; j >= 0; j--)
            {
                if (tableSection.TableElements[j] is TableRowElement)
                {
                    TableRowElement rowElement = (TableRowElement)tableSection.TableElements[j];

                    //is about to be loose and need to be put in a container
                    if (containerElement != null)
                    {
                        // A pending group is complete once a row comes before it; its width is
                        // measured with the section's own margins and padding added.
                        int maxRowWidth = containerElement.MinimumSize.Width + 
                            tableSection.pnlMain.Margin.Horizontal + tableSection.pnlMain.Padding.Horizontal +
                            tableSection.Margin.Horizontal + tableSection.Padding.Horizontal;
                        maxWidth = Math.Max(maxWidth, maxRowWidth);
                        tableSection.pnlMain.Controls.Add(containerElement);
                        containerElement = null;
                    }

                    int rowWidth = rowElement.Size.Width + rowElement.Padding.Horizontal + rowElement.Margin.Horizontal + 
                        tableSection.pnlMain.Margin.Horizontal + tableSection.pnlMain.Padding.Horizontal;
                    maxWidth = Math.Max(maxWidth, rowWidth);
                    //append the row to the panel
                    tableSection.pnlMain.Controls.Add(rowElement);

                }
                else if (tableSection.TableElements[j] is TableSectionElement)
                {
                    TableSectionElement innerTableSection = (TableSectionElement)tableSection.TableElements[j];

                    if (currentTableSchema != innerTableSection.Schema)
                    {
                        currentTableSchema = innerTableSection.Schema;
                        if (containerElement != null)
                        {
                            int width = containerElement.MinimumSize.Width +
                                        tableSection.pnlMain.Margin.Horizontal + tableSection.pnlMain.Padding.Horizontal +
                                        tableSection.Margin.Horizontal + tableSection.Padding.Horizontal;
                            maxWidth = Math.Max(maxWidth, width);
                            tableSection.pnlMain.Controls.Add(containerElement);
                        }
                        containerElement = CreateTableSectionContainer(innerTableSection);
                    }

                    // Recursion lays out the inner section before its width is used.
                    innerTableSection = DrawTableSection(innerTableSection);

                    //add the table sect to the panel containing it
                    if (containerElement != null)
                    {
                        int combinedColumnsWidth = innerTableSection.MinimumSize.Width +
                                                   containerElement.pnlTableSections.Margin.Horizontal +
                                                   containerElement.pnlTableSections.Padding.Horizontal;
                        if (containerElement.MinimumSize.Width < combinedColumnsWidth)
                        {
                            containerElement.MinimumSize = new Size(combinedColumnsWidth, 0);
                            containerElement.MaximumSize = new Size(combinedColumnsWidth, 10000000);
                        }

                        containerElement.pnlTableSections.Controls.Add(innerTableSection);
                    }
                }
            }

            //add the outermost table section panel, if any
            if (containerElement != null)
            {
                // The group still pending after the loop holds the section's first nested
                // sections.
                int width = containerElement.MinimumSize.Width +
                            tableSection.pnlMain.Margin.Horizontal + tableSection.pnlMain.Padding.Horizontal +
                            tableSection.Margin.Horizontal + tableSection.Padding.Horizontal;
                maxWidth = Math.Max(maxWidth, width);
                tableSection.pnlMain.Controls.Add(containerElement);
            }

            // Width is pinned both ways, so the auto-sized section can only grow in height.
            tableSection.MinimumSize = new Size(maxWidth,0);
            tableSection.MaximumSize = new Size(maxWidth, 10000000);

            tableSection.ResumeLayout();
            return tableSection;
        }

        /// <summary>
        /// Creates a docked, auto-sizing group around sections of one schema and routes its delete,
        /// finish, cancel, rename and select events to this form.
        /// </summary>
        private TableSectionContainerElement CreateTableSectionContainer(TableSectionElement tableSection)
        {
            TableSectionContainerElement containerElement = new TableSectionContainerElement(tableSection, mDesignDriver);

            containerElement.SuspendLayout();
            containerElement.Dock = DockStyle.Top;
            containerElement.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            containerElement.AutoSize = true;
            containerElement.ResumeLayout();

            containerElement.Deleted += SchemaPartDeletedEventHandler;
            containerElement.Finished += TableSectionFinishedEventHandler;
            containerElement.Canceled += TableSectionCanceledEventHandler;
            containerElement.NameChanged += SchemaPartNameChangedEventHandler;
            containerElement.Selected += TableSectionSelectedEventHandler;
            return containerElement;
        }

        /// <summary>
        /// Ctrl toggles the clicked cell. Shift extends from mLastSelectedCell to the clicked cell,
        /// or starts fresh when there is no anchor or no selection. A plain click replaces the
        /// selection. Each selecting branch ends in SelectCells, which also covers the drag area
        /// from mSelectionStartCell.
        /// </summary>
        private void ToggleCellSelection(TableCellElement clickedCell)
        {
            //selecting table sections instead of single cells
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                // Deselecting removes the whole span of a merged cell and drops the Shift anchor.
                if (clickedCell.Selected)
                {
                    DeselectCell(clickedCell);
                    mLastSelectedCell = null;
                    return;
                }
                clickedCell.Selected = true;
                mLastSelectedCell = clickedCell;
                SelectCells(clickedCell);
                return;
            }
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                if (tableContainer.SelectedCells.Count == 0 || mLastSelectedCell == null)
                {
                    clickedCell.Selected = true;
                    mLastSelectedCell = clickedCell;
                    SelectCells(clickedCell);
                    return;
                }

                // The range is selected and then captured in mPreSelectedCells, so SelectCells
                // does not clear it again.
                SelectCellsWithinArea(clickedCell, mLastSelectedCell);
                mPreSelectedCells = tableContainer.SelectedCells;
                SelectCells(clickedCell);

                return;
            }

            tableContainer.DeselectAllCells();
            clickedCell.Selected = true;
            mLastSelectedCell = clickedCell;
            SelectCells(clickedCell);
        }

        /// <summary>
        /// Defines a section over the inclusive row range and makes it the active schema part.
        /// </summary>
        private void CreateTableSection(int startRow, int endRow)
        {
            mDesignDriver.DefineSchemaTableSection(startRow, endRow);
            mDesignDriver.SetActiveSchemaPart(mDesignDriver.ActiveDesignerTableSection.Schema);
        }

        private void DeleteSchemaPart(ITableSchemaPart schemaPart)
        {
            mDesignDriver.DeleteSchemaPart(schemaPart);
        }

        /// <summary>
        /// Collects each distinct cell schema among the enabled, active selected cells. A spanning
        /// cell fills several grid slots but has one schema, so duplicates are skipped.
        /// </summary>
        private void DeleteSelectedCells()
        {
            List<TableSchemaCell> cellsToDelete = new List<TableSchemaCell>();

            foreach (TableCellElement cell in tableContainer.SelectedCells)
            {
                if (cell.Schema != null && !cellsToDelete.Contains(cell.Schema) &&
                    cell.Enabled && !cell.Inactive)
                {
                    cellsToDelete.Add(cell.Schema);
                }
            }
            mDesignDriver.DeleteSchemaCells(cellsToDelete);

            tableContainer.Refresh();
        }

        /// <summary>
        /// Collects the distinct row indexes of enabled, active selected cells, removes their row
        /// definitions, then repaints the affected rows.
        /// </summary>
        private void DeleteSelectedRows()
        {
            List<int> rowsToDelete = new List<int>();

            foreach (TableCellElement cell in tableContainer.SelectedCells)
            {
                if (!rowsToDelete.Contains(cell.RowIndex) &&
                    cell.Enabled && !cell.Inactive)
                {
                    rowsToDelete.Add(cell.RowIndex);
                }
            }
            mDesignDriver.DeleteSchemaRows(rowsToDelete);

            RedrawSelectedRows();
        }

        /// <summary>
        /// Defines match cells at the selected positions, then activates the schema of the first
        /// position. Positions are Points with X as column and Y as row, so GetCell receives Y
        /// first as the row. An empty selection still calls the driver and refreshes but activates
        /// nothing.
        /// </summary>
        private void DefineSelectedMatchCells()
        {
            List<Point> cells = GetSelectedCellLocations();

            mDesignDriver.DefineSchemaMatchCells(cells);

            tableContainer.Refresh();
            if (cells.Count == 0)
            {
                return;
            }
            TableMatchCacheCell cell = mDesignDriver.MatchingCache.GetCell(cells[0].Y, cells[0].X);
            mDesignDriver.SetActiveSchemaPart(cell.Schema);
        }

        /// <summary>
        /// Invalidates each selected cell's parent row together with its children, then paints at
        /// once.
        /// </summary>
        private void RedrawSelectedRows()
        {
            foreach (TableCellElement cell in tableContainer.SelectedCells)
            {
                cell.Parent.Invalidate(true);
            }
            tableContainer.Update();
        }

        /// <summary>
        /// Same flow as DefineSelectedMatchCells, for data cells.
        /// </summary>
        private void DefineSelectedDataCells()
        {
            List<Point> cells = GetSelectedCellLocations();

            mDesignDriver.DefineSchemaDataCells(cells);

            tableContainer.Refresh();
            if (cells.Count == 0)
            {
                return;
            }
            TableMatchCacheCell cachedCell = mDesignDriver.MatchingCache.GetCell(cells[0].Y, cells[0].X);
            mDesignDriver.SetActiveSchemaPart(cachedCell.Schema);
        }

        /// <summary>
        /// Skips disabled and inactive cells; the order follows SelectedCells.
        /// </summary>
        private List<Point> GetSelectedCellLocations()
        {
            List<Point> cellLocs = new List<Point>();

            foreach (TableCellElement htmlCell in tableContainer.SelectedCells)
            {
                if (htmlCell.Enabled && !htmlCell.Inactive)
                {
                    cellLocs.Add(new Point(htmlCell.ColumnIndex, htmlCell.RowIndex));
                }
            }
            return cellLocs;
        }

		/// <summary>
		/// Returns the driver's verdict; only a successful rename refreshes the tree, grid,
		/// property grid and matching section groups.
		/// </summary>
		private bool RenameSchemaPart(ITableSchemaPart schemaPart, string newName)
		{
			bool renamed = mDesignDriver.RenameSchemaPart(schemaPart, newName);

			if (renamed)
			{
                UpdateUIAfterSchemaPartChange(schemaPart);
			}

			return renamed;
		}

        /// <summary>
        /// Starts at the form and descends by GetChildAtPoint, converting the screen point into
        /// each control's client coordinates, until no child lies under it. The form's own type is
        /// always first.
        /// </summary>
        private List<Type> GetChildControlTypesFromPoint(Point point)
        {
            List<Type> controlTypes = new List<Type>();

            for (Control childControl = this; childControl != null; childControl = childControl.GetChildAtPoint(childControl.PointToClient(point)))
            {
                controlTypes.Add(childControl.GetType());
            }

            return controlTypes;
        }

        /// <summary>
        /// Same walk, keeping controls whose exact type matches (subclasses are excluded), ordered
        /// outermost first.
        /// </summary>
        private List<Control> GetChildControlsOfType(Type type, Point point)
        {
            List<Control> controls = new List<Control>();

            for (Control childControl = this; childControl != null;
                 childControl = childControl.GetChildAtPoint(childControl.PointToClient(point)))
            {
                if (childControl.GetType() == type)
                {
                    controls.Add(childControl);
                }
                
            }

            return controls;
        }

        /// <summary>
        /// Marks the form busy with a wait cursor and disables the tree, property grid and toolbar.
        /// UserInputAccepted tests that cursor, so the cell handlers ignore input until
        /// ReEnableForm runs.
        /// </summary>
        private void ShowBusyDialog(string message)
        {
            Cursor = Cursors.WaitCursor;
            this.tvTableSchema.Enabled = false;
            this.pgrdSchema.Enabled = false;
            this.tbFileMenu.Enabled = false;
        }

        private void HideBusyDialog()
        {
        }

        /// <summary>
        /// Undoes what ShowBusyDialog set; callers run it only after their work succeeded.
        /// </summary>
        private void ReEnableForm()
        {
            Cursor = Cursors.Default;
            this.tvTableSchema.Enabled = true;
            this.pgrdSchema.Enabled = true;
            this.tbFileMenu.Enabled = true;
        }

        /// <summary>
        /// False while the wait cursor from ShowBusyDialog is set.
        /// </summary>
        private bool UserInputAccepted
        {
            get { return this.Cursor != Cursors.WaitCursor; }
        }

        /// <summary>
        /// Builds a rectangle from the control's Location and Size, maps it to screen coordinates
        /// through the control, and tests the screen point against it.
        /// </summary>
        private static bool PointWithinControl(Control control, Point cursorPosition)
        {
            Rectangle controlRectangle = new Rectangle(control.Location, control.Size);
            controlRectangle = control.RectangleToScreen(controlRectangle);

            return controlRectangle.Contains(cursorPosition);
        }

        /// <summary>
        /// The grid's client area in screen coordinates.
        /// </summary>
        private System.Drawing.Rectangle TableContainerScreenRectangle
        {
            get { return tableContainer.RectangleToScreen(tableContainer.ClientRectangle); }
        }

        /// <summary>
        /// Refuses to save, with a message, while the active section has pending changes or while
        /// some row is not matched by the schema. In the second case the first undefined row is
        /// selected and scrolled into view. Returns true only after the driver has saved.
        /// </summary>
        private bool SaveChanges(bool refresh)
        {
			if (mDesignDriver.PendingChangesInActiveTableSection)
			{
				UIService.ShowMessage(UNSAVED_TABLE_SECTION_CHANGES_EXIST);
				return false;
			}

			if (!mDesignDriver.IsEntireTableDefined)
			{
				// Only that one row stays selected, pointing the user at it.
				tableContainer.DeselectAllCells();
				TableRowElement undefinedRow = tableContainer.Rows[mDesignDriver.FirstUndefinedRowIndex];
				undefinedRow.Selected = true;
				tableContainer.ScrollControlIntoView(undefinedRow);

				UIService.ShowMessage(
					ENTIRE_TABLE_NOT_YET_DEFINED, ENTIRE_TABLE_NOT_YET_DEFINED_CAPTION, MessageBoxButtons.OK);

				tableContainer.ScrollControlIntoView(undefinedRow);
				return false;
			}

			try
			{
				ShowBusyDialog(SAVING_CHANGES_MESSAGE);
				mDesignDriver.SaveChanges();
				ReEnableForm();
			}
			finally
			{
				HideBusyDialog();
			}

			return true;
        }

        /// <summary>
        /// Clears the schema in the driver, refreshes the failure viewer, and points the tree and
        /// property grid at the driver's root schema.
        /// </summary>
        private void ClearTableSchema()
        {
            mDesignDriver.ClearSchema();
            DisplayMatchFailures();
            this.tvTableSchema.SelectedSchemaPart = mDesignDriver.Schema;
            this.pgrdSchema.SelectedObject = this.mDesignDriver.Schema;
        }

        /// <summary>
        /// True as soon as one cell has a cell schema.
        /// </summary>
        private static bool ContainsDefinedCell(IList<TableCellElement> cells)
        {
            foreach (TableCellElement cell in cells)
            {
                if (cell.Schema != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Treats the first and last entries as the row range, so the list must be non-empty and
        /// ordered as SelectedCells returns it.
        /// </summary>
        private bool CanCreateTableSection(IList<TableCellElement> cells)
        {
            return mDesignDriver.CanCreateTableSection(cells[0].RowIndex, cells[cells.Count - 1].RowIndex);
        }

        /// <summary>
        /// True as soon as one cell's row has a row schema.
        /// </summary>
        private static bool ContainsDefinedRow(IList<TableCellElement> cells)
        {
            foreach (TableCellElement cell in cells)
            {
                if (cell.RowMatchingCache.Schema != null)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Grows a grid rectangle, measured in columns and rows, until no cell crosses its border.
        /// A cell that overlaps the area without being inside it is merged in by a union, and the
        /// scan indices are reset so the larger area is checked again. Example: an area at column
        /// 1, row 0 and a cell on row 0 spanning columns 0 to 2 give X 0, width 3. Columns are
        /// scanned from 0, so spans reaching in from the left are caught.
        /// </summary>
        private void FindSelectionArea(ref System.Drawing.Rectangle selectionArea)
        {
            //iterate through all cells in the area and adjust the selection if any cells overlap the selected region
            for (int scanTop = selectionArea.Top; scanTop < selectionArea.Bottom; scanTop++)
            {
                // Rows past the end of the grid end the scan, and short rows end their column scan
                // early.
                if (scanTop >= tableContainer.Rows.Count)
                {
                    break;
                }

                for (int col = 0; col < selectionArea.Right; col++)
                {
                    if (col >= tableContainer.Rows[scanTop].Cells.Count)
                    {
                        break;
                    }

                    TableCellElement currCell = tableContainer.Rows[scanTop].Cells[col];
                    Rectangle currentCellRegion = new Rectangle();
                    currentCellRegion.X = currCell.CellMatchingCache.StartColumn;
                    currentCellRegion.Width = currCell.ColSpan;
                    currentCellRegion.Y = currCell.CellMatchingCache.StartRow;
                    currentCellRegion.Height = currCell.RowSpan;

                    //if there is a cell straddling outside the area, we must expand the area till it no longer overlaps
                    if (selectionArea.IntersectsWith(currentCellRegion) && !selectionArea.Contains(currentCellRegion))
                    {
                        selectionArea = Rectangle.Union(currentCellRegion, selectionArea);
                        scanTop = selectionArea.Top; // enforce restart of outer loop
                        col = 0; // enforce restart of inner loop
                    }
                }
            }
        }

        /// <summary>
        /// Walks the container controls recursively and makes every group of the given section
        /// schema reread its properties; a matched group is not descended into.
        /// </summary>
        private void UpdateGridControlProperties(Control.ControlCollection controls, TableSchemaSection tsSchema)
        {
            foreach (Control ctl in controls)
            {
                TableSectionContainerElement tableSectionContainerElement = ctl as TableSectionContainerElement;
                if (tableSectionContainerElement != null)
                {
                    if (tableSectionContainerElement.Schema == tsSchema)
                    {
                        tableSectionContainerElement.UpdateFromSchema();
                    }
                    else
                    {
                        UpdateGridControlProperties(tableSectionContainerElement.pnlTableSections.Controls, tsSchema);
                    }
                }
                else
                {
                    TableSectionElement tableSectionElement = ctl as TableSectionElement;
                    if (tableSectionElement != null)
                    {
                        UpdateGridControlProperties(tableSectionElement.pnlMain.Controls, tsSchema);
                    }
                }
            }
        }

        /// <summary>
        /// After a schema part changes, refreshes the groups of a changed section, the undo/redo
        /// state, the tree node, the property grid and the grid.
        /// </summary>
        private void UpdateUIAfterSchemaPartChange(ITableSchemaPart schema)
        {
            if (schema is TableSchemaSection)
            {
                UpdateGridControlProperties(tableContainer.Controls, schema as TableSchemaSection);
            }

            UpdateControls();

            tvTableSchema.UpdateSchemaPart(schema);

            pgrdSchema.Refresh();
            tableContainer.Refresh();
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Selects the rectangle between the given cell and mSelectionStartCell (the cell alone
        /// when no drag is running). It then deselects previously selected cells outside that
        /// rectangle unless they are in mPreSelectedCells, so the selection shrinks when a drag
        /// moves back. Section highlights are cleared first and set again by SelectCellsWithinArea.
        /// </summary>
        public void SelectCells(TableCellElement currentCell)
        {
            IList<TableCellElement> preSelectedCells = new List<TableCellElement>();
            if (this.tableContainer.SelectedCells.Count > 0)
            {
                preSelectedCells = this.tableContainer.SelectedCells;
            }
            this.tableContainer.DeselectAllTableSections();
            IList<TableCellElement> selectedElements = SelectCellsWithinArea(currentCell, mSelectionStartCell);
            foreach (TableCellElement childControl in preSelectedCells)
            {
                if (mPreSelectedCells != null)
                {
                    if (!selectedElements.Contains(childControl) && !mPreSelectedCells.Contains(childControl))
                    {
                        childControl.Selected = false;
                    }
                }
                else if (!selectedElements.Contains(childControl))
                {
                    childControl.Selected = false;
                }
            }
            UpdateDesignerToolbarButtons();
            tableContainer.Update();
        }

        /// <summary>
        /// Deselects every grid slot covered by the cell's span; the outer variable named col walks
        /// rows and the inner one named row walks columns. Indexes beyond the grid are skipped.
        /// </summary>
        public void DeselectCell(TableCellElement cell)
        {
            for (int col = cell.CellMatchingCache.StartRow;
                 col <= cell.CellMatchingCache.EndRow && col < tableContainer.Rows.Count;
                 col++)
            {
                for (int row = cell.CellMatchingCache.StartColumn;
                     row <= cell.CellMatchingCache.EndColumn && row < tableContainer.Rows[col].Cells.Count;
                     row++)
                {
                    tableContainer.Rows[col].Cells[row].Selected = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Selects all cells in the rectangle spanned by two cells, after widening it with
        /// FindSelectionArea, and returns them. A null cell is replaced by the other one. Example:
        /// cells at column 3, row 5 and column 1, row 2 give X 1, width 3, Y 2, height 4.
        /// </summary>
        private IList<TableCellElement> SelectCellsWithinArea(TableCellElement cell1, TableCellElement cell2)
        {
            IList<TableCellElement> selectedCells = new List<TableCellElement>();
            if (cell2 == null)
            {
                cell2 = cell1;
            }
            if (cell1 == null)
            {
                cell1 = cell2;
            }

            //find the selection rect and extend it to include other columns if any cells overlap,
            //also finding other rows touched by the overlapping cells and so on,
            //till the selection region does not overlap with any cell outside of it.
            System.Drawing.Rectangle selectionArea = new Rectangle();
            selectionArea.X = Math.Min(cell1.ColumnIndex, cell2.ColumnIndex);
            selectionArea.Width = Math.Abs(cell1.ColumnIndex - cell2.ColumnIndex) + 1;
            selectionArea.Y = Math.Min(cell1.RowIndex, cell2.RowIndex);
            selectionArea.Height = Math.Abs(cell1.RowIndex - cell2.RowIndex) + 1;

            FindSelectionArea(ref selectionArea);

            for (int currRow = selectionArea.Top; (currRow < selectionArea.Bottom); currRow++)
            {
                if (currRow < tableContainer.Rows.Count)
                {
                    var row = tableContainer.Rows[currRow].Cells;
                    for (int currCol = selectionArea.Left; (currCol < selectionArea.Right); currCol++)
                    {
                        if (currCol < row.Count)
                        {
                            // A cell inside a section highlights the group two levels up, past the
                            // pnlTableSections panel the section was added to. While a section is
                            // being designed, only groups starting within the active section's
                            // rows are highlighted.
                            TableSectionElement sec = row[currCol].TableElementContainer as TableSectionElement;
                            if (sec != null)
                            {
                                TableSectionContainerElement sectionElement = sec.Parent.Parent as TableSectionContainerElement;
                                if (sectionElement != null)
                                {
                                    if (mDesignDriver.ActiveDesignerTableSection != null)
                                    {
                                        if (sectionElement.FirstRowIndex >=
                                            mDesignDriver.ActiveDesignerTableSection.FirstRowIndex &&
                                            sectionElement.FirstRowIndex <=
                                            mDesignDriver.ActiveDesignerTableSection.LastRowIndex)
                                        {
                                            sectionElement.Highlighted = true;
                                        }
                                    }
                                    else
                                    {
                                        sectionElement.Highlighted = true;
                                    }
                                }
                            }
                            row[currCol].Selected = true;
                            selectedCells.Add(row[currCol]);
                        }
                        else
                        {
                            // Columns are scanned left to right, so a short row has no more cells
                            // to the right.
                            break; // no point looping through the rest of the row if it doesnt contain enough cells
                        }
                    }
                }
            }
            return selectedCells;
        }

        /// <summary>
        /// Returns unless the refresh button is enabled, so F5 follows the same rule; otherwise it
        /// rematches in the driver and redraws without rebuilding the cache.
        /// </summary>
        private void RefreshMatching()
        {
            if (!tbRefreshMatching.Enabled)
                return;

            try
            {
                ShowBusyDialog(TableDesignerForm.REFRESHING_MESSAGE);

                mDesignDriver.RefreshMatching();

                ReEnableForm();
            }
            finally
            {
                HideBusyDialog();
            }

            RefreshTableElements(false);
        }

		#region Event Handlers

        /// <summary>
        /// Ignored while the form is busy.
        /// </summary>
        private void SaveClickEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
				SaveChanges(true);
            }
        }

        /// <summary>
        /// With unsaved changes, Yes saves and a refused save cancels the close, No closes without
        /// saving, and Cancel keeps the form open. mClosing is set during the save so the
        /// active-section handler skips redrawing.
        /// </summary>
        [Obsolete]
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (mDesignDriver.ContainsUnsavedChanges)
            {
                var choice = UIService.ShowMessage
                    (
                    "Changes have not been saved.\nSave changes before closing?", "Continue?",
                    MessageBoxButtons.YesNoCancel);

                if (choice == DialogResult.Yes)
                {
                    mClosing = true;
                    if (!SaveChanges(false))
                    {
                        e.Cancel = true;
                        mClosing = false;
                    }
                }
                else if (choice == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Removes the message filter and every handler this form attached to the driver, the table
        /// element and the cells, disposes the cells, and drops the references.
        /// </summary>
        [Obsolete]
        protected override void OnClosed(EventArgs e)
        {
            Application.RemoveMessageFilter(this);

            this.mDesignDriver.SchemaPartSelected -= SchemaPartSelectedEventHandler;
            this.mDesignDriver.SchemaChanged -= SchemaChangedEventHandler;
            this.mDesignDriver.ActiveTableSectionChanged -= ActiveTableSectionChangedEventHandler;
            this.mDesignDriver.MatchFailureOccured -= MatchFailureOccuredEventHandler;
            mHtmlTable.Disposed -= TableElementDisposedEventHandler;

            foreach (TableCellElement tableCell in mAllCells)
            {
                tableCell.MouseClick -= CellMouseClickEventHandler;
                tableCell.DoubleClick -= CellDoubleClickEventHandler;
                tableCell.MouseDown -= CellMouseDownEventHandler;
                tableCell.MouseEnter -= CellMouseEnterEventHandler;
                tableCell.MouseLeave -= CellMouseLeaveEventHandler;
                tableCell.MouseHover -= CellMouseHoverEventHandler;
                tableCell.NameChanged -= SchemaPartNameChangedEventHandler;
                tableCell.Dispose();
            }
            mAllCells.Clear();
            mAllCells = null;
            mDesignDriver = null;
            mHtmlTable = null;
            mUIService = null;
            mLastSelectedCell = null;
            mSelectionStartCell = null;
            if (mPreSelectedCells != null)
            {
                mPreSelectedCells.Clear();
                mPreSelectedCells = null;

            }

            base.OnClosed(e);
        }

		private void ExitClickEventHandler(object sender, EventArgs e)
		{
            if (UserInputAccepted)
            {
                Close();
            }
		}

        private void TableElementDisposedEventHandler(object sender, EventArgs e)
        {
            this.CloseFormTableDisposed();
        }

        /// <summary>
        /// The filter is removed while the cell context menu is open, so clicks on its items don't
        /// pass through PreFilterMessage; closing the menu adds it back.
        /// </summary>
        private void TableContextMenuOpeningEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.RemoveMessageFilter(this);
        }

        private void TableContextMenuClosingEventHandler(object sender, ToolStripDropDownClosingEventArgs e)
        {
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Runs the driver's undo inside the busy bracket; redo and revert below follow the same
        /// pattern.
        /// </summary>
        private void UndoClickEventHandler(object sender, EventArgs e)
        {
            try
            {
                ShowBusyDialog(UPDATING_SCHEMA_MESSAGE);
                mDesignDriver.Undo();
                ReEnableForm();
            }
            finally
            {
                HideBusyDialog();
            }
        }

        private void RedoClickEventHandler(object sender, EventArgs e)
        {
            try
            {
                ShowBusyDialog(UPDATING_SCHEMA_MESSAGE);
                mDesignDriver.Redo();
                ReEnableForm();
            }
            finally
            {
                HideBusyDialog();
            }
        }

        private void RevertClickEventHandler(object sender, EventArgs e)
        {
            try
            {
                ShowBusyDialog(UPDATING_SCHEMA_MESSAGE);
                mDesignDriver.Revert();
                ReEnableForm();
            }
            finally
            {
                HideBusyDialog();
            }
        }

        /// <summary>
        /// Shared by the Edit menu item and the tree's TableSchemaDeleted event.
        /// </summary>
        private void ClearTableSchemaEventHandler(object sender, EventArgs e)
        {
            this.ClearTableSchema();
        }

		private void DefineMatchCellClickEventHandler(object sender, EventArgs e)
		{
			this.DefineSelectedMatchCells();
		}    

		private void DefineDataCellClickEventHandler(object sender, EventArgs e)
		{
			this.DefineSelectedDataCells();
		}

        /// <summary>
        /// The section spans the rows of the first and last selected cells; the toolbar button is
        /// enabled only when cells are selected.
        /// </summary>
        private void DefineTableSectionClickEventHandler(object sender, EventArgs e)
        {
            IList<TableCellElement> selectedCells = tableContainer.SelectedCells;
            this.CreateTableSection(selectedCells[0].RowIndex,
                                    selectedCells[selectedCells.Count - 1].RowIndex);
        }
         private void RemoveCellsFromSchemaClickEventHandler(object sender, EventArgs e)
        {
            DeleteSelectedCells();
        }

        private void RemoveRowsFromSchemaClickEventHandler(object sender, EventArgs e)
        {
            DeleteSelectedRows();
        }

		/// <summary>
		/// Sets the event's cancel field when the driver refuses the rename.
		/// </summary>
		private void SchemaPartNameChangedEventHandler(object sender, TableSchemaPartNameChangeEventArgs e)
		{
			e.mCancel = !RenameSchemaPart(e.SchemaPart, e.NewName);
		}

        private void RefreshMatchingClickEventHandler(object sender, EventArgs e)
        {
            RefreshMatching();
        }

        /// <summary>
        /// Finishing and cancelling a section are ignored while the form is busy.
        /// </summary>
        private void TableSectionFinishedEventHandler(object sender, TableSchemaPartActionEventArgs e)
        {
            if (UserInputAccepted)
            {
                mDesignDriver.FinishDesigningCurrentTableSection();
            }
        }

        private void TableSectionCanceledEventHandler(object sender, TableSchemaPartActionEventArgs e)
        {
            if (UserInputAccepted)
            {
                mDesignDriver.RollBack();
            }
        }

		/// <summary>
		/// Acts only when the value's text actually changed. A rejected (Name) is written back to
		/// the old value; otherwise the driver, tree and the rest of the UI are updated with the
		/// edited part.
		/// </summary>
		private void PropertyGridValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e)
		{
			if (e.OldValue == null || !string.Equals(e.OldValue.ToString(), e.ChangedItem.Value.ToString()))
			{
				INameableTableSchemaPart namableSchemaPart = this.pgrdSchema.SelectedObject as INameableTableSchemaPart;
				if (namableSchemaPart != null && e.ChangedItem.Label == "(Name)")
				{
					bool nameValid = this.mDesignDriver.ValidateName(namableSchemaPart, e.ChangedItem.Value.ToString());
					if (!nameValid)
					{
						namableSchemaPart.Name = e.OldValue == null ? null : e.OldValue.ToString();
						this.pgrdSchema.Refresh();
						return;
					}
				}
				ITableSchemaPart schemaPart = pgrdSchema.SelectedObject as ITableSchemaPart;
				mDesignDriver.UpdateSchemaPart(schemaPart);
                this.tvTableSchema.UpdateSchemaPart(schemaPart);
		        UpdateUIAfterSchemaPartChange(schemaPart);
			}
		}

        /// <summary>
        /// Cancels the tree's own selection and lets the driver activate the part; the tree and
        /// property grid are set from the driver's event in SchemaPartSelectedEventHandler.
        /// </summary>
        private void BeforeSchemaPartSelectedEventHandler(object sender, TableSchemaPartSelectedEventArgs e)
        {
            e.Cancel = true;
            mDesignDriver.SetActiveSchemaPart(e.SchemaPart);
        }

        /// <summary>
        /// Activates the clicked group's schema and scrolls the active section's control into view.
        /// </summary>
        private void TableSectionSelectedEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
                TableSectionContainerElement element = (TableSectionContainerElement)sender;
                mDesignDriver.SetActiveSchemaPart(element.Schema);

                tableContainer.ScrollControlIntoView(tableContainer.GetControl(
                                            tableContainer.Controls, mDesignDriver.ActiveDesignerTableSection.Schema));
            }
        }

		/// <summary>
		/// Selects and scrolls to the failing row when it exists in the grid; otherwise only clears
		/// the selection.
		/// </summary>
		private void MatchFailureSelectedEventHandler(object sender, TableSchemaMatchFailureSelectedEventArgs e)
		{
			if (e.TableSchemaMatchFailure.Row < tableContainer.Rows.Count)
			{
			    tableContainer.DeselectAllCells();
                tableContainer.Rows[e.TableSchemaMatchFailure.Row].Selected = true;
                tableContainer.ScrollControlIntoView(tableContainer.Rows[e.TableSchemaMatchFailure.Row]);
			}
            else
            {
                this.tableContainer.DeselectAllCells();
            }
		}

        private void SchemaPartDeletedEventHandler(object sender, TableSchemaPartActionEventArgs e)
        {
            DeleteSchemaPart(e.SchemaPart);
        }

		/// <summary>
		/// Redraws the grid whenever the driver changes the active section, except while the
		/// close-time save runs.
		/// </summary>
		private void ActiveTableSectionChangedEventHandler(object sender, TableSchemaPartActionEventArgs e)
		{
			if (!this.mClosing)
			{
				RefreshTableElements(false);
			}
		}

        /// <summary>
        /// Refreshes the failure viewer whenever the driver reports a failure.
        /// </summary>
        private void MatchFailureOccuredEventHandler(object sender, EventArgs e)
        {
            DisplayMatchFailures();
        }

		/// <summary>
		/// Cell and row parts are selected in the grid, and for a cell, SelectCells also pulls in
		/// the full span of the first selected cell. Sections are not selected as cells. The
		/// property grid and tree always follow, even for null.
		/// </summary>
		private void SchemaPartSelectedEventHandler(object sender, TableSchemaPartActionEventArgs e)
		{
			if (e.SchemaPart != null && !(e.SchemaPart is TableSchemaSection))
			{
				tableContainer.SelectSchemaPart(e.SchemaPart);

				if (e.SchemaPart is TableSchemaCell)
				{
					IList<TableCellElement> cells = tableContainer.SelectedCells;

					if (cells.Count > 0)
					{
						SelectCells(cells[0]);
					}
				}
			}

			pgrdSchema.SelectedObject = e.SchemaPart;
			tvTableSchema.SelectedSchemaPart = e.SchemaPart;
            UpdateDesignerToolbarButtons();
        }

        /// <summary>
        /// A new schema replaces the tree's content and clears the property grid.
        /// </summary>
        private void SchemaChangedEventHandler(object sender, EventArgs e)
        {
            tvTableSchema.Schema = this.mDesignDriver.Schema;
            this.pgrdSchema.SelectedObject = null;
            UpdateControls();
        }

        /// <summary>
        /// A left press starts a drag from this cell. A right press starts one only on an
        /// unselected, active cell, so right-clicking inside a selection keeps it for the context
        /// menu. With Shift or Ctrl held, the current selection is kept as mPreSelectedCells.
        /// </summary>
        private void CellMouseDownEventHandler(object sender, MouseEventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement cell = (TableCellElement)sender;

                if (cell.Enabled)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        mSelectionStartCell = cell;
                        if (((Control.ModifierKeys & Keys.Shift) != 0) || ((Control.ModifierKeys & Keys.Control) != 0))
                            mPreSelectedCells = tableContainer.SelectedCells;
                        mSelectingCells = true;
                        ToggleCellSelection(cell);
                    }
                    else if (e.Button == MouseButtons.Right && !cell.Selected && cell.Enabled && !cell.Inactive)
                    {
                        mSelectionStartCell = cell;
                        if ((Control.ModifierKeys & Keys.Shift) != 0 || (Control.ModifierKeys & Keys.Control) != 0)
                            this.mPreSelectedCells = tableContainer.SelectedCells;
                        mSelectingCells = true;
                        ToggleCellSelection(cell);
                    }
                }
            }
        }
        /// <summary>
        /// A left click without modifiers activates, in order of preference, the cell's schema, the
        /// row's section when the row has a schema, the row's section, or nothing. A right click
        /// opens the cell menu for active cells, with items enabled from the selection; otherwise
        /// it opens the exclude-match menu when the driver allows excluding at that row.
        /// </summary>
        private void CellMouseClickEventHandler(object sender, MouseEventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement clickedCell = (TableCellElement)sender;

                //left-click
                if (e.Button == MouseButtons.Left)
                {
                    if ((Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0)
                    {
                        if (clickedCell.Schema != null)
                        {
                            mDesignDriver.SetActiveSchemaPart(clickedCell.Schema);

                            if (this.mDesignDriver.ActiveDesignerTableSection != null)
                            {
                                Control c = tableContainer.GetControl(this.tableContainer.Controls,
                                                                         this.mDesignDriver.ActiveDesignerTableSection.Schema);

                                // Scrolls to the active section only if focus isn't already inside
                                // it, then to the cell schema's control.
                                if (!c.ContainsFocus)
                                {
                                    this.tableContainer.ScrollControlIntoView(c);
                                }
                            }

                            tableContainer.ScrollControlIntoView(tableContainer.GetControl(tableContainer.Controls, clickedCell.Schema));
                        }
                        else if (clickedCell.RowMatchingCache.Schema != null)
                        {
                            if (clickedCell.RowMatchingCache.TableSection != null)
                            {
                                mDesignDriver.SetActiveSchemaPart(
                                    clickedCell.RowMatchingCache.TableSection.Schema);
                            }

                            // A row schema without a cell schema is shown directly in the tree and
                            // property grid.
                            tvTableSchema.SelectedSchemaPart =
                                clickedCell.RowMatchingCache.Schema;
                            pgrdSchema.SelectedObject =
                                clickedCell.RowMatchingCache.Schema;
                        }
                        else if (clickedCell.RowMatchingCache.TableSection != null)
                        {
                            mDesignDriver.SetActiveSchemaPart(
                                clickedCell.RowMatchingCache.TableSection.Schema);
                            tableContainer.ScrollControlIntoView(tableContainer.GetControl(tableContainer.Controls, mDesignDriver.ActiveDesignerTableSection.Schema));
                        }
                        else
                        {
                            mDesignDriver.SetActiveSchemaPart(null);
                        }
                    }
                }
                //right-click
                else if (e.Button == MouseButtons.Right)
                {

                    if (clickedCell.Enabled && !clickedCell.Inactive)
                    {
                        IList<TableCellElement> cells = tableContainer.SelectedCells;

                        this.miRemoveCellFromSchema.Enabled = ContainsDefinedCell(cells);
                        this.miRemoveRowFromSchema.Enabled = ContainsDefinedRow(cells);
                        this.miDefineTableSection.Enabled = CanCreateTableSection(cells);

                        // Tag records the clicked cell for the menu.
                        this.mnuTableCell.Tag = clickedCell;
                        this.mnuTableCell.Show(clickedCell, e.Location);
                    }
                    else
                    {
                        if (mDesignDriver.CanExcludeMatchedTableSection(clickedCell.RowIndex))
                        {
                            // ExcludeMatchClickEventHandler reads this Tag to find the row.
                            this.mnuExcludeMatch.Tag = clickedCell;
                            this.mnuExcludeMatch.Show(clickedCell, e.Location);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double-click selects the whole row of an active cell and shows the row schema when
        /// there is one.
        /// </summary>
        private void CellDoubleClickEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement clickedCell = (TableCellElement)sender;

                if (clickedCell.Enabled && !clickedCell.Inactive)
                {
                    tableContainer.DeselectAllCells();

                    tableContainer.Rows[clickedCell.RowIndex].Selected = true;

                    if (tableContainer.Rows[clickedCell.RowIndex].Schema != null)
                    {
                        tvTableSchema.SelectedSchemaPart = tableContainer.Rows[clickedCell.RowIndex].Schema;
                        pgrdSchema.SelectedObject = tableContainer.Rows[clickedCell.RowIndex].Schema;

                    }
                }
            }
        }

        /// <summary>
        /// A spanning cell fills several grid slots, and entering any part of it highlights every
        /// slot of the span. During a drag, the selection is extended to this cell.
        /// </summary>
        private void CellMouseEnterEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement cell = (TableCellElement)sender;

                // highlight all parts of the cell
                if (cell.CellMatchingCache.StartColumn != cell.CellMatchingCache.EndColumn ||
                    cell.CellMatchingCache.StartRow != cell.CellMatchingCache.EndRow)
                {
                    for (int row = cell.CellMatchingCache.StartRow;
                         row <= cell.CellMatchingCache.EndRow && row < tableContainer.Rows.Count;
                         row++)
                    {
                        for (int col = cell.CellMatchingCache.StartColumn;
                             col <= cell.CellMatchingCache.EndColumn && col < tableContainer.Rows[row].Cells.Count;
                             col++)
                        {
                            tableContainer.Rows[row].Cells[col].SetFocused(true);
                        }
                    }
                }

                if (mSelectingCells && mSelectionStartCell != null)
                {
                    SelectCells((TableCellElement)sender);
                }
            }
        }

        /// <summary>
        /// Clears the span highlight set on mouse enter.
        /// </summary>
        private void CellMouseLeaveEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement cell = (TableCellElement)sender;


                // remove the highlight from all parts of the cell
                if (cell.CellMatchingCache.StartColumn != cell.CellMatchingCache.EndColumn ||
                    cell.CellMatchingCache.StartRow != cell.CellMatchingCache.EndRow)
                {
                    for (int row = cell.CellMatchingCache.StartRow;
                         row <= cell.CellMatchingCache.EndRow && row < tableContainer.Rows.Count;
                         row++)
                    {
                        for (int col = cell.CellMatchingCache.StartColumn;
                             col <= cell.CellMatchingCache.EndColumn && col < tableContainer.Rows[row].Cells.Count;
                             col++)
                        {
                            tableContainer.Rows[row].Cells[col].SetFocused(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On hover, sets the tooltip from the cell's own text.
        /// </summary>
        private void CellMouseHoverEventHandler(object sender, EventArgs e)
        {
            if (UserInputAccepted)
            {
                TableCellElement clickedCell = (TableCellElement)sender;

                toolTip.SetToolTip(clickedCell, clickedCell.ToolTipText);
            }
        }

        /// <summary>
        /// Deletes the active section's schema; the toolbar button is enabled only while a section
        /// is being designed.
        /// </summary>
        private void RemoveTableSectionFromSchemaClickEventHandler(object sender, EventArgs e)
        {
            mDesignDriver.DeleteSchemaTableSection(mDesignDriver.ActiveDesignerTableSection.Schema);
        }

        /// <summary>
        /// Works on the cell stored in the exclude menu's Tag by the right-click handler.
        /// </summary>
        private void ExcludeMatchClickEventHandler(object sender, EventArgs e)
        {
            TableCellElement clickedCell = (TableCellElement)mnuExcludeMatch.Tag;
            mDesignDriver.ExcludeMatchedTableSection(clickedCell.RowIndex);
        }

        #endregion

        #region Property Definitions

        /// <summary>
        /// The IUIService obtained in the constructor.
        /// </summary>
        private IUIService UIService
        {
            [System.Diagnostics.DebuggerStepThrough]get { return this.mUIService; }
        }
        /// <summary>
        /// Runs when the hidden browser finishes loading the table HTML. On the first success it
        /// builds the driver over the browser's DOM table and the original element, subscribes to
        /// the driver's events, builds the rows and draws the grid with a fresh match. Exceptions
        /// are traced and published, not rethrown, leaving mInitialized false.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                if (!this.mInitialized)
                {
                    // Paints the form before the lengthy build.
                    this.Update();

                    // The body's first child is the table, because the constructor put only the
                    // table's HTML in the body.
                    DomTable htmlTable = new DomTable(webBrowser.Document.Body.FirstChild.DomElement);
                    this.mDesignDriver = new TableDesignerDriver(htmlTable, mHtmlTable);

                    // These subscriptions are undone in OnClosed.
                    mDesignDriver.SchemaPartSelected += SchemaPartSelectedEventHandler;
                    mDesignDriver.SchemaChanged += SchemaChangedEventHandler;
                    mDesignDriver.ActiveTableSectionChanged += ActiveTableSectionChangedEventHandler;
                    mDesignDriver.MatchFailureOccured += MatchFailureOccuredEventHandler;

                    InitializeTableStructure();
                    // InitializeTableStructure has to run first, because RefreshTableElements
                    // places the rows it created.
                    RefreshTableElements(true);

                    mInitialized = true;
                }
            }
            catch (System.Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.WEB, "Unable to create a table, based on the target HTML table, for the designer to use.");
                Diagnostic.PublishException(ex);
            }
        }

        #endregion

    }
}
