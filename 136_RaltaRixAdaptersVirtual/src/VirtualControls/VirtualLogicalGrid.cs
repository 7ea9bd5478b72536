/*
 * Presents the text box children of a virtual target as a two-dimensional grid of cells, ordered
 * by their on-screen position, and raises cell click, double-click and ready events.
 * RegisterEvents fetches the child targets and subscribes to the container process's Idle event.
 * Each Idle, and each IsReady call, runs InitializeLogicalGrid until a complete rectangular layout
 * is found and isInitialized becomes true. Building sorts the text boxes by Y then X, drops boxes
 * that overlap their predecessor, and fills the array row by row. Cell click handlers map the
 * sender back to its indexes, and UnregisterEvents undoes all hookups and clears the grid so it is
 * rebuilt later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
namespace RaltaRix.Adapters.Virtual.VirtualControls
{
    [ToolboxItem(false)]
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.DataGridView))]
    public class VirtualLogicalGrid : Control
    {
        #region Fields
        /// <summary>
        /// Static keys for the control's event handler store, each tagged with the name given in
        /// EventName; each On method fires the handlers stored under one of these keys.
        /// </summary>
        [EventName("GridCellClicked")]
        protected static readonly object GridCellClickedEvent = new object();

        [EventName("GridCellDoubleClicked")]
        protected static readonly object GridCellDoubleClickedEvent = new object();

        [EventName("Ready")]
        protected static readonly object ReadyEvent = new object();
        /// <summary>
        /// Cells are indexed [row, column]: the first index runs over the distinct Y positions of
        /// the text boxes and the second over the distinct X positions. The array is null until the
        /// first build and is reset to null by UnregisterEvents.
        /// </summary>
        private IControlTarget[,] mLogicalGrid;
        /// <summary>
        /// Set only after a build whose cell count matches the layout. It stops
        /// InitializeLogicalGrid and Process_Idle from rebuilding, and UnregisterEvents clears it.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Starts as an empty list, is replaced in RegisterEvents and InitializeLogicalGrid, and is
        /// walked by UnregisterEvents to detach the cell handlers.
        /// </summary>
        private List<ITarget> mChildTargets = new List<ITarget>();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of rows currently in the grid.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic), Description("Gets the number of rows currently in the grid.")]
        public int RowCount
        {
            // The first dimension follows distinct Y positions, so this counts visual rows.
            get { return mLogicalGrid.GetLength(0); }
        }

        /// <summary>
        /// Gets the number of columns currently in the grid.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic), Description("Gets the number of columns currently in the grid.")]
        public int ColumnCount
        {
            // The second dimension follows distinct X positions, so this counts cells per visual
            // row.
            get { return mLogicalGrid.GetLength(1); }
        }

        /// <summary>
        /// Returns the index of the selected row (the first row is index 0).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic), Description("Returns the index of the selected row (the first row is index 0).")]
        public int SelectedRow { get; private set; } = -1;

        /// <summary>
        /// Returns the index of the selected column (the first column is index 0).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic), Description("Returns the index of the selected column (the first column is index 0).")]
        public int SelectedColumn { get; private set; } = -1;

        #endregion
        #region

        /// <summary>
        /// Fetches the children and builds the grid only while isInitialized is false. Repeated
        /// calls from Process_Idle and IsReady therefore retry until a complete layout is found,
        /// and after success the method does nothing.
        /// </summary>
        private void InitializeLogicalGrid()
        {
            if (!isInitialized)
            {
                // Validate that the target is virtual target type i.e. uia, chromium, firefox or wincontrol
                IControlTarget parentCtrlTarget = VerifyLogicalGridTarget();
                // Gets the child targets attached to the logical grid
                this.mChildTargets = ((parentCtrlTarget as VirtualObject).GetTargets());
                // Populates a logical grid using the text box targets
                CreateLogicalGridStructure();
                // Register child controls events
                foreach (IControlTarget control in this.mChildTargets)
                {
                    // Only text box children become cells, so only they get click handlers.
                    if (control is ITextBoxTarget)
                    {
                        // Removing before adding keeps each handler attached once, because this
                        // method can run many times before the grid is ready and each run hooks
                        // the same children again.
                        control.Click -= this.LogicalGridCell_Click;
                        control.DoubleClick -= this.LogicalGridCell_DoubleClick;
                        control.Click += this.LogicalGridCell_Click;
                        control.DoubleClick += this.LogicalGridCell_DoubleClick;
                    }
                }
            }
        }

        /// <summary>
        /// Populates a logical grid using the text box targets
        /// </summary>
        private void CreateLogicalGridStructure()
        {
            List<IControlTarget> textBoxControls = new List<IControlTarget>();
            foreach (var child in this.mChildTargets)
            {
                // Filters out all controls other than type ITextBoxTarget
                if (child is ITextBoxTarget)
                {
                    var textBoxTarget = (IControlTarget)child;
                    textBoxControls.Add(textBoxTarget);
                }
            }
            // With zero or one text box no grid is built, isInitialized stays false, and the next
            // Idle or IsReady call tries again.
            if (textBoxControls.Count > 1)
            {
                // Populates the grid using Text box targets
                PopulateLogicalGrid(textBoxControls);
            }
        }

        /// <summary>
        /// Remove Overlapped Controls which are on the same position
        /// </summary>
        /// <param name="controls">Control list to return.</param>
        /// <returns>Control list</returns>
        private void RemoveOverlappedControls(ref List<IControlTarget> controls)
        {
            try
            {
                // Each control is compared only with its immediate predecessor in the sorted list,
                // and a nulled predecessor is skipped. For example, with A, B, C where B overlaps
                // A and C overlaps B, B is removed but C stays.
                for (int i = 1; i < controls.Count; i++)
                {
                    if (i >= controls.Count)
                    {
                        return;
                    }

                    if (controls[i - 1] != null)
                    {
                        if (controls[i].Bounds.IntersectsWith(controls[i - 1].Bounds))
                        {
                            controls[i] = null;
                        }
                    }
                }
                // Nulls act as placeholders so indexes don't shift during the loop; they are
                // dropped in one pass afterwards.
                controls.RemoveAll(ctrl => ctrl == null);
            }
            catch (Exception ex)
            {
                // A failure is published and swallowed, and the caller carries on with the list as
                // it stands.
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Populates a grid using the text box targets
        /// </summary>
        private void PopulateLogicalGrid(List<IControlTarget> textBoxTargets)
        {
            // The variable columns ends up holding the number of distinct Y positions and rows the
            // number of distinct X positions. The array is therefore [visual rows, visual
            // columns].
            int columns = 0;
            int rows = 0;
            int textBoxIndex = 0;
            try
            {
                // Collecting controls which are children of Logical grid.
                // Sort them using their respective location
                textBoxTargets = textBoxTargets.OrderBy(x => x.Bounds.Y).ThenBy(y => y.Bounds.X).ToList();
                // Runs after the Y-then-X sort because it only compares neighbours in that order.
                // The same order is what the row-by-row fill below relies on.
                RemoveOverlappedControls(ref textBoxTargets);

                // Calculating the number of rows for the grid
                rows = textBoxTargets.Select(x => x.Bounds.X).Distinct().Count();

                //Calculating the number of columns for the grid
                columns = textBoxTargets.Select(x => x.Bounds.Y).Distinct().Count();

                // Creation of new grid based on columns and rows
                mLogicalGrid = new IControlTarget[columns, rows];

                // Only a full rectangle is accepted: every distinct Y must carry a box at every
                // distinct X. Six boxes at Y 10 and 40 and X 0, 100, 200 give 2 x 3 = 6 and are
                // used. If one box is dropped, the counts stay 2 and 3, 6 differs from 5, and the
                // method returns with an all-null array and isInitialized false.
                if ((columns * rows) != textBoxTargets.Count())
                {
                    return;
                }

                // Adding text box targets in the grid
                for (int i = 0; i < columns; i++)
                {
                    for (int j = 0; j < rows; j++)
                    {
                        // Filling row-major from the sorted list puts box k at [k / width, k %
                        // width], where width is the distinct-X count. With width 3, the fifth box
                        // (k = 4) lands in [1, 1], matching its Y-then-X position.
                        mLogicalGrid[i, j] = textBoxTargets[textBoxIndex++];
                    }
                }
                // Set only after every cell is filled, so any exception above leaves the grid to
                // be rebuilt on a later attempt.
                isInitialized = true;
                // Ready is raised only when a handler is registered, and only by the build that
                // succeeds.
                if (Events[ReadyEvent] != null)
                {
                    OnReady(this, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the build is logged and swallowed; isInitialized stays
                // false, so the next Idle or IsReady call retries.
                Diagnostic.TraceError(TraceCategory.ADAPTERS, "Unable to create grid based on Logical Grid Child Targets");
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Captures the Cell Double Clicked Event
        /// Raises the GridCellDoubleClickedEvent.
        /// </summary>
        private void LogicalGridCell_DoubleClick(object sender, EventArgs e)
        {
            // Finds the sender by reference among all cells. The matching indexes become
            // SelectedRow and SelectedColumn and are passed in the event args. A sender not found
            // in the grid raises nothing and leaves the selection unchanged.
            GridEventArgs gridE = null;
            int x = mLogicalGrid.GetLength(1);
            int y = mLogicalGrid.GetLength(0);
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++)
                {
                    if (mLogicalGrid[i, j] == (sender as IControlTarget))
                    {
                        gridE = new GridEventArgs(i, j);
                        SelectedRow = i;
                        SelectedColumn = j;
                        break;
                    }
                }
            }
            if (gridE != null)
            {
                OnLogicalGridCellDoubleClicked(sender, gridE);
            }
        }

        /// <summary>
        /// Captures the Cell Clicked Event
        /// Raises the GridCellClickedEvent.
        /// </summary>
        private void LogicalGridCell_Click(object sender, EventArgs e)
        {
            // Same lookup as LogicalGridCell_DoubleClick, ending in the click event instead.
            GridEventArgs gridE = null;
            int x = mLogicalGrid.GetLength(1);
            int y = mLogicalGrid.GetLength(0);
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++)
                {
                    if (mLogicalGrid[i, j] == (sender as IControlTarget))
                    {
                        gridE = new GridEventArgs(i, j);
                        SelectedRow = i;
                        SelectedColumn = j;
                        break;
                    }
                }
            }
            if (gridE != null)
            {
                OnLogicalGridCellClicked(sender, gridE);
            }
        }

        #endregion

        #region ControlBase overrides

        /// <summary>
        /// Attaches the specified target to this <see cref="ControlBase"/>.
        /// </summary>
        /// <param name="target">The <see cref="ITarget"/> to attach to this control.</param>
        /// <returns>True when attachment succeeds, otherwise false.</returns>
        public override bool Attach(ITarget target)
        {
            // The build uses mChildTargets as it stands at this point; with the initial empty list
            // nothing is built. Unlike InitializeLogicalGrid, this path hooks no cell click
            // handlers.
            bool attached = base.Attach(target);
            if (attached)
            {
                CreateLogicalGridStructure();
            }

            return attached;
        }

        #endregion
        /// <summary>
        /// Gets the value of the given cell.
        /// </summary>
        /// <returns>The value of the cell at the given row and column.</returns>
        [MemberVisibility(MemberVisibilityLevel.Basic), Description("Gets the value of the given cell.")]
        public string GetCellValue(int row, int column)
        {
            // row and column are used as given, so indexes outside RowCount or ColumnCount throw
            // IndexOutOfRangeException.
            return mLogicalGrid[row, column].Text;
        }

        /// <summary>
        /// Sets the value of the given cell.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Sets the value of the given cell.")]
        public virtual void SetCellValue(int row, int column, string value)
        {
            // Writes straight to the text box target at that cell, using the same indexing as
            // GetCellValue.
            mLogicalGrid[row, column].Text = value;
        }

        /// <summary>
        /// Clicks the given cell.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Basic), Description("Clicks the given cell.")]
        public void ClickCell(int row, int column)
        {
            // Acts on the cell's own target rather than on the grid's target.
            mLogicalGrid[row, column].PerformClick();
        }

        /// <summary>
        /// Double-clicks the given cell.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Double-clicks the given cell.")]
        public void DoubleClickCell(int row, int column)
        {
            // Acts on the cell's own target, with the same indexing rules as ClickCell.
            mLogicalGrid[row, column].PerformDoubleClick();
        }

        /// <summary>
        /// Returns true when it's ready to automate, otherwise false.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Returns true when it's ready to automate, otherwise false.")]
        public bool IsReady()
        {
            // Each call retries the build if it hasn't succeeded yet, so polling this method can
            // make the grid ready without waiting for an Idle event.
            InitializeLogicalGrid();
            return isInitialized;
        }

        /// <summary>
        /// Scroll Up the Logical Grid by a given number of rows.
        /// </summary>
        /// <param name="nLines">The number of lines to scroll.</param>
        /// <remarks>The nLines value should be a positive non-zero value.</remarks>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Scroll Up the Logical Grid by a given number of rows.")]
        public void ScrollUp(int nLines)
        {
            // Zero or negative counts return without touching the target.
            if (nLines <= 0)
            {
                // Nothing to do.
                return;
            }

            // Scrolling is delegated to the grid's own target. A target that can't scroll makes
            // this throw a plain Exception rather than doing nothing.
            if (this.Target is IScrollableControlTarget)
            {
                IScrollableControlTarget scrollableControl = this.Target as IScrollableControlTarget;
                scrollableControl.ScrollUp(nLines);
            }
            else
            {
                throw new Exception($"Unsupported method: The control {base.Name} is not scrollable");
            }
        }

        /// <summary>
        /// Scroll Down the Logical Grid by a given number of rows.
        /// </summary>
        /// <param name="nLines">The number of lines to scroll.</param>
        /// <remarks>The nLines value should be a positive non-zero value.</remarks>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Scroll Down the Logical Grid by a given number of rows.")]
        public void ScrollDown(int nLines)
        {
            if (nLines <= 0)
            {
                // Nothing to do.
                return;
            }

            // Same delegation as ScrollUp: only a scrollable target is accepted.
            if (this.Target is IScrollableControlTarget)
            {
                IScrollableControlTarget scrollableControl = this.Target as IScrollableControlTarget;
                scrollableControl.ScrollDown(nLines);
            }
            else
            {
                throw new Exception($"Unsupported method: The control {base.Name} is not scrollable");
            }
        }

        /// <summary>
        /// Scroll Left the Logical Grid by a given number of columns.
        /// </summary>
        /// <param name="nLines">The number of lines to scroll.</param>
        /// <remarks>The nLines value should be a positive non-zero value.</remarks>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Scroll Down the Logical Grid by a given number of columns.")]
        public void ScrollLeft(int nLines)
        {
            if (nLines <= 0)
            {
                // Nothing to do.
                return;
            }

            // Same delegation and error as the vertical scroll methods.
            if (this.Target is IScrollableControlTarget)
            {
                IScrollableControlTarget scrollableControl = this.Target as IScrollableControlTarget;
                scrollableControl.ScrollLeft(nLines);
            }
            else
            {
                throw new Exception($"Unsupported method: The control {base.Name} is not scrollable");
            }
        }

        /// <summary>
        /// Scroll Right the Logical Grid by a given number of columns.
        /// </summary>
        /// <param name="nLines">The number of lines to scroll.</param>
        /// <remarks>The nLines value should be a positive non-zero value.</remarks>
        [MemberVisibility(MemberVisibilityLevel.Advanced), Description("Scroll Right the Logical Grid by a given number of columns.")]
        public void ScrollRight(int nLines)
        {
            if (nLines <= 0)
            {
                // Nothing to do.
                return;
            }

            // Same delegation and error as ScrollLeft.
            if (this.Target is IScrollableControlTarget)
            {
                IScrollableControlTarget scrollableControl = this.Target as IScrollableControlTarget;
                scrollableControl.ScrollRight(nLines);
            }
            else
            {
                throw new Exception($"Unsupported method: The control {base.Name} is not scrollable");
            }
        }

        /// <summary>
        /// Validate that the target is logical grid virtual target
        /// </summary>
        /// <returns>The parent which represents logical grid</returns>
        protected virtual IControlTarget VerifyLogicalGridTarget()
        {
            // Derived classes can override this to supply a different grid target;
            // InitializeLogicalGrid, RegisterEvents and UnregisterEvents all go through it.
            return this.Target as IControlTarget;
        }

        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            // The target must be a VirtualControl here, because both the child lookup and the Idle
            // subscription cast to it.
            IControlTarget parentCtrlTarget = VerifyLogicalGridTarget();
            // Associating XPath to all child targets.
            this.mChildTargets = ((parentCtrlTarget as VirtualControl).GetTargets());

            // Registering for Idle , which is raised specifically after EndAutomation is called.
            (parentCtrlTarget as VirtualControl).VirtualControlContainer.Process.Idle += Process_Idle;
        }

        /// <summary>
        /// Retries the build on every Idle until it succeeds; after that, each Idle does nothing.
        /// </summary>
        private void Process_Idle(object sender, IdleEventArgs e)
        {
            if (!isInitialized)
            {
                // If the Grid is not populated, Initialize Logical Grid and Populate it.
                InitializeLogicalGrid();
            }
        }

        protected override void UnregisterEvents()
        {
            // Idle is detached only when the target is a VirtualControl, matching the subscription
            // made in RegisterEvents.
            VirtualControl virtualParent = VerifyLogicalGridTarget() as VirtualControl;
            if (virtualParent != null)
            {
                virtualParent.VirtualControlContainer.Process.Idle -= Process_Idle;
            }
            base.UnregisterEvents();
            // Handlers are detached from every child in mChildTargets, not only from text boxes.
            foreach (IControlTarget control in this.mChildTargets)
            {
                control.Click -= this.LogicalGridCell_Click;
                control.DoubleClick -= this.LogicalGridCell_DoubleClick;
            }
            // Clearing the grid and the flag lets the next Idle after re-registration, or an
            // IsReady call, build the grid afresh.
            mLogicalGrid = null;
            isInitialized = false;
        }

        protected void OnLogicalGridCellClicked(object sender, GridEventArgs args)
        {
            // Raises whatever handlers are stored under GridCellClickedEvent, which the
            // LogicalGridCellClicked accessors fill.
            FireEventAsynchronously(VirtualLogicalGrid.GridCellClickedEvent, args);
        }

        protected void OnLogicalGridCellDoubleClicked(object sender, GridEventArgs args)
        {
            FireEventAsynchronously(VirtualLogicalGrid.GridCellDoubleClickedEvent, args);
        }

        protected void OnReady(object sender, EventArgs args)
        {
            FireEventAsynchronously(VirtualLogicalGrid.ReadyEvent, args);
        }

        /// <summary>
        /// Fires when a cell is clicked with the mouse.
        /// </summary>
        [ExpeditorPropertyDefinition("GridCellClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.Default, "")]
        [Description("Fires when a cell is clicked with the mouse.")]
        public event GridTargetEventHandler LogicalGridCellClicked
        {
            // Subscribers are kept under GridCellClickedEvent, the key that
            // OnLogicalGridCellClicked fires.
            add
            {
                AddEventHandler(GridCellClickedEvent, value, new System.Windows.Forms.MethodInvoker(() => LogicalGridCellClicked += OnLogicalGridCellClicked));
            }

            remove
            {
                RemoveEventHandler(GridCellClickedEvent, value, new System.Windows.Forms.MethodInvoker(() => LogicalGridCellClicked -= OnLogicalGridCellClicked));
            }
        }

        /// <summary>
        /// Fires when a cell is double-clicked with the mouse.
        /// </summary>
        [ExpeditorPropertyDefinition("GridCellDoubleClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.Default, "")]
        [Description("Fires when a cell is double-clicked with the mouse.")]
        public event GridTargetEventHandler LogicalGridCellDoubleClicked
        {
            add
            {
                // Subscribers are kept under GridCellDoubleClickedEvent, the key that
                // OnLogicalGridCellDoubleClicked fires.
                AddEventHandler(GridCellDoubleClickedEvent, value, new System.Windows.Forms.MethodInvoker(() => LogicalGridCellDoubleClicked += OnLogicalGridCellDoubleClicked));
            }

            remove
            {
                RemoveEventHandler(GridCellDoubleClickedEvent, value, new System.Windows.Forms.MethodInvoker(() => LogicalGridCellDoubleClicked -= OnLogicalGridCellDoubleClicked));
            }
        }
        /// <summary>
        /// Fires when the child controls are fetched and is ready to automate.
        /// </summary>
        [Description("Fires when the child controls are fetched and is ready to automate.")]
        public event EventHandler Ready
        {
            add
            {
                // Adding a handler here is what allows PopulateLogicalGrid to raise Ready at all,
                // since it checks this key before firing.
                AddEventHandler(ReadyEvent, value, null);
            }
            remove
            {
                RemoveEventHandler(ReadyEvent, value, null);
            }
        }

    }


}
