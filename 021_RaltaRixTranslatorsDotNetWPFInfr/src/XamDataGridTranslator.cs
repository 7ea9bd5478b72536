/*
 * Translates a remote grid handle into reflective reads and actions on an Infragistics XamDataGrid
 * inside a WPF process. This lets an automation client count rows and columns, read and write cell
 * values, and select, scroll and click cells without referencing the grid's assembly. Every public
 * operation resolves the live control from the broker through VerifyXamDataGrid, then walks its
 * object model by property and method names with the shared Utilities reflection helpers. Cell
 * operations share GetGridCell, which copies the Records and Cells collections into arrays to
 * reach a position by index. Subscribing wires the grid's CellActivated event to OnCellActivated,
 * which forwards the record and field indexes as a GridCellClicked notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Torrovio.Interop;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
  /// <summary>
  /// Failures in the grid walk are traced rather than thrown, and reads return -1 or an empty
  /// string as sentinels; only a handle that no longer resolves throws.
  /// </summary>
  public class XamDataGridTranslator : WPFItemsControlTranslator, IWPFDataGrid
  {
    #region Constants

    /// <summary>
    /// Added to both coordinates of a cell's top-left origin, so the click lands 10 units right of
    /// and below that corner, inside the cell rather than on its edge.
    /// </summary>
    private const int CLICK_POINT_OFFSET = 10;

    /// <summary>
    /// Format string whose first slot takes the method name and whose second takes the item that
    /// could not be read or set.
    /// </summary>
    private const string LOG_MESSAGE = "Infragistics XamDataGridTranslator.{0}: Failed to get {1}";
    /// <summary>
    /// Compared against Type.ToString(), which yields the namespace-qualified name without an
    /// assembly, so only this exact type matches and derived grid types are rejected.
    /// </summary>
    private const string XAMDATAGRID_CLASS = "Infragistics.Windows.DataPresenter.XamDataGrid";

    #endregion

    /// <summary>
    /// Adds no state of its own; the broker passed here is what VerifyXamDataGrid and
    /// OnCellActivated later use to map between ids and live objects.
    /// </summary>
    public XamDataGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
      : base(virtualBroker, invokeManagementService)
    {
    }

    #region IAdapterPack Members

    /// <summary>
    /// Claims an object only when its runtime type name equals XAMDATAGRID_CLASS exactly; null is
    /// rejected before GetType would throw.
    /// </summary>
    public override bool Supports(object o)
    {
       if( o == null )
        return false;

      // verify context class meets criteria
      if( o.GetType().ToString( ) == XAMDATAGRID_CLASS)
      {
        // Logs the matching type and the module it was loaded from, so a trace shows which loaded
        // assembly supplied the grid.
        ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Info, string.Format("XamDataGridTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name));
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the assembly-qualified interface name for a supported grid, and an empty string for
    /// anything else so the caller can try other translators.
    /// </summary>
    public override string VirtualInterfaceTypeName(object o)
    {
      if (Supports(o))
        return "RaltaRix.Adapters.DotNet.Interfaces.IWPFDataGrid, RaltaRix.Adapters.DotNet.Interfaces";

      return string.Empty;
    }

    /// <summary>
    /// Like VirtualInterfaceTypeName, gives the assembly-qualified adapter type for supported grids
    /// and an empty string otherwise.
    /// </summary>
    public override string TargetTypeName(object o)
    {
      if (Supports(o))
        return "RaltaRix.Adapters.DotNet.WPF.DataGrid, RaltaRix.Adapters.DotNet";

      return string.Empty;
    }
    #endregion

    #region IWPFDataGrid

    /// <summary>
    /// Counts columns as the number of fields in the grid's default field layout; any missing link
    /// in the DefaultFieldLayout, Fields, Count chain yields -1.
    /// </summary>
    public int GetColumnCount(ref ObjectUri o)
    {
      var gridObj = VerifyXamDataGrid(o, "GetColumnCount");

      // grab the default field layout
      object fieldLayout;
      if (Utilities.GetProperty(gridObj, null, "DefaultFieldLayout", out fieldLayout))
      {
        if (fieldLayout != null) // can be null if this is a non-working grid "designer instance"
        {
          object fieldList;
          if (Utilities.GetProperty(fieldLayout, null, "Fields", out fieldList))
          {
            if (fieldList != null) // can be null if this is a non-working grid "designer instance"
            {
              object count;
              // Convert.ToInt32 is used rather than an unboxing cast, which would throw unless the
              // boxed value were exactly an int.
              if (Utilities.GetProperty(fieldList, null, "Count", out count))
                return Convert.ToInt32(count);
            }
          }
        }
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetColumnCount: Failed to get 'ColumnCount' for 'XamDataGrid' {0}", gridObj.ToString());
      // -1 is the sentinel GetColumnIndexByHeader checks for before it scans headers.
      return -1;
    }


    /// <summary>
    /// Counts rows as the Count of the grid's Records collection, returning -1 when the collection
    /// or its count can't be read.
    /// </summary>
    public int GetRowCount(ref ObjectUri o)
    {
      var gridObj = VerifyXamDataGrid(o, "GetRowCount");

      // grab the records collection
      object records;
      if (Utilities.GetProperty(gridObj, null, "Records", out records))
      {
        if (records != null) // can be null if this is a non-working grid "designer instance"
        {
          object count;
          if (Utilities.GetProperty(records, null, "Count", out count))
            return Convert.ToInt32(count);
        }
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetRowCount: Failed to get 'RowCount' for 'XamDataGrid' {0}", gridObj.ToString());
      return -1;
    }

    /// <summary>
    /// Reads the Label of the field at position column in the default field layout; a null label
    /// and a failed lookup both give an empty string, so the caller cannot tell them apart.
    /// </summary>
    public string GetColumnHeader(ref ObjectUri o, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "GetColumnHeader");

      // grab the default field layout
      object fieldLayout;
      if (Utilities.GetProperty(gridObj, null, "DefaultFieldLayout", out fieldLayout))
      {
        if (fieldLayout != null) // can be null if this is a non-working grid "designer instance"
        {
          object fieldList;
          if (Utilities.GetProperty(fieldLayout, null, "Fields", out fieldList))
          {
            // ElementAt walks the enumeration to the requested position; a column at or past the
            // field count throws ArgumentOutOfRangeException instead of reaching the trace below.
            var fieldMin = ((IEnumerable)fieldList).Cast<object>().ElementAt(column);
            if (fieldMin != null) // can be null if this is a non-working grid "designer instance"
            {
              object headerLabel;
              if (Utilities.GetProperty(fieldMin, null, "Label", out headerLabel))
                return headerLabel != null ? headerLabel.ToString() : string.Empty;
            }
          }
        }
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetColumnHeader: Failed to get 'ColumnHeader' for 'XamDataGrid' {0}", gridObj.ToString());
      return string.Empty;
    }


    /// <summary>
    /// Reports the index of the grid's active record, not of a selection set; when no record is
    /// active, ActiveRecord is null and -1 comes back.
    /// </summary>
    public int GetSelectedRow(ref ObjectUri o)
    {
      var gridObj = VerifyXamDataGrid(o, "GetSelectedRow");

      object activeRecord;
      if (Utilities.GetProperty(gridObj, null, "ActiveRecord", out activeRecord))
      {
        if (activeRecord != null) // can be null if this is a non-working grid "designer instance"
        {
          object index;
          if (Utilities.GetProperty(activeRecord, null, "Index", out index))
            return Convert.ToInt32(index);
        }
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetSelectedRow: Failed to get 'SelectedRow' for 'XamDataGrid' {0}", gridObj.ToString());
      return -1;
    }

    /// <summary>
    /// Scrolls the cell into view first and only then sets its IsSelected property to true, so
    /// selection is attempted only after the scroll call is accepted.
    /// </summary>
    public void SelectCell(ref ObjectUri o, int row, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "SelectCell");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.SelectCell: Failed to get 'SelectCell' for 'XamDataGrid' {0}", gridObj.ToString());
        return;
      }

      object visible;
      // Same call as the private EnsureVisible, except that here a failed invoke or a non-null
      // result ends the method before the cell is selected.
      if (!Utilities.InvokeMethod(gridObj, new object[] { cellObj }, "BringCellIntoView", out visible) || visible != null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "EnsureVisible", "'BringCellIntoView'");
        return;
      }

      // SelectCell cell
      if (cellObj != null)
      {
        if (Utilities.SetProperty(cellObj, true, null, "IsSelected"))
          return;
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.SelectCell: Failed to set 'Selected' for 'XamDataGrid' {0}", gridObj.ToString());
    }

    /// <summary>
    /// Returns the cell's Value as text through ToString; a missing cell and a null value both give
    /// an empty string and are traced as warnings.
    /// </summary>
    public string GetCellValue(ref ObjectUri o, int row, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "GetCellValue");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.{0}: Failed to get {1}", "GetCellValue", "cell");
        return string.Empty;
      }

      object cellValue;
      if (!Utilities.GetProperty(cellObj, null, "Value", out cellValue) || cellValue == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.{0}: Failed to get {1}", "GetCellValue", "Value");
        return string.Empty;
      }

      // ToString formats with the current culture, so a decimal 12.5 may come back as "12.5" or
      // "12,5".
      var value = cellValue.ToString();
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "XamDataGridTranslator.GetCellValue: {0}", value);
      return value;
    }

    /// <summary>
    /// Hands the string unchanged to the cell's Value property; any conversion to the field's data
    /// type is left to SetProperty and the grid, and a failure is only traced.
    /// </summary>
    public void SetCellValue(ref ObjectUri o, int row, int column, string value)
    {
      var gridObj = VerifyXamDataGrid(o, "SetCellValue");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetCellValue", "Cell");
        return;
      }

      if (!Utilities.SetProperty(cellObj, value, null, "Value"))
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.SetCellValue: Failed to set Value");
    }

    /// <summary>
    /// Sets IsSelected on the record at position row to the given value, so true selects and false
    /// deselects; this code does not touch other records.
    /// </summary>
    public void SelectRow(ref ObjectUri o, int row, bool value)
    {
      var gridObj = VerifyXamDataGrid(o, "SelectRow");

      // grab the records collection
      object records;
      if (!Utilities.GetProperty(gridObj, null, "Records", out records) || records == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.{0}: Failed to get {1}", "SelectRow", "'Rows'");
        return;
      }

      // The records are reached by position through CopyTo; a collection that is not an
      // ICollection, or is empty, ends the call with a warning.
      var recCol = records as ICollection;
      if (recCol == null || recCol.Count == 0)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.GetGridCell: Rows Collection is null");
        return;
      }

      // get the row
      var recArray = new object[recCol.Count];
      // Copying into an array gives the positional access that ICollection lacks, at the cost of
      // one array per call sized to the record count.
      recCol.CopyTo(recArray, 0);
      // A row outside 0 to Count-1 throws IndexOutOfRangeException here, because no range check
      // comes before it.
      var recObj = recArray[row];
      
      if (recObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.GetGridCell: Row is null");
        return;
      }

      if (!Utilities.SetProperty(recObj, value, null, "IsSelected"))
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.{0}: Failed to set {1}", "SelectRow", "'Selected'");
    }

    /// <summary>
    /// Locates the cell and delegates to the private EnsureVisible overload, which only traces when
    /// scrolling fails.
    /// </summary>
    public void EnsureVisible(ref ObjectUri o, int row, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "EnsureVisible");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "Cell");
        return;
      }

      EnsureVisible(gridObj, cellObj);
    }

    /// <summary>
    /// Scans columns from 0 upward and returns the first whose header matches under ordinal,
    /// case-sensitive comparison. For headers "Id", "Name", "Name", asking for "Name" returns 1,
    /// and asking for "name" returns -1.
    /// </summary>
    public int GetColumnIndexByHeader(ref ObjectUri o, string header)
    {
      var gridObj = VerifyXamDataGrid(o, "GetColumnIndexByHeader");

      // Reuses the public column count, and each GetColumnHeader call in the loop resolves the
      // grid from the broker again; a count of -1 is passed straight through.
      var dataColCount = GetColumnCount(ref o);
      if (dataColCount == -1)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetColumnIndexByHeader: Failed to get 'ColumnIndexByHeader' for 'XamDataGrid' {0}", gridObj.ToString());
        return dataColCount;
      }

      for (var i = 0; i < dataColCount; i++)
      {
        var columnHeader = GetColumnHeader(ref o, i);
        if (string.Equals(columnHeader, header))
          return i;
      }

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamDataGridTranslator.GetColumnIndexByHeader: Failed to get 'ColumnIndexByHeader' for 'XamDataGrid' {0}", gridObj.ToString());
      return -1;
    }

    /// <summary>
    /// Locates the cell, scrolls it into view, makes it the grid's ActiveCell, measures the click
    /// point, focuses the grid, moves the cursor and presses the left button. A missing cell
    /// returns silently, while a failed activation is only traced and the click still goes ahead.
    /// </summary>
    public void ClickCell(ref ObjectUri o, int row, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "ClickCell");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
        return;

      // scroll the cell into view
      EnsureVisible(gridObj, cellObj);

      // activate the cell
      if (!Utilities.SetProperty(gridObj, cellObj, null, "ActiveCell"))
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "ClickCell", "'Row IsActive'");

      // convert click point to screen coordinates
      System.Drawing.Point screenPnt;
      // Scrolling already happened, so the point measured here is the cell's position after
      // scrolling. An empty result, which GetCellClickPoint returns on any failed step, stops the
      // click before focus or the cursor is changed.
      var relativePnt = GetCellClickPoint(ref o, gridObj, cellObj, out screenPnt);
      if (relativePnt.IsEmpty)
        return;

      // set the focus to the grid
      var control = gridObj as System.Windows.Controls.Control;
      // Focus is moved to the grid before the simulated click, so the grid holds keyboard focus
      // when the click arrives.
      control.Focus();

      // click the mouse at the new location
      Cursor.Position = screenPnt;
      // The handle belongs to the Win32 window hosting the grid, found through the
      // PresentationSource of its visual; HandleRef keeps this translator reachable until the
      // interop call completes.
      var handle = new System.Runtime.InteropServices.HandleRef(this, (PresentationSource.FromVisual(control) as HwndSource).Handle);
      // The cursor sits at screenPnt, while the press is addressed with the other point from
      // GetCellClickPoint, built from the grid-relative origin plus GetBounds.
      Utilities.MouseSimulator.ClickLeftMouseButton(handle, relativePnt.X, relativePnt.Y);
    }

    /// <summary>
    /// Same sequence and failure handling as ClickCell, ending in a double press of the left button
    /// instead of a single one.
    /// </summary>
    public void DoubleClickCell(ref ObjectUri o, int row, int column)
    {
      var gridObj = VerifyXamDataGrid(o, "DoubleClickCell");

      object rowObj;
      var cellObj = GetGridCell(gridObj, row, column, out rowObj);
      if (cellObj == null)
        return;

      // scroll the cell into view
      EnsureVisible(gridObj, cellObj);

      // activate the cell
      if (!Utilities.SetProperty(gridObj, cellObj, null, "ActiveCell"))
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "DoubleClickCell", "'Row IsActive'");

      // convert click point to screen coordinates
      System.Drawing.Point screenPnt;
      var relativePnt = GetCellClickPoint(ref o, gridObj, cellObj, out screenPnt);
      if (relativePnt.IsEmpty)
        return;

      // set the focus to the grid
      var control = gridObj as System.Windows.Controls.Control;
      control.Focus();

      // doubleclick the mouse at the new location
      Cursor.Position = screenPnt;
      var handle = new System.Runtime.InteropServices.HandleRef(this, (PresentationSource.FromVisual(control) as HwndSource).Handle);
      Utilities.MouseSimulator.DoubleClickLeftMouseButton(handle, relativePnt.X, relativePnt.Y);
    }


    #region Private Methods

    /// <summary>
    /// Resolves the id in the ObjectUri to the live grid. An id the broker no longer maps to an
    /// object is traced and raised as ArgumentNullException, so public methods never go on with a
    /// null grid.
    /// </summary>
    private object VerifyXamDataGrid(ObjectUri o, string methodName)
    {
      var obj = Broker.GetObjectFromId(o.Id);
      if (obj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.{0}: Failed to get {1}", methodName, "XamDataGrid");
        throw new ArgumentNullException("o");
      }

      return obj;
    }

    /// <summary>
    /// Returns an infragistics cell child
    /// </summary>
    private object GetGridCell(object gridObj, int row, int column, out object rowObj)
    {
      // Cleared first so that every early return leaves the out parameter null.
      rowObj = null;

      // grab the records collection
      object records;
      if (!Utilities.GetProperty(gridObj, null, "Records", out records) || records == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.GetGridCell: Failed to get 'GridCell' for 'XamDataGrid' {0}", gridObj.ToString());
        return null;
      }

      // note - an Infragistics collection is NOT an ICollection per se, there is an ItemCollection however
      var recCol = records as ICollection;
      // An empty grid also ends here, so on an empty grid any row index returns null instead of
      // throwing.
      if (recCol == null || recCol.Count == 0)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.GetGridCell: Rows Collection is null");
        return null;
      }

      // get the row
      var recArray = new object[recCol.Count];
      recCol.CopyTo(recArray, 0);
      // The position follows the copied order of Records; a row outside the range throws
      // IndexOutOfRangeException instead of returning null.
      rowObj = recArray[row];
      if (rowObj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.GetGridCell: Row is null");
        return null;
      }

      // get the cells
      object cells;
      if (!Utilities.GetProperty(rowObj, null, "Cells", out cells) || cells == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.{0}: Failed to get {1}", "GetGridCell", "Cells");
        return null;
      }

      // Cells are copied into an array in collection order, so the column index picks a cell by
      // position.
      var cellCol = cells as ICollection;
      var cellArray = new object[cellCol.Count];
      cellCol.CopyTo(cellArray, 0);

      // A column outside the cell count throws IndexOutOfRangeException rather than returning
      // null.
      return cellArray[column];
    }


    /// <summary>
    /// Asks the grid to scroll the cell into view by invoking BringCellIntoView reflectively; a
    /// failed invoke or a non-null return value is traced, and callers continue regardless.
    /// </summary>
    private void EnsureVisible(object dataGrid, object cellObj)
    {
      object visible;
      if (!Utilities.InvokeMethod(dataGrid, new object[] { cellObj }, "BringCellIntoView", out visible) || visible != null)
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "EnsureVisible", "'BringCellIntoView'");
    }

    /// <summary>
    /// Given the XamDataGrid object and the cell within, calculate the absolute, grid-relative, and screen-absolute
    /// points for clicking the cell in a mouse-action
    /// </summary>
    private System.Drawing.Point GetCellClickPoint(ref ObjectUri o, object gridObj, object cellObj, out System.Drawing.Point screenPnt)
    {
      // Set before any early return, so callers always get a defined screen point, Empty when the
      // measurement fails.
      screenPnt = System.Drawing.Point.Empty;

      // AssociatedCellValuePresenter is read with NonPublic instance binding flags; a null result
      // means no element was obtained for the cell, and the measurement stops.
      var bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
      object valuePresenter;
      if (!Utilities.GetProperty(cellObj, null, "AssociatedCellValuePresenter", out valuePresenter, bindingFlags, null, null) || valuePresenter == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetCellClickPoint", "AssociatedCellValuePresenter");
        return System.Drawing.Point.Empty;
      }

      // Infragistics returns inaccurate absolute screen points, so this logic runs the original point through a series of screen -> local calculations
      // in order to calculate the inaccuracy, which will then be subtracted from the actual click point in real-time

      object objPoint;
      // The point argument is the origin (0,0), so both PointToScreen and TranslatePoint report
      // where the presenter's top-left corner maps.
      object[] parameters = new object[] { new System.Windows.Point() };

      // calculate the screen-aboslute point (always inaccurate)
      if (!Utilities.InvokeMethod(valuePresenter, parameters, "PointToScreen", out objPoint) || objPoint == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetCellClickPoint", "PointToScreen");
        return System.Drawing.Point.Empty;
      }

      var cellScreenAbsOrigin = (System.Windows.Point) objPoint;
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, string.Format("XamDataGridTranslator.GetCellClickPoint: Cell Origin: ({0},{1})", cellScreenAbsOrigin.X, cellScreenAbsOrigin.Y));
      // A screen origin of (512.3, 410.7) plus the offset gives (522.3, 420.7), which Math.Round
      // turns into (522, 421). Math.Round rounds halves to even, so 522.5 would become 522.
      screenPnt = new System.Drawing.Point(
        (int)Math.Round(cellScreenAbsOrigin.X + CLICK_POINT_OFFSET),
        (int)Math.Round(cellScreenAbsOrigin.Y + CLICK_POINT_OFFSET));

      // calculate the grid-relative point (always accurate)
      parameters = new object[] { new System.Windows.Point(), gridObj };
      if (!Utilities.InvokeMethod(valuePresenter, parameters, "TranslatePoint", out objPoint) || objPoint == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetCellClickPoint", "TranslatePoint");
        return System.Drawing.Point.Empty;
      }

      // With gridObj as the target, TranslatePoint gives the presenter's origin in the grid's own
      // coordinates; the unboxing cast expects the reflective call to return a
      // System.Windows.Point.
      var cellGridAbsOrigin = (System.Windows.Point) objPoint;
      var point = new System.Drawing.Point(
        (int)Math.Round(cellGridAbsOrigin.X),
        (int)Math.Round(cellGridAbsOrigin.Y));
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, string.Format("XamDataGridTranslator.GetCellClickPoint: Cell Grid-Relative Origin: ({0},{1})", cellGridAbsOrigin.X, cellGridAbsOrigin.Y));

      // calculate the grid absolute coordinates
      var bounds = GetBounds(ref o);
      // GetBounds supplies the grid origin that shifts the grid-relative point below.
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, string.Format("XamDataGridTranslator.GetCellClickPoint: Grid Origin: ({0},{1})", bounds.X, bounds.Y));


      // click on the accurately-calculated relative point for grid-relative calls, and the inaccurate-calculated screen point for screen-relative calls
      point.X = point.X + bounds.X + CLICK_POINT_OFFSET;
      // A grid-relative origin of (120.4, 35.6) rounds to (120, 36); with bounds at (300, 200),
      // the returned point is (120+300+10, 36+200+10) = (430, 246).
      point.Y = point.Y + bounds.Y + CLICK_POINT_OFFSET;

      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, string.Format("XamDataGridTranslator.GetCellClickPoint: Click Point: ({0},{1})", point.X, point.Y));
      // The returned point and screenPnt are computed independently and can differ; the click
      // methods use screenPnt for the cursor and this point for the simulated press.
      return point;
    }
    #endregion

    #region Events

    /// <summary>
    /// Attaches a handler to an event found by name at run time, so the grid's own delegate type
    /// never has to be referenced. Delegate.CreateDelegate rebinds the Action's target and method
    /// to the event's handler type, which works when the event's argument type derives from
    /// EventArgs.
    /// </summary>
    private void AddGridEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
    {
      var eventInfo = obj.GetType().GetEvent(eventName);
      var newDel = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandler.Target, eventHandler.Method);
      if (newDel == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        return;
      }

      eventInfo.AddEventHandler(obj, newDel);
    }

    private void RemoveGridEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
    {
      var eventInfo = obj.GetType().GetEvent(eventName);
      // A fresh delegate still removes the earlier subscription, because delegates compare equal
      // when their type, target and method match.
      var delToRemove = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandler.Target, eventHandler.Method);
      eventInfo.RemoveEventHandler(obj, delToRemove);
    }

    /// <summary>
    /// Walks args.Cell, then its Record and Field, and reads both Index values; any missing link is
    /// traced and ends the handler without raising anything. Every exception is caught and traced,
    /// so none escapes into the grid's event raise.
    /// </summary>
    private void OnCellActivated(object sender, System.EventArgs args)
    {
      try
      {
        // The sender is checked against the exact grid type before its event arguments are read
        // reflectively.
        if (sender != null && sender.GetType().ToString().Equals(XAMDATAGRID_CLASS))
        {
          // arg.Cell
          object cellObj;
          if (!Utilities.GetProperty(args, null, "Cell", out cellObj) || cellObj == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnCellActivated", "'Cell'");
            return;
          }

          // cell.Record
          object recordObj;
          if (!Utilities.GetProperty(cellObj, null, "Record", out recordObj) || recordObj == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnCellActivated", "'Record'");
            return;
          }

          // cell.Field
          object fieldObj;
          if (!Utilities.GetProperty(cellObj, null, "Field", out fieldObj) || fieldObj == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnCellActivated", "'Field'");
            return;
          }

          // record.Index
          object recordIndex;
          if (!Utilities.GetProperty(recordObj, null, "Index", out recordIndex) || recordIndex == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnCellActivated", "'recordIndex'");
            return;
          }

          // arg.Cell.Field.Index
          object fieldIndex;
          if (!Utilities.GetProperty(fieldObj, null, "Index", out fieldIndex) || fieldIndex == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnCellActivated", "'fieldIndex'");
            return;
          }

          // Raised under the name GridCellClicked, with the record and field indexes as row and
          // column; activating the third cell of the second record gives row 1, column 2. The
          // (int) casts unbox and throw InvalidCastException, caught below, if an Index is boxed
          // as another type.
          ThrowEvent(Broker.GetObjectId(sender), "GridCellClicked", (int)recordIndex, (int)fieldIndex);
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Framework, ex);
      }
    }

    #endregion

    public event VirtualGridCellEventDelegate GridCellClicked;

    public event VirtualGridCellEventDelegate GridCellDoubleClicked;

    public event VirtualGridCellEventDelegate GridCellSelected;
  #endregion

    #region IWPFDataGridCell

    /// <summary>
    /// Subscribes to control events
    /// </summary>
    public override void SubscribeToEvents(object o)
    {
      // handle WPF event logic for the underlying object
      base.SubscribeToEvents(o);

      // The base class handles the general WPF events first. CellActivated is hooked only for the
      // exact XamDataGrid type; anything else is traced and keeps just the base subscriptions.
      if (o == null || !o.GetType().ToString().Equals(XAMDATAGRID_CLASS))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.SubscribeToEvents: Cannot add events for {0}", o == null ? "<null>" : o.ToString());
        return;
      }

      // add support for grid-specific events
      AddGridEvent(o, "CellActivated", OnCellActivated);
    }

    public override void UnSubscribeToEvents(object o)
    {
      // handle WPF event logic for the underlying object
      base.UnSubscribeToEvents(o);

      // Mirrors SubscribeToEvents: the base removes its handlers first, then RemoveGridEvent
      // detaches the CellActivated handler by rebuilding an equal delegate.
      if (o == null || !o.GetType().ToString().Equals(XAMDATAGRID_CLASS))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataGridTranslator.UnSubscribeToEvents: Cannot remove events for {0}", o == null ? "<null>" : o.ToString());
        return;
      }

      // remove support for grid-specific events
      RemoveGridEvent(o, "CellActivated", OnCellActivated);
    }

  #endregion
  }
}
