/*
 * Wraps a data grid control so callers can read cell values, select and click cells or rows, and
 * subscribe to grid events. Every property and method gets the grid interface by casting the
 * inherited ControlTarget. When that cast yields null, the member returns a neutral value (0, -1,
 * an empty string or table, false) or does nothing, instead of throwing. Events work on two
 * levels: subscriber delegates sit in the inherited Events list under the static object keys, and
 * this class hooks its own On... handlers onto the target's matching events, which re-raise
 * through FireEventAsynchronously under the same key. RegisterEvents and UnregisterEvents replay
 * that hookup in bulk for every key that has subscribers, so each subscription one adds is removed
 * only by the other.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Controls;
using RaltaRix.DotNetControls;
using DataGridCell = RaltaRix.DotNetControls.DataGridCell;

#pragma warning disable CA1405, CA1720, CA1768

namespace RaltaRix.Adapters.DataGrid
{
    /// <summary>
	/// Represents a <see cref="Control"/> that is interaced with using a mouse or a keyboard.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.DataGridView))]
	public class DataGrid : Controls.Control
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGrid"/> class.
        /// </summary>
        public DataGrid() : base() { }

        #endregion

        #region static Fields

        #region Events

        //----- FIELD -----

        [EventName("CellClicking")]
        protected static readonly object DataGridCellClickingEvent = new object();

        //----- FIELD -----

        [EventName("CellClicked")]
        protected static readonly object DataGridCellClickedEvent = new object();

        //----- FIELD -----

        [EventName("CellDoubleClicking")]
        protected static readonly object DataGridCellDoubleClickingEvent = new object();

        //----- FIELD -----

        [EventName("CellDoubleClicked")]
        protected static readonly object DataGridCellDoubleClickedEvent = new object();

        //----- FIELD -----

        [EventName("CellRightClicking")]
        protected static readonly object DataGridCellRightClickingEvent = new object();

        //----- FIELD -----

        [EventName("CellRightClicked")]
        protected static readonly object DataGridCellRightClickedEvent = new object();

        //----- FIELD -----

        [EventName("CellRightDoubleClicking")]
        protected static readonly object DataGridCellRightDoubleClickingEvent = new object();

        //----- FIELD -----

        [EventName("CellRightDoubleClicked")]
        protected static readonly object DataGridCellRightDoubleClickedEvent = new object();

        //----- FIELD -----

        [EventName("SelectionChanged")]
        protected static readonly object DataGridSelectionChangedEvent = new object();

        //----- FIELD -----

        [EventName("ItemChanged")]
        protected static readonly object DataGridCellValueChangedEvent = new object();

        #endregion

        #endregion

        #region Properties

        #region "RowCount" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the number of rows currently in the data grid.")]
        public int RowCount
        {
            get
            {
                // The cast is redone on each read, so the count follows whatever ControlTarget
                // holds at that moment. With no grid target the grid reports zero rows rather than
                // throwing.
                return DataGridTarget is not null ? DataGridTarget.RowCount : 0;
            }

        }

        #endregion

        #region "ColumnCount" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the number of columns currently in the data grid.")]
        public int ColumnCount
        {
            get
            {
                // Pairs with RowCount: with no target the count is zero, so a loop from 0 to
                // ColumnCount - 1 runs no iterations.
                return DataGridTarget is not null ? DataGridTarget.ColumnCount : 0;
            }

        }

        #endregion

        #region "SelectedCell" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the Selected Cell in the data grid.")]
        public DataGridCell SelectedCell
        {
            get
            {
                // Without a target the result is a cell at row -1, column -1, which callers can
                // test to mean nothing is selected. A new value is built on every call.
                return DataGridTarget is not null ? DataGridTarget.SelectedCell : new DataGridCell(-1, -1);
            }

        }

        #endregion

        #region "SelectedCells" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the Selected Cells in the data grid.")]
        public DataTable SelectedCells
        {
            get
            {
                // The fallback is a new, empty DataTable named SelectedCells with no columns or
                // rows. Callers always get a non-null table whose Rows.Count is 0, and changes to
                // it reach no grid.
                return DataGridTarget is not null ? DataGridTarget.SelectedCells : new DataTable("SelectedCells");
            }

        }

        #endregion

        #region "SelectedRow" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Returns the index of the selected row.")]
        public int SelectedRow
        {
            get
            {
                // -1 means no selected row when the target is missing, the same row index the
                // SelectedCell fallback uses.
                return DataGridTarget is not null ? DataGridTarget.SelectedRow : -1;
            }

        }

        #endregion

        #region "SelectedRows" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Returns a DataTable of the selected rows.")]
        public DataTable SelectedRows
        {
            get
            {
                // Same fallback pattern as SelectedCells: an empty, non-null table, here named
                // SelectedRows.
                return DataGridTarget is not null ? DataGridTarget.SelectedRows : new DataTable("SelectedRows");
            }

        }

        #endregion

        #region "MultiSelect" Property

        //------ PROPERTY --------

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Returns whether multiple rows can be selected.")]
        public bool MultiSelect
        {
            get
            {
                // Without a target, multi-select is reported as off.
                return DataGridTarget is not null ? DataGridTarget.MultiSelect : false;
            }

        }

        #endregion

        #region "DataGridTarget" Property

        /// <summary>
        /// Every public member reads this property, in most of them twice: once for the null test
        /// and once for the call.
        /// </summary>
        private IDataGridTarget DataGridTarget
        {
            get
            {
                // The as-cast gives null both when ControlTarget is null and when it holds an
                // object that does not implement IDataGridTarget. Each member below treats both
                // cases the same way through its null check, and nothing is cached, so a changed
                // ControlTarget takes effect at once.
                return ControlTarget as IDataGridTarget;
            }

        }

        #endregion

        #endregion

        #region Methods

        #region Public Methods

        #region "GetCellValue" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the value of the given cell.")]
        public string GetCellValue(int row, int column)
        {
            // A missing target yields an empty string, the same as any empty text the target might
            // return. Only the column-name overload with an out reason reports why a read failed.
            return DataGridTarget is not null ? DataGridTarget.GetCellValue(row, column) : string.Empty;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the value of the given cell.")]
        public string GetCellValue(int row, int column, int length)
        {
            // The length argument is passed through unchanged; how it shapes the returned text is
            // left to the target.
            return DataGridTarget is not null ? DataGridTarget.GetCellValue(row, column, length) : string.Empty;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Gets the value of the given cell.")]
        public string GetCellValue(int row, string columnName, out string reason)
        {
            // An out parameter must be assigned on every path, so it is preset to the no-target
            // message. When a target exists, the call below overwrites it with the target's own
            // reason.
            reason = "DataGridTarget is null";

           // Example: with no grid target, GetCellValue(3, "Name", out r) returns an empty string
           // and r reads "DataGridTarget is null".
           return DataGridTarget is not null ? DataGridTarget.GetCellValue(row, columnName, out reason) : string.Empty;            
            
        }

        //------ PROPERTY --------

        [Category("Data")]
        [Description("Gets an object representing the collection of the items representing the column names.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public string[] ColumnNames
        {
            get
            {
                // Unlike the other members, this returns null rather than an empty array when
                // there is no target, so callers must null-check before reading Length or
                // iterating.
                return DataGridTarget is not null ? DataGridTarget.GetColumnNames() : null ;
            }

        }

        #endregion

        #region "SetCellValue" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Sets the value of the given cell.")]
        public void SetCellValue(int row, int column, string value)
        {
            // A write with no target is ignored with no exception and no status, so only reading
            // the cell back confirms it.
            if (DataGridTarget is not null)
                DataGridTarget.SetCellValue(row, column, value);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Sets the value of the given cell.")]
        public void SetCellValue(int row, string columnName, string value)
        {
            // Same as the index-based overload, but the column is given by name; resolving the
            // name is left to the target.
            if (DataGridTarget is not null)
                DataGridTarget.SetCellValue(row, columnName, value);
        }

        #endregion

        #region "ClickCell" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Clicks the given cell.")]
        public void ClickCell(int row, int column)
        {
            // With no target nothing happens. The void click overloads give no way to learn
            // whether a click took place.
            if (DataGridTarget is not null)
                DataGridTarget.ClickCell(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Clicks the given cell.")]
        public void ClickCell(int row, string columnName)
        {
            // Column chosen by name instead of index; otherwise identical to the overload above.
            if (DataGridTarget is not null)
                DataGridTarget.ClickCell(row, columnName);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Clicks the given cell.")]
        public void ClickCellByText(string columnName, string searchValue)
        {
            // Gives nothing back; the overload below returns success and a reason.
            if (DataGridTarget is not null)
                DataGridTarget.ClickCellByText(columnName, searchValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Clicks the given cell.")]
        public bool ClickCellByText(string columnName, string searchValue, out string reason)
        {
            // Both outputs start with the failure answer: result is false and reason holds the
            // no-target message. They are already correct if there is no target.
            bool result = false;
            reason = "DataGridTarget is null.";

            // When a target exists, both values are replaced by what the target reports, so the
            // preset message never appears after a target has answered.
            if (DataGridTarget is not null)
                result = DataGridTarget.ClickCellByText(columnName, searchValue, out reason);

            // Example: with no target, ClickCellByText("Id", "42", out r) returns false and r is
            // "DataGridTarget is null.".
            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Clicks the given row.")]
        public void ClickRow(int row)
        {
            // Acts on a whole row by index rather than on a single cell.
            if (DataGridTarget is not null)
                DataGridTarget.ClickRow(row);
        }

        #endregion

        #region "DoubleClickCell" Method

        /// <summary>
        /// Marked Advanced, while the text-search double-click overloads further down are Default.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Double Clicks the given cell.")]
        public void DoubleClickCell(int row, int column)
        {
            // Silently skipped when there is no target.
            if (DataGridTarget is not null)
                DataGridTarget.DoubleClickCell(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Double Clicks the given cell.")]
        public void DoubleClickCell(int row, string columnName)
        {
            // Column chosen by name; otherwise the same as the index overload.
            if (DataGridTarget is not null)
                DataGridTarget.DoubleClickCell(row, columnName);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Double-clicks the given cell.")]
        public void DoubleClickCellByText(string columnName, string searchValue)
        {
            // Void form: whether a matching cell was found is not returned.
            if (DataGridTarget is not null)
                DataGridTarget.DoubleClickCellByText(columnName, searchValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Double-clicks the given cell.")]
        public bool DoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            // Same no-target defaults as ClickCellByText with a reason: false plus the preset
            // message. Both are overwritten once a target answers.
            bool result = false;
            reason = "DataGridTarget is null.";

            if (DataGridTarget is not null)
                result = DataGridTarget.DoubleClickCellByText(columnName, searchValue, out reason);

            // Returns false without a target even if searchValue would match.
            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Double-clicks the given row.")]
        public void DoubleClickRow(int row)
        {
            // Double-clicks a whole row by index.
            if (DataGridTarget is not null)
                DataGridTarget.DoubleClickRow(row);
        }

        #endregion

        #region "RightClickCell" Method

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right-clicks the given cell.")]
        public void RightClickCell(int row, int column)
        {
            // Index-based right-click; a no-op without a target.
            if (DataGridTarget is not null)
                DataGridTarget.RightClickCell(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right-clicks the given cell.")]
        public void RightClickCell(int row, string columnName)
        {
            // Name-based variant of the right-click above.
            if (DataGridTarget is not null)
                DataGridTarget.RightClickCell(row, columnName);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Right-clicks the given cell.")]
        public void RightClickCellByText(string columnName, string searchValue)
        {
            // Result-free form; use the reason overload to learn whether a match was clicked.
            if (DataGridTarget is not null)
                DataGridTarget.RightClickCellByText(columnName, searchValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Right-clicks the given cell.")]
        public bool RightClickCellByText(string columnName, string searchValue, out string reason)
        {
            // Preset failure values, the same pattern as the other ByText overloads with a reason.
            bool result = false;
            reason = "DataGridTarget is null.";

            if (DataGridTarget is not null)
                result = DataGridTarget.RightClickCellByText(columnName, searchValue, out reason);

            // Example: no target gives false with reason "DataGridTarget is null.".
            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Right-clicks the given row.")]
        public void RightClickRow(int row)
        {
            // Right-clicks a whole row by index.
            if (DataGridTarget is not null)
                DataGridTarget.RightClickRow(row);
        }

        #endregion

        #region "RightDoubleClickCell" Method

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right Double clicks the given cell.")]
        public void RightDoubleClickCell(int row, int column)
        {
            // Every overload in this right-double-click group is marked Advanced, including the
            // text-search ones, unlike the Default text-search forms in the click, double-click
            // and right-click groups.
            if (DataGridTarget is not null)
                DataGridTarget.RightDoubleClickCell(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right Double clicks the given cell.")]
        public void RightDoubleClickCell(int row, string columnName)
        {
            // Name-based column; a no-op without a target.
            if (DataGridTarget is not null)
                DataGridTarget.RightDoubleClickCell(row, columnName);
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right Double clicks the given cell.")]
        public void RightDoubleClickCellByText(string columnName, string searchValue)
        {
            // Returns nothing; the next overload reports success and a reason.
            if (DataGridTarget is not null)
                DataGridTarget.RightDoubleClickCellByText(columnName, searchValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right Double clicks the given cell.")]
        public bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            // Reason starts at the no-target message and is replaced only when a target exists.
            reason = "DataGridTarget is null.";

            if (DataGridTarget is not null)
                result = DataGridTarget.RightDoubleClickCellByText(columnName, searchValue, out reason);

            // Without a target this is always false.
            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Right Double clicks the given row.")]
        public void RightDoubleClickRow(int row)
        {
            // Right-double-clicks a whole row by index.
            if (DataGridTarget is not null)
                DataGridTarget.RightDoubleClickRow(row);
        }

        #endregion

        #region "SelectCell" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given cell.")]
        public void SelectCell(int row, int column)
        {
            // Selection does not click, so no click events are triggered by this method itself;
            // whether the target raises SelectionChanged is up to the target.
            if (DataGridTarget is not null)
                DataGridTarget.SelectCell(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given cell.")]
        public void SelectCell(int row, string columnName)
        {
            // Column chosen by name; otherwise the same as the index overload.
            if (DataGridTarget is not null)
                DataGridTarget.SelectCell(row, columnName);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given cell.")]
        public void SelectCell(DataGridCell cell)
        {
            // Takes a DataGridCell value, such as one read from SelectedCell, so a saved selection
            // can be applied again. This method does no range check: a cell at (-1, -1) is passed
            // to the target unchanged.
            if (DataGridTarget is not null)
                DataGridTarget.SelectCell(cell);
        }

        #endregion

        #region "SelectCells" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given cells.")]
        public void SelectCells(DataTable cells)
        {
            // The table goes to the target unchanged, and its expected layout is set by the
            // target. SelectedCells returns a DataTable that can be passed back here.
            if (DataGridTarget is not null)
                DataGridTarget.SelectCells(cells);
        }

        #endregion

        #region "SelectRow" Method

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given row.")]
        public void SelectRow(int row)
        {
            if (DataGridTarget is not null)
                DataGridTarget.SelectRow(row);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects the given rows.")]
        public void SelectRows(string rows)
        {
            // rows arrives as one string and is forwarded without parsing; its format is defined
            // by the target.
            if (DataGridTarget is not null)
                DataGridTarget.SelectRows(rows);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects a row based on a column name & cells text.")]
        public void SelectRowByText(string columnName, string searchValue)
        {
            // Selects by content rather than index, and returns no result.
            if (DataGridTarget is not null)
                DataGridTarget.SelectRowByText(columnName, searchValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Selects a row based on a column name & cells text.")]
        public bool SelectRowByText(string columnName, string searchValue, out string reason)
        {
            // Preset failure values for the no-target path.
            bool result = false;
            // This message has no trailing period, unlike the click overloads, so callers
            // comparing reason text must allow for both forms.
            reason = "DataGridTarget is null";

            if (DataGridTarget is not null)
                result = DataGridTarget.SelectRowByText(columnName, searchValue, out reason);

            // Example: no target gives false with reason "DataGridTarget is null".
            return result;
        }

        #endregion

        #endregion

        #region Protected Methods

        #region "RegisterEvents()" Method

        /// <summary>
        /// Rebuilds, for every event key that already has subscribers, the link from the target's
        /// event to this adapter's forwarding handler, after the base class has registered its own
        /// events.
        /// </summary>
        protected override void RegisterEvents()
        {
            // Runs the base registration first, so inherited events are hooked before the
            // grid-specific ones.
            base.RegisterEvents();

            // Indexing an EventHandlerList by a key with no delegates returns null, so each check
            // below subscribes only to target events that someone is listening to here. Each
            // subscription dereferences DataGridTarget directly, so a grid target must be present
            // whenever any grid event has subscribers.
            EventHandlerList items = Events;

            // Example: after one handler is added to CellClicking, its key holds a delegate, so
            // OnCellClicking is attached to the target's CellClicking; the other nine keys are
            // null and skipped.
            if (items[DataGridCellClickingEvent] != null)
                DataGridTarget.CellClicking += new DataGridTargetEventHandler(OnCellClicking);
            if (items[DataGridCellClickedEvent] != null)
                DataGridTarget.CellClicked += new DataGridTargetEventHandler(OnCellClicked);
            if (items[DataGridCellDoubleClickingEvent] != null)
                DataGridTarget.CellDoubleClicking += new DataGridTargetEventHandler(OnCellDoubleClicking);
            if (items[DataGridCellDoubleClickedEvent] != null)
                DataGridTarget.CellDoubleClicked += new DataGridTargetEventHandler(OnCellDoubleClicked);
            if (items[DataGridCellRightClickingEvent] != null)
                DataGridTarget.CellRightClicking += new DataGridTargetEventHandler(OnCellRightClicking);
            if (items[DataGridCellRightClickedEvent] != null)
                DataGridTarget.CellRightClicked += new DataGridTargetEventHandler(OnCellRightClicked);
            if (items[DataGridCellRightDoubleClickingEvent] != null)
                DataGridTarget.CellRightDoubleClicking += new DataGridTargetEventHandler(OnCellRightDoubleClicking);
            if (items[DataGridCellRightDoubleClickedEvent] != null)
                DataGridTarget.CellRightDoubleClicked += new DataGridTargetEventHandler(OnCellRightDoubleClicked);
            if (items[DataGridSelectionChangedEvent] != null)
                DataGridTarget.SelectionChanged += new DataGridTargetEventHandler(OnDataGridSelectionChanged);
            // The key tested here is the one tagged ItemChanged; it backs the public
            // CellValueChanged event.
            if (items[DataGridCellValueChangedEvent] != null)
                DataGridTarget.CellValueChanged += new DataGridTargetEventHandler(OnDataGridCellValueChanged);
        }


        #endregion

        #region "UnregisterEvents()" Method

        /// <summary>
        /// Mirror of RegisterEvents: for each key with subscribers, it detaches the forwarding
        /// handler from the matching target event.
        /// </summary>
        protected override void UnregisterEvents()
        {
            // Base unregistration runs first, the same order RegisterEvents uses.
            base.UnregisterEvents();

            EventHandlerList items = Events;

            // A newly built delegate still removes the earlier one, because delegate equality
            // compares the target object and method, not the delegate instance.
            if (items[DataGridCellClickingEvent] != null)
                DataGridTarget.CellClicking -= new DataGridTargetEventHandler(OnCellClicking);
            if (items[DataGridCellClickedEvent] != null)
                DataGridTarget.CellClicked -= new DataGridTargetEventHandler(OnCellClicked);
            if (items[DataGridCellDoubleClickingEvent] != null)
                DataGridTarget.CellDoubleClicking -= new DataGridTargetEventHandler(OnCellDoubleClicking);
            if (items[DataGridCellDoubleClickedEvent] != null)
                DataGridTarget.CellDoubleClicked -= new DataGridTargetEventHandler(OnCellDoubleClicked);
            if (items[DataGridCellRightClickingEvent] != null)
                DataGridTarget.CellRightClicking -= new DataGridTargetEventHandler(OnCellRightClicking);
            if (items[DataGridCellRightClickedEvent] != null)
                DataGridTarget.CellRightClicked -= new DataGridTargetEventHandler(OnCellRightClicked);
            if (items[DataGridCellRightDoubleClickingEvent] != null)
                DataGridTarget.CellRightDoubleClicking -= new DataGridTargetEventHandler(OnCellRightDoubleClicking);
            if (items[DataGridCellRightDoubleClickedEvent] != null)
                DataGridTarget.CellRightDoubleClicked -= new DataGridTargetEventHandler(OnCellRightDoubleClicked);
            if (items[DataGridSelectionChangedEvent] != null)
                DataGridTarget.SelectionChanged -= new DataGridTargetEventHandler(OnDataGridSelectionChanged);
            if (items[DataGridCellValueChangedEvent] != null)
                DataGridTarget.CellValueChanged -= new DataGridTargetEventHandler(OnDataGridCellValueChanged);
        }

        #endregion

        #endregion

        #region Protected Event Methods

        /// <summary>
        /// Each On... handler passes the target's args unchanged to FireEventAsynchronously under
        /// the key of the same name; this is how target events reach subscribers of this adapter's
        /// events. The sender from the target is not passed on.
        /// </summary>
        protected void OnCellClicking(object sender, DataGridEventArgs args)
        {
            FireEventAsynchronously(DataGridCellClickingEvent, args);
        }

        /// <summary>
        /// Forwards under the CellClicked key.
        /// </summary>
        protected void OnCellClicked(object sender, DataGridEventArgs args)
        {
            FireEventAsynchronously(DataGridCellClickedEvent, args);
        }

        protected void OnCellDoubleClicking(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellDoubleClicking key.
            FireEventAsynchronously(DataGridCellDoubleClickingEvent, args);
        }

        protected void OnCellDoubleClicked(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellDoubleClicked key.
            FireEventAsynchronously(DataGridCellDoubleClickedEvent, args);
        }

        protected void OnCellRightClicking(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellRightClicking key.
            FireEventAsynchronously(DataGridCellRightClickingEvent, args);
        }

        protected void OnCellRightClicked(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellRightClicked key.
            FireEventAsynchronously(DataGridCellRightClickedEvent, args);
        }

        protected void OnCellRightDoubleClicking(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellRightDoubleClicking key.
            FireEventAsynchronously(DataGridCellRightDoubleClickingEvent, args);
        }

        protected void OnCellRightDoubleClicked(object sender, DataGridEventArgs args)
        {
            // Forwards under the CellRightDoubleClicked key.
            FireEventAsynchronously(DataGridCellRightDoubleClickedEvent, args);
        }

        /// <summary>
        /// Takes plain EventArgs rather than DataGridEventArgs; the args are still forwarded
        /// unchanged.
        /// </summary>
        protected void OnDataGridSelectionChanged(object sender, EventArgs args)
        {
            FireEventAsynchronously(DataGridSelectionChangedEvent, args);
        }

        /// <summary>
        /// Also takes plain EventArgs, and forwards under the key tagged ItemChanged.
        /// </summary>
        protected void OnDataGridCellValueChanged(object sender, EventArgs args)
        {
            FireEventAsynchronously(DataGridCellValueChangedEvent, args);
        }

        #endregion

        #endregion

        #region Events

        #region "CellClicking" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when clicking a cell with the mouse.")]
        public event DataGridTargetEventHandler CellClicking
        {
            // The add accessor hands AddEventHandler the key, the subscriber and a delegate that
            // hooks OnCellClicking onto the target. Remove does the reverse through
            // RemoveEventHandler. When those delegates run is decided by the inherited helpers,
            // and each one dereferences DataGridTarget directly.
            add { AddEventHandler(DataGridCellClickingEvent, value, delegate() { DataGridTarget.CellClicking += new DataGridTargetEventHandler(OnCellClicking); }); }
            remove { RemoveEventHandler(DataGridCellClickingEvent, value, delegate() { DataGridTarget.CellClicking -= new DataGridTargetEventHandler(OnCellClicking); }); }
        }

        #endregion

        #region "CellClicked" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when a cell is clicked with the mouse.")]
        public event DataGridTargetEventHandler CellClicked
        {
            // Same add and remove pattern, keyed on DataGridCellClickedEvent and hooked to the
            // target's CellClicked.
            add { AddEventHandler(DataGridCellClickedEvent, value, delegate() { DataGridTarget.CellClicked += new DataGridTargetEventHandler(OnCellClicked); }); }
            remove { RemoveEventHandler(DataGridCellClickedEvent, value, delegate() { DataGridTarget.CellClicked -= new DataGridTargetEventHandler(OnCellClicked); }); }
        }

        #endregion

        #region "CellDoubleClicking" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when double-clicking a cell with the mouse.")]
        public event DataGridTargetEventHandler CellDoubleClicking
        {
            // Double-click-in-progress event; the same pattern with its own key and forwarding
            // handler.
            add { AddEventHandler(DataGridCellDoubleClickingEvent, value, delegate() { DataGridTarget.CellDoubleClicking += new DataGridTargetEventHandler(OnCellDoubleClicking); }); }
            remove { RemoveEventHandler(DataGridCellDoubleClickingEvent, value, delegate() { DataGridTarget.CellDoubleClicking -= new DataGridTargetEventHandler(OnCellDoubleClicking); }); }
        }

        #endregion

        #region "CellDoubleClicked" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when a cell is double-clicked with the mouse.")]
        public event DataGridTargetEventHandler CellDoubleClicked
        {
            // Keyed on DataGridCellDoubleClickedEvent and forwarded through OnCellDoubleClicked.
            add { AddEventHandler(DataGridCellDoubleClickedEvent, value, delegate() { DataGridTarget.CellDoubleClicked += new DataGridTargetEventHandler(OnCellDoubleClicked); }); }
            remove { RemoveEventHandler(DataGridCellDoubleClickedEvent, value, delegate() { DataGridTarget.CellDoubleClicked -= new DataGridTargetEventHandler(OnCellDoubleClicked); }); }
        }

        #endregion

        #region "CellRightClicking" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when right clicking a cell with the mouse.")]
        public event DataGridTargetEventHandler CellRightClicking
        {
            // Right-click-in-progress event, linked to the target's CellRightClicking.
            add { AddEventHandler(DataGridCellRightClickingEvent, value, delegate() { DataGridTarget.CellRightClicking += new DataGridTargetEventHandler(OnCellRightClicking); }); }
            remove { RemoveEventHandler(DataGridCellRightClickingEvent, value, delegate() { DataGridTarget.CellRightClicking -= new DataGridTargetEventHandler(OnCellRightClicking); }); }
        }

        #endregion

        #region "CellRightClicked" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when a cell is clicked with the mouse.")]
        public event DataGridTargetEventHandler CellRightClicked
        {
            // Keyed on DataGridCellRightClickedEvent, so its subscribers receive only right-click
            // completions from the target.
            add { AddEventHandler(DataGridCellRightClickedEvent, value, delegate() { DataGridTarget.CellRightClicked += new DataGridTargetEventHandler(OnCellRightClicked); }); }
            remove { RemoveEventHandler(DataGridCellRightClickedEvent, value, delegate() { DataGridTarget.CellRightClicked -= new DataGridTargetEventHandler(OnCellRightClicked); }); }
        }

        #endregion

        #region "CellRightDoubleClicking" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when right double clicking a cell with the mouse.")]
        public event DataGridTargetEventHandler CellRightDoubleClicking
        {
            // Linked to the target's CellRightDoubleClicking through OnCellRightDoubleClicking.
            add { AddEventHandler(DataGridCellRightDoubleClickingEvent, value, delegate() { DataGridTarget.CellRightDoubleClicking += new DataGridTargetEventHandler(OnCellRightDoubleClicking); }); }
            remove { RemoveEventHandler(DataGridCellRightDoubleClickingEvent, value, delegate() { DataGridTarget.CellRightDoubleClicking -= new DataGridTargetEventHandler(OnCellRightDoubleClicking); }); }
        }

        #endregion

        #region "CellRightDoubleClicked" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when a cell is right double clicked with the mouse.")]
        public event DataGridTargetEventHandler CellRightDoubleClicked
        {
            // Keyed on DataGridCellRightDoubleClickedEvent; the last of the eight click events.
            add { AddEventHandler(DataGridCellRightDoubleClickedEvent, value, delegate() { DataGridTarget.CellRightDoubleClicked += new DataGridTargetEventHandler(OnCellRightDoubleClicked); }); }
            remove { RemoveEventHandler(DataGridCellRightDoubleClickedEvent, value, delegate() { DataGridTarget.CellRightDoubleClicked -= new DataGridTargetEventHandler(OnCellRightDoubleClicked); }); }
        }

        #endregion

        #region "SelectionChanged" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when the data grid selection has changed.")]
        public event DataGridTargetEventHandler SelectionChanged
        {
            // Forwarded through OnDataGridSelectionChanged, which accepts plain EventArgs.
            add { AddEventHandler(DataGridSelectionChangedEvent, value, delegate() { DataGridTarget.SelectionChanged += new DataGridTargetEventHandler(OnDataGridSelectionChanged); }); }
            remove { RemoveEventHandler(DataGridSelectionChangedEvent, value, delegate() { DataGridTarget.SelectionChanged -= new DataGridTargetEventHandler(OnDataGridSelectionChanged); }); }
        }

        #endregion

        #region "CellValueChanged" Event

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Fires when the value of a data grid cell has changed.")]
        public event DataGridTargetEventHandler CellValueChanged
        {
            // Backed by the key tagged ItemChanged rather than one named CellValueChanged, and by
            // the target's CellValueChanged event.
            add { AddEventHandler(DataGridCellValueChangedEvent, value, delegate() { DataGridTarget.CellValueChanged += new DataGridTargetEventHandler(OnDataGridCellValueChanged); }); }
            remove { RemoveEventHandler(DataGridCellValueChangedEvent, value, delegate() { DataGridTarget.CellValueChanged -= new DataGridTargetEventHandler(OnDataGridCellValueChanged); }); }
        }

        #endregion

        #endregion
    }
}
