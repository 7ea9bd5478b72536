/*
 * Connects a reflection-driven data grid control to the virtual grid interface. Every query or
 * action first resolves the remote object id to the live control through the broker, then reads
 * the control's main view. It reaches rows, columns and cells only through reflection helpers, so
 * the grid library is never referenced at compile time. Column numbers going in and out are all
 * the "absolute visible index" computed in one helper, so lookups, clicks and raised events use
 * the same numbering. Reads report failure with -1 or an empty string after tracing, while writes
 * only trace. The control's MouseDown and the view's SelectionChanged are hooked with delegates
 * converted at runtime and re-raised through the base class as cell click, double-click and
 * selection events.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Torrovio.Interop;

using Torrovio.Remoting;

using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;

using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Implements the virtual grid contract on top of the base control translator, so grid-specific
    /// calls arrive here once the broker has matched an object to this translator through Supports.
    /// </summary>
    public class XtraGridControlTranslator : BaseControlTranslator, IVirtualGrid
    {
        #region Constructors
        public XtraGridControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }
        #endregion

        #region Constants

        /// <summary>
        /// These full type names are compared against runtime types and also passed to the helper
        /// utilities, which return an instance or an assembly version for that type name.
        /// </summary>
        private const string GRID_CONTROL = "DevExpress.XtraGrid.GridControl";
        private const string GRID_VIEW = "DevExpress.XtraGrid.Views.Grid.GridView";

        /// <summary>
        /// Shared warning format, where the first argument is the calling method's name and the
        /// second is the thing that could not be obtained.
        /// </summary>
        private const string LOG_MESSAGE = "DevExpress.XtraGridControlTranslator.{0}: Failed to get {1}";
        #endregion

        #region BaseControlTranslator Methods

        /// <summary>
        /// Compares the exact full type name, so a class derived from the grid control does not
        /// match and is not handled by this translator. Every successful match is traced at Info
        /// level.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o.GetType().FullName == GRID_CONTROL)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "DevExpress.XtraGridControlTranslator.Supports '{0}'", GRID_CONTROL);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the assembly-qualified interface name only for supported objects and an empty
        /// string for anything else, so callers can treat empty as "not handled".
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
            { 
                return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces"; 
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same rule as VirtualInterfaceTypeName: the target type name for supported
        /// objects and an empty string otherwise.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
            { 
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual"; 
            }
            return string.Empty;
        }
        #endregion

        #region IVirtualGrid Methods

        /// <summary>
        /// Reads RowCount from the main view. Returns -1 when the view is missing or the property
        /// cannot be read. If the id no longer resolves to an object, VerifyGridControl throws
        /// before any of this runs.
        /// </summary>
        public virtual int GetRowCount(ref ObjectUri o)
        {

            object control = this.VerifyGridControl(o, "GetRowCount");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            //Now we have the grid view object
            if (gridView != null)
            {
                object rowCount;
                if (Utilities.GetProperty(gridView, null, "RowCount", out rowCount))
                {
                    // The value is read as an object through reflection, so Convert.ToInt32 turns
                    // it into the integer result.
                    return Convert.ToInt32(rowCount);
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetRowCount", "GridView");
            }
            return -1;
        }

        /// <summary>
        /// Counts only columns whose Visible flag is true, not the whole Columns collection.
        /// Returns -1 only when the view itself is missing.
        /// </summary>
        public virtual int GetColumnCount(ref ObjectUri o)
        {
            object control = this.VerifyGridControl(o, "GetColumnCount");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            //Now we have the grid view object
            if (gridView != null)
            {
                return this.GetVisibleColumnCount(gridView);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetColumnCount", "GridView");
            }
            return -1;
        }

        /// <summary>
        /// Returns the first entry of the view's GetSelectedRows result as the view reports it, or
        /// -1 when nothing is selected or the call fails.
        /// </summary>
        public virtual int GetSelectedRow(ref ObjectUri o)
        {
            object control = this.VerifyGridControl(o, "GetSelectedRow");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            //Now we have the grid view object
            if (gridView != null)
            {
                return this.GetFirstSelectedRow(gridView);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetSelectedRow", "GridView");
            }
            return -1;
        }

        /// <summary>
        /// Returns the absolute visible index of the first selected cell's column. The result is -1
        /// when the grid assembly version begins with "3", when no cell is selected, or when the
        /// view is missing.
        /// </summary>
        public virtual int GetSelectedColumn(ref ObjectUri o)
        {
            object control = this.VerifyGridControl(o, "GetSelectedColumn");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            //Now we have the grid view object
            if (gridView != null)
            {
                return this.GetFirstSelectedColumn(gridView);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetSelectedColumn", "GridView");
            }
            return -1;
        }

        /// <summary>
        /// Validates the cell, finds the column by absolute visible index, then calls
        /// GetRowCellValue(row, column) on the view. For example, row 2 and column 1 read the value
        /// of row 2 in the column whose computed index is 1. A failed call and a null value both
        /// come back as an empty string.
        /// </summary>
        public virtual string GetCellValue(ref ObjectUri o, int row, int column)
        {
            object control = this.VerifyGridControl(o, "GetCellValue");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                //validate cell and column index
                if (ValidateCellExists(gridView, row, column))
                {
                    object gridColumn = this.FindGridColumn(gridView, column);
                    if (gridColumn != null)
                    {
                        object value;
                        //Get the matching method using the following types as a parameter (int, Column) 
                        Type[] parameters = new Type[] { typeof(int), gridColumn.GetType() };

                        // A null cell value is handled the same way as a failed invocation: the
                        // method traces and returns an empty string instead of passing null on.
                        if (!Utilities.InvokeOverloadedMethod(gridView, new object[] { row, gridColumn }, "GetRowCellValue", parameters, out value) || value == null)
                        {
                            string message = string.Format("XtraGridControlTranslator.GetCellValue: Could not get value for cell ({0}, {1})", row, column);
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);

                            return string.Empty;
                        }
                        // Convert.ToString uses the value's own string conversion, so the result
                        // follows the cell value's type formatting.
                        return Convert.ToString(value);
                    }
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetCellValue", "GridView");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the Caption of the column at the given absolute visible index. A negative index
        /// is rejected before any search. An index with no matching column is traced inside
        /// FindGridColumn and ends in an empty string.
        /// </summary>
        public virtual string GetColumnHeader(ref ObjectUri o, int column)
        {
            object control = this.VerifyGridControl(o, "GetColumnHeader");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                //validate cell and column index
                if (column >= 0)
                {
                    object gridColumn = this.FindGridColumn(gridView, column);
                    if (gridColumn != null)
                    {
                        //Now we have the required column
                        object value;
                        //The header text is taken from the Caption property
                        if (Utilities.GetProperty(gridColumn, null, "Caption", out value))
                        {
                            // The caption is returned as read, with no trimming or formatting.
                            return value.ToString();
                        }
                        else
                        {
                            string message2 = string.Format("XtraGridControlTranslator.GetColumnHeader: Could not find column with colum index {0}", column);
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message2);
                        }
                    }
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetColumnHeader", "GridView");
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans Columns in collection order and returns the computed index of the first column
        /// whose caption equals the header exactly. The comparison is string.Equals, which is
        /// ordinal and case-sensitive. A column whose caption matches but whose computed index is
        /// -1 is passed over, and the scan continues.
        /// </summary>
        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header)
        {
            object control = this.VerifyGridControl(o, "GetColumnIndexByHeader");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                object columns;
                //Get the columns property which is a list of columns that we can iterate through
                if (Utilities.GetProperty(gridView, null, "Columns", out columns))
                {
                    IList gridColumns = columns as IList;
                    //Now we can do a 'foreach' over the columns
                    foreach (object gridColumn in gridColumns)
                    {
                        object value;
                        //Match the column by its Caption
                        if (Utilities.GetProperty(gridColumn, null, "Caption", out value) && value != null && header.Equals(Convert.ToString(value)))
                        {
                            int id = GetAbsoluteVisibleIndex(gridColumn);
                            if (id >= 0)
                            {
                                return id;
                            }
                        }
                    }
                }
                //If we reach here we could not find the column that was required
                string message = string.Format("DevExpress.XtraGridControlTranslator.GetColumnIndexByHeader Could not find column with colum name {0}", header);
                // This trace and the -1 result also cover the case where the Columns property
                // could not be read.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetColumnIndexByHeader", "GridView");
            }
            return -1;
        }

        /// <summary>
        /// Validates the cell and finds the column, then calls SetRowCellValue(row, column, value)
        /// on the view. A failure is only traced, so the caller gets no signal that the write did
        /// not happen.
        /// </summary>
        public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value)
        {
            object control = this.VerifyGridControl(o, "SetCellValue");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                //validate cell and column index
                if (this.ValidateCellExists(gridView, row, column))
                {
                    object gridColumn = this.FindGridColumn(gridView, column);
                    if (gridColumn != null)
                    {
                        //Get the matching method using the following types as a parameter (int, Column, System.String) 
                        Type[] parameters = new Type[] { typeof(int), gridColumn.GetType(), value.GetType() };

                        object result;
                        if (!Utilities.InvokeOverloadedMethod(gridView, new object[] { row, gridColumn, value }, "SetRowCellValue", parameters, out result))
                        {
                            string message = string.Format("DevExpress.XtraGridControlTranslator.SetCellValue Could not set the value({0}) for cell({1}, {2})", value, row, column);
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
                        }
                    }
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SetCellValue", "GridView");
            }
        }

        /// <summary>
        /// Simulates a single left click on the cell through the private ClickCell helper, which
        /// uses a default click count of 1.
        /// </summary>
        public virtual void ClickCell(ref ObjectUri o, int row, int column)
        {
            object control = this.VerifyGridControl(o, "ClickCell");
            this.ClickCell(control, row, column);
        }

        /// <summary>
        /// The click count of 2 goes into MouseEventArgs.Clicks. When events are subscribed, the
        /// MouseDown handler reports that count as GridCellDoubleClicked.
        /// </summary>
        public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
        {
            object control = this.VerifyGridControl(o, "DoubleClickCell");
            this.ClickCell(control, row, column, 2); // Perform 2 click count
        }

        /// <summary>
        /// Selection depends on the grid version and mode. If the version string begins with "3",
        /// SelectCell(row) is used. Otherwise SelectCell(row, column) is used only when both
        /// IsMultiSelect and IsCellSelect are true, and the row-only SelectCell(row) in every other
        /// case.
        /// </summary>
        public virtual void SelectCell(ref ObjectUri o, int row, int column)
        {
            object control = this.VerifyGridControl(o, "SelectCell");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                //validate cell and column index
                if (this.ValidateCellExists(gridView, row, column))
                {
                    object result;
                    // The assembly version is looked up again on every call instead of being
                    // cached.
                    string version = DevExpressUtilities.GetAssemblyVersion(XtraGridControlTranslator.GRID_CONTROL);
                    if (version.StartsWith("3"))
                    {
                        //Get the matching method using the following types as a parameter (int) 
                        Type[] parameters = new Type[] { typeof(int) };

                        if (!Utilities.InvokeOverloadedMethod(gridView, new object[] { row }, "SelectCell", parameters, out result) || result == null)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.SelectCell unable to select cell");
                        }
                    }
                    else
                    {
                        object isMultiSelect, isCellSelect;
                        // If either mode flag cannot be read or comes back null, the method traces
                        // and returns without selecting anything.
                        if (!Utilities.GetProperty(gridView, null, "IsMultiSelect", out isMultiSelect) 
                            || !Utilities.GetProperty(gridView, null, "IsCellSelect", out isCellSelect) 
                            || isMultiSelect == null 
                            || isCellSelect == null)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SelectCell", "IsMultiSelect/IsCellSelect or it is null");
                            return;
                        }

                        // Both flags are read as objects and cast to bool. Column-level selection
                        // is attempted only when the view is in multi-select and cell-select mode
                        // together.
                        if ((bool)isMultiSelect && (bool)isCellSelect)
                        {
                            object gridColumn = this.FindGridColumn(gridView, column);
                            if (gridColumn != null)
                            {
                                //Get the matching method using the following types as a parameter (int, Column) 
                                Type[] parameters = new Type[] { typeof(int), gridColumn.GetType() };

                                if (!Utilities.InvokeOverloadedMethod(gridView, new object[] { row, gridColumn }, "SelectCell", parameters, out result) || result == null)
                                {
                                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.SelectCell unable to select cell");
                                }
                            }
                        }
                        else
                        {
                            //Get the matching method using the following types as a parameter (int) 
                            Type[] parameters = new Type[] { typeof(int) };

                            if (!Utilities.InvokeOverloadedMethod(gridView, new object[] { row }, "SelectCell", parameters, out result) || result == null)
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.SelectCell unable to select cell");
                            }
                        }
                    }
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SelectCell", "GridView");
            }
        }

        /// <summary>
        /// Calls SelectRow(row) directly on the view, with no cell validation and no use of the
        /// bool argument. A failed invocation is only traced.
        /// </summary>
        public virtual void SelectRow(ref ObjectUri o, int row, bool value)
        {
            object control = this.VerifyGridControl(o, "SelectRow");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            object result;

            //The only way to select row is to use "SelectRow", there is no "SetProperty" equivalent.  Currently the 'value' parameter is ignored
            if (!Utilities.InvokeMethod(gridView, new object[] { row }, "SelectRow", out result))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SelectRow", "SelectRow");
            }
        }

        /// <summary>
        /// Column selection is not implemented, so this method always throws NotSupportedException.
        /// </summary>
        public virtual void SelectColumn(ref ObjectUri o, int column, bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves focus to the requested cell. It sets FocusedColumn first and then
        /// FocusedRowHandle, and the column focus is still applied when the row handle cannot be
        /// obtained.
        /// </summary>
        public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
        {
            object control = this.VerifyGridControl(o, "EnsureVisible");

            //Validate the GridView
            object gridView = this.ValidateGridView(control);

            if (gridView != null)
            {
                //validate cell and column index
                if (this.ValidateCellExists(gridView, row, column))
                {
                    object gridColumn = this.FindGridColumn(gridView, column);
                    if (gridColumn != null)
                    {
                        if (!Utilities.SetProperty(gridView, gridColumn, null, "FocusedColumn"))
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.EnsureVisible: Failed to set 'FocusedColumn' property");
                        }

                        //Get the visible row handle
                        object rowHandle;
                        // Here the row is treated as a visible index and turned into a handle with
                        // GetVisibleRowHandle before it is focused. GetCellValue and ClickCell
                        // instead pass the row straight to the view.
                        if (Utilities.InvokeMethod(gridView, new object[] { row }, "GetVisibleRowHandle", out rowHandle) && rowHandle != null)
                        {
                            if (!Utilities.SetProperty(gridView, rowHandle, null, "FocusedRowHandle"))
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.EnsureVisible: Failed to set 'FocusedRowHandle' property");
                            }
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "EnsureVisible", "rowHandle");
                        }
                    }
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "EnsureVisible", "GridView");
            }
        }

        #region Events

        /// <summary>
        /// These three events have empty accessors, so handlers attached through them are dropped.
        /// Notifications go out through base.ThrowEvent, using these exact event names as strings.
        /// </summary>
        public virtual event VirtualGridCellEventDelegate GridCellClicked { add { } remove { } }
        public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked { add { } remove { } }
        public virtual event VirtualGridCellEventDelegate GridCellSelected { add { } remove { } }

        // CSTL-4580 : GridCellSelected event
        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first, so the base class's own handlers are attached
            // whether or not the grid-specific part below succeeds.
            base.SubscribeToEvents(o);

            // The control type is found at runtime from an instance created by the utility helper.
            // Only objects of exactly that type get the grid hooks.
            Type controlType = DevExpressUtilities.GetInstance(GRID_CONTROL, false).GetType();
            if (o.GetType() == controlType)
            {

                //Validate the GridView
                object gridView = this.ValidateGridView(o);
                if (gridView == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", XtraGridControlTranslator.GRID_VIEW);
                    return;
                }

                object gridControl;
                //Lets subscribe to the MouseDown for the Grid Control
                if ((Utilities.GetProperty(gridView, null, "GridControl", out gridControl)) && (gridControl != null))
                {
                    // The MouseDown handler is attached to the control that the view reports
                    // through its GridControl property, which is the control whose id is used when
                    // events are raised.
                    EventInfo mouseDownEvent = gridControl.GetType().GetEvent("MouseDown");
                    if (mouseDownEvent != null)
                    {
                        Action<object, MouseEventArgs> action = this.OnMouseDown;
                        // The event's delegate type is not known at compile time, so the bound
                        // method is rebuilt as a delegate of that type using the same target and
                        // method.
                        var convertedDelegate = Delegate.CreateDelegate(mouseDownEvent.EventHandlerType, action.Target, action.Method);
                        if (convertedDelegate == null)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                        }
                        // This call runs even when the earlier check found no converted delegate;
                        // that check only adds a trace.
                        mouseDownEvent.AddEventHandler(gridControl, convertedDelegate);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", "'MouseDown'" + ", event will not fire");
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", XtraGridControlTranslator.GRID_VIEW);
                }

                //Now the grid view
                EventInfo selectionChanged = gridView.GetType().GetEvent("SelectionChanged");
                if (selectionChanged != null)
                {
                    // OnSelectionChanged takes EventArgs, and assigning it to an Action with
                    // MouseEventArgs is allowed by delegate contravariance. The action is used
                    // only to get the target and MethodInfo for the conversion.
                    Action<object, MouseEventArgs> action = this.OnSelectionChanged;
                    var convertedDelegate = Delegate.CreateDelegate(selectionChanged.EventHandlerType, action.Target, action.Method);
                    if (convertedDelegate == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                    }
                    selectionChanged.AddEventHandler(gridView, convertedDelegate);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", "'SelectionChanged'" + ", event will not fire");
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents. A fresh delegate is built from the same target and method,
        /// and RemoveEventHandler matches it against the one added earlier because delegate
        /// equality compares target and method.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            Type controlType = DevExpressUtilities.GetInstance(GRID_CONTROL, false).GetType();
            if (o.GetType() == controlType)
            {
                //Validate the GridView
                object gridView = this.ValidateGridView(o);
                if (gridView == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "SubscribeToEvents", XtraGridControlTranslator.GRID_VIEW);
                    return;
                }

                // Un-subscribing MouseDown
                object gridControl;
                if ((Utilities.GetProperty(gridView, null, "GridControl", out gridControl)) && (gridControl != null))
                {
                    EventInfo mouseDownEvent = gridControl.GetType().GetEvent("MouseDown");
                    if (mouseDownEvent != null)
                    {
                        Action<object, MouseEventArgs> action = this.OnMouseDown;
                        var convertedDelegate = Delegate.CreateDelegate(mouseDownEvent.EventHandlerType, action.Target, action.Method);
                        if (convertedDelegate != null)
                        {
                            mouseDownEvent.RemoveEventHandler(gridControl, convertedDelegate);
                        }
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "UnSubscribeToEvents", XtraGridControlTranslator.GRID_VIEW);
                }

                // Un-subscribing SelectionChanged
                EventInfo selectionChangedEvent = gridView.GetType().GetEvent("SelectionChanged");
                if (selectionChangedEvent != null)
                {
                    Action<object, MouseEventArgs> action = this.OnSelectionChanged;
                    var convertedDelegate = Delegate.CreateDelegate(selectionChangedEvent.EventHandlerType, action.Target, action.Method);
                    if (convertedDelegate != null)
                    {
                        selectionChangedEvent.RemoveEventHandler(gridView, convertedDelegate);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the sender is exactly the grid view type. It reads the first selected
        /// row handle and column index and raises GridCellSelected against the broker id of the
        /// view's grid control. Any exception is traced and not thrown back into the grid's event
        /// dispatch.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                Type viewType = DevExpressUtilities.GetInstance(GRID_VIEW, false).GetType();
                if (sender.GetType() == viewType)
                {
                    // The row value is a handle from GetSelectedRows, while the column value is an
                    // absolute visible index, which is the same pairing OnMouseDown uses.
                    int rowHandle = this.GetFirstSelectedRow(sender);
                    int columnId = this.GetFirstSelectedColumn(sender);

                    // Get the GridControl object
                    object gridControl;
                    // get the View of a Grid Control
                    if ((Utilities.GetProperty(sender, null, "GridControl", out gridControl))
                        && (gridControl != null))
                    {
                        base.ThrowEvent(base.Broker.GetIdFromObject(gridControl), "GridCellSelected", rowHandle, columnId);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "OnSelectionChanged", "'GridControl'");
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Finds the cell under the press. CalcHitInfo(x, y) is called on the view, the hit result
        /// is passed to GetGridCellInfo on the view info, and the row handle, column and owning
        /// control are read from that. Clicks of 1 raise GridCellClicked, Clicks of 2 raise
        /// GridCellDoubleClicked, and any other count raises nothing. Exceptions are traced and
        /// swallowed.
        /// </summary>
        public override void OnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // The sender is cast to Control before its view info is looked up. When no view
                // info is found, the press is ignored without tracing.
                object gridViewInfo = this.GetGridViewInfo(sender);
                if (gridViewInfo == null)
                {
                    return;
                }

                //Get the view of the clicked element.
                object view;
                object hitPoint = null;
                // The hit-test arguments are selected as the (int, int) overload and use the press
                // coordinates relative to the control.
                if (Utilities.GetProperty(gridViewInfo, null, "View", out view))
                {
                    Type[] parameters = new Type[] { typeof(int), typeof(int) };
                    if (!Utilities.InvokeOverloadedMethod(view, new object[] { e.X, e.Y }, "CalcHitInfo", parameters, out hitPoint) || hitPoint == null)
                    {
                        return;
                    }
                }

                //Get the grid cell info, this is using the hit point that was returned above
                object gridCellInfo;
                //Invoke it
                Type[] gridCellInfoTypes = new Type[] { hitPoint.GetType() };

                //if the method was successfully invoked and the result is valid then process the event
                if (Utilities.InvokeOverloadedMethod(gridViewInfo, new object[] { hitPoint }, "GetGridCellInfo", gridCellInfoTypes, out gridCellInfo) && gridCellInfo != null)
                {
                    //Get the row handle
                    object rowHandle;
                    if (!Utilities.GetProperty(gridCellInfo, null, "RowHandle", out rowHandle) || rowHandle == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "OnMouseDown", "RowHandle");
                        return;
                    }

                    // Get the column of the clicked cell
                    object gridColumn;
                    if (!Utilities.GetProperty(gridCellInfo, null, "Column", out gridColumn) || gridColumn == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "OnMouseDown", "Column");
                        return;
                    }

                    // Get the Grid Control so we can get the 'real' Id of the grid control object.
                    object gridControl;
                    if (!Utilities.GetProperty(gridViewInfo, null, "GridControl", out gridControl) || gridControl == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "OnMouseDown", "GridControl");
                        return;
                    }

                    // The column is converted to its absolute visible index so that event
                    // consumers get the same numbering the cell methods accept. The row stays a
                    // row handle.
                    int columnId = this.GetAbsoluteVisibleIndex(gridColumn);

                    // Check the click count
                    int clickCount = e.Clicks;
                    // Both checks are independent ifs on one value, so exactly one event fires for
                    // a count of 1 or 2 and none for higher counts.
                    if (clickCount == 1)
                    {
                        base.ThrowEvent(base.Broker.GetIdFromObject(gridControl), "GridCellClicked", (int)rowHandle, columnId);
                    }
                    if (clickCount == 2)
                    {
                        base.ThrowEvent(base.Broker.GetIdFromObject(gridControl), "GridCellDoubleClicked", (int)rowHandle, columnId);
                    }

                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// On a type mismatch this only traces and still returns the same object, so callers go on
        /// and rely on the MainView read to fail for the wrong kind of object.
        /// </summary>
        private object ValidateControl(object control)
        {
            Type controlType = DevExpressUtilities.GetInstance(GRID_CONTROL, false).GetType();
            if (control.GetType() != controlType)
            {
                string message = string.Format("DevExpress.XtraGridControlTranslator.ValidateControl Control {0} is not a grid control", control);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
            }
            return control;
        }

        private object ValidateGridView(object control)
        {
            object gridControl;
            return ValidateGridView(control, out gridControl);
        }

        /// <summary>
        /// Reads MainView from the control. It returns null when the property cannot be read or is
        /// null, and passes the control it checked back through the out parameter.
        /// </summary>
        private object ValidateGridView(object control, out object gridControl)
        {
            object gridView = null;

            //Validate the Control
            gridControl = this.ValidateControl(control);

            if (gridControl != null)
            {
                if ((!Utilities.GetProperty(gridControl, null, "MainView", out gridView)) || (gridView == null))
                {
                    // The type name appears in the message only when a non-null view came back.
                    // Otherwise that slot is left blank.
                    string errorMessage = string.Format("DevExpress.XtraGridControlTranslator.ValidateGridView View {0} is not a grid GridView or gridView may be null", (gridView != null) ? gridView.GetType().FullName : string.Empty);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, errorMessage);
                }
            }
            return gridView;
        }

        /// <summary>
        /// Convenience overload that discards the view it finds.
        /// </summary>
        private object ValidateGridViewInfo(object control)
        {
            object gridView;
            return ValidateGridViewInfo(control, out gridView);
        }

        /// <summary>
        /// Convenience overload that discards the control it finds.
        /// </summary>
        private object ValidateGridViewInfo(object control, out object gridView)
        {
            object gridControl;
            return ValidateGridViewInfo(control, out gridView, out gridControl);
        }

        /// <summary>
        /// Builds on ValidateGridView and then calls the parameterless GetViewInfo on the view. It
        /// returns null when the view is missing, the call fails, or the result is null, and hands
        /// back the view and control through the out parameters.
        /// </summary>
        private object ValidateGridViewInfo(object control, out object gridView, out object gridControl)
        {
            object viewInfo = null;

            gridView = this.ValidateGridView(control, out gridControl);

            if (gridView != null)
            {
                if ((!Utilities.InvokeMethod(gridView, new object[] { }, "GetViewInfo", out viewInfo) || viewInfo == null))
                {
                    string errorMessage = string.Format("DevExpress.XtraGridControlTranslator.ValidateGridViewInfo ViewInfo {0} is not a Grid ViewInfo or GridViewInfo may be null", viewInfo);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, errorMessage);
                }
            }
            return viewInfo;
        }

        /// <summary>
        /// The control is cast with "as Control", so a sender that is not a Windows Forms control
        /// is passed on as null.
        /// </summary>
        private object GetGridViewInfo(object control)
        {
            return this.ValidateGridViewInfo(control as Control);
        }

        /// <summary>
        /// Validates if the row and column exist in the gird view.
        /// </summary>
        /// <param name="gridView">DevExpress.XtraGrid.Views.Grid.GridView</param>
        /// <param name="row">Row index in the grid</param>
        /// <param name="column">Column index in the grid</param>
        /// <returns>Returns true if the row and the column exists in the given grid or otherwise false.</returns>
        private bool ValidateCellExists(object gridView, int row, int column)
        {
            // The column is checked by actually finding it, but the row is only checked to be
            // non-negative. A row past the last row therefore passes here and is left to the view
            // call that follows.
            bool cellExists = false;
            object gridColumn = this.FindGridColumn(gridView, column);
            if (gridColumn != null)
            {
                if (row < 0)
                {
                    string message = string.Format("DevExpress.XtraGridControlTranslator.ValidateCellExists Row {0} must be greater that or equal to zero", row);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
                }
                else
                {
                    cellExists = true;
                }
            }
            return cellExists;
        }

        /// <summary>
        /// Finds the grid column by its index.
        /// </summary>
        /// <param name="gridView">DevExpress.XtraGrid.Views.Grid.GridView</param>
        /// <param name="index">Column index.</param>
        /// <returns>Returns the grid column instance if exists or it will return null.</returns>
        private object FindGridColumn(object gridView, int index)
        {
            // Scans Columns linearly and returns the first column whose computed absolute visible
            // index equals the requested index, or null when none matches.
            object columns;
            object result = null;

            if (Utilities.GetProperty(gridView, null, "Columns", out columns))
            {
                IList gridColumns = columns as IList;
                foreach (object gridColumn in gridColumns)
                {
                    if (index == this.GetAbsoluteVisibleIndex(gridColumn))
                    {
                        result = gridColumn;
                        break;
                    }
                }
            }

            if (result == null)
            {
                // The trace reports the visible column count to help compare a requested index
                // with the grid's size. That count excludes hidden columns.
                string message = string.Format("DevExpress.XtraGridControlTranslator.FindGridColumn Could not find column index {0} [Number of columns = {1}]", index, this.GetVisibleColumnCount(gridView));
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
            }

            return result;
        }

        /// <summary>
        /// Get the 'real' index, so it can be used by other methods, getting the value from the 'Column' itself can give a false value (GT-1038)
        /// </summary>
        private int GetAbsoluteVisibleIndex(object gridColumn)
        {
            // A grouped column (GroupIndex of 0 or more) gets its GroupIndex. Any other column
            // gets its VisibleIndex plus the view's GroupCount, and a hidden column gets -1. For
            // example, with GroupCount 2 the grouped columns are 0 and 1, and the columns with
            // VisibleIndex 0 and 3 become 2 and 5.
            int result = -1;

            object index;
            // Check to see if we are some kind of 'Group Column'
            if (Utilities.GetProperty(gridColumn, null, "GroupIndex", out index) && (int)index >= 0)
            {
                result = (int)index;
            }
            else
            {
                // We are not a group column, get the 'visible index', and add the Group counts if there was any
                object view, visibleIndex, visibleGroupCount;
                // All three reads must succeed, and the column's VisibleIndex must be 0 or more,
                // or the result stays -1.
                if ((Utilities.GetProperty(gridColumn, null, "VisibleIndex", out visibleIndex) && (int)visibleIndex >= 0)
                    && (Utilities.GetProperty(gridColumn, null, "View", out view))
                    && (Utilities.GetProperty(view, null, "GroupCount", out visibleGroupCount)))
                {
                    result = (int)visibleIndex + (int)visibleGroupCount;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls the parameterless GetSelectedRows and returns its first element. The result is -1
        /// when the call fails, returns null, or returns an empty array.
        /// </summary>
        private int GetFirstSelectedRow(object gridView)
        {
            int rowHandle = -1;
            object selectedRows;

            if (!Utilities.InvokeMethod(gridView, new object[] { }, "GetSelectedRows", out selectedRows) || selectedRows == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevExpress.XtraGridControlTranslator.GetFirstSelectedRow Cannot find First Selected Row in GridControl");

                return rowHandle;
            }

            int[] selectedRowsIndex = selectedRows as int[];
            if (selectedRowsIndex.Length > 0)
            {
                rowHandle = selectedRowsIndex[0];
            }

            return rowHandle;
        }

        private int GetFirstSelectedColumn(object gridView)
        {
            int columnIndex = -1;
            // Cell-level selection is read only when the version string does not begin with "3".
            // Otherwise the method goes straight to returning -1.
            string version = DevExpressUtilities.GetAssemblyVersion(XtraGridControlTranslator.GRID_CONTROL);
            if (!version.StartsWith("3"))
            {
                object selectedCells;
                // This should return an 'Array'
                if (!Utilities.InvokeOverloadedMethod(gridView, null, "GetSelectedCells", new Type[] { }, out selectedCells))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "DevExpress.XtraGridControlTranslator.GetFirstSelectedColumn Cannot find First Selected Column in GridControl");

                    return columnIndex;
                }
                Array selectedCellsArray = selectedCells as Array;
                // Only the first selected cell is used. Its Column is converted to an absolute
                // visible index, and when the Column cannot be read the method traces and returns
                // -1.
                if (selectedCellsArray.Length > 0)
                {
                    object column;
                    if (Utilities.GetProperty(selectedCellsArray.GetValue(0), null, "Column", out column))
                    {
                        return this.GetAbsoluteVisibleIndex(column);
                    }
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "GetFirstSelectedColumn", "'Column'");
                }
            }
            return columnIndex;
        }

        /// <summary>
        /// Simulates a mouse press on a cell. It gets the view info and its View, validates the
        /// cell, reads the column's ColumnHandle, and asks GetGridCellInfo(row, columnHandle) for
        /// the cell's bounds. It then calls the control's non-public OnMouseDown with a left-button
        /// event at the top-left corner of those bounds, for example at (120, 40) for a cell whose
        /// bounds start there.
        /// </summary>
        private void ClickCell(object control, int row, int column, int clickCount = 1)
        {
            // Get the Grid View
            object gridView;
            // Get the Grid View Info
            object gridViewInfo = this.ValidateGridViewInfo(control, out gridView);

            Type viewType = DevExpressUtilities.GetInstance(GRID_VIEW, false).GetType();

            // Get the View
            object view;
            // The View lookup is limited to public instance or static members, and the grid view
            // type is passed along with the binding flags.
            if (!Utilities.GetProperty(gridViewInfo, null, "View", out view, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, viewType) || view == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "ClickCell", "View");
                return;
            }

            if (gridViewInfo != null && this.ValidateCellExists(view, row, column))
            {
                object gridColumn = this.FindGridColumn(view, column);
                if (gridColumn != null)
                {
                    object columnHandle;
                    if (Utilities.GetProperty(gridColumn, null, "ColumnHandle", out columnHandle))
                    {
                        object gridCellInfo;
                        // The second parameter type comes from the column handle's runtime type,
                        // and the row is passed as given.
                        Type[] parameters = new Type[] { typeof(int), columnHandle.GetType() };
                        if (Utilities.InvokeOverloadedMethod(gridViewInfo, new object[] { row, columnHandle }, "GetGridCellInfo", parameters, out gridCellInfo) && gridCellInfo != null)
                        {
                            object bounds;
                            //Get the bound rectangle
                            if (Utilities.GetProperty(gridCellInfo, null, "Bounds", out bounds))
                            {
                                Rectangle boundRectangle = (Rectangle)bounds;
                                // The click count is carried in MouseEventArgs.Clicks and the
                                // wheel delta is zero. The press uses the cell's top-left corner,
                                // not its centre.
                                MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, clickCount, boundRectangle.X, boundRectangle.Y, 0);

                                //Get the Mouse Down event handler
                                MethodInfo onMouseDownHandler = control.GetType().GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                                // Calling the protected OnMouseDown makes the control handle a
                                // mouse press as it would a real one, including raising MouseDown
                                // to any subscribed handlers.
                                onMouseDownHandler.Invoke(control, new object[] { args });
                                return;
                            }
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, XtraGridControlTranslator.LOG_MESSAGE, "ClickCell", "Bounds");
                        }
                    }
                    // Reached when ColumnHandle, the cell info or Bounds cannot be obtained. Only
                    // the Bounds case gets its own extra trace first.
                    string message = string.Format("DevExpress.XtraGridControlTranslator.ClickCell Could not click on cell ({0}, {1})", row, column);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, message);
                }
            }
        }

        /// <summary>
        /// Counts the columns whose Visible property reads true. Columns whose flag cannot be read
        /// are not counted.
        /// </summary>
        private int GetVisibleColumnCount(object gridView)
        {
            int columnCount = 0;
            object columns;

            if (Utilities.GetProperty(gridView, null, "Columns", out columns))
            {
                IList gridColumns = columns as IList;
                foreach (object gridColumn in gridColumns)
                {
                    object result;
                    if (Utilities.GetProperty(gridColumn, null, "Visible", out result) && (bool)result)
                    {
                        ++columnCount;
                    }
                }
            }
            return columnCount;
        }

        /// <summary>
        /// Resolves the object id through the broker. If nothing is found it traces at Error level
        /// and throws ArgumentNullException, so this is the one failure that callers of the grid
        /// methods see as an exception instead of -1 or an empty string.
        /// </summary>
        private object VerifyGridControl(ObjectUri o, string methodName)
        {
            object control = base.Broker.GetObjectFromId(o.Id);
            if (control == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, XtraGridControlTranslator.LOG_MESSAGE, methodName, "GridControl");
                throw new ArgumentNullException("o");
            }
            return control;
        }
        #endregion
    }
}
