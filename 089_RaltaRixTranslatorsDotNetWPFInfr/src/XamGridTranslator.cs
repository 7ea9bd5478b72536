/*
 * Drives a grid control, recognised by its exact runtime type name, through the data-grid
 * interface by reading its properties and calling its methods by name through the Translator
 * helpers. Each public operation first turns the ObjectUri into the live grid with VerifyXamGrid,
 * which throws if the broker has no object for the id. Cell operations share GetGridCell, which
 * walks Rows to a row and then that row's Cells.All to a cell, and also hands back the row so
 * ScrollCellToVisibleRegion can bring it into view before a select or click. Most failures are
 * traced and reported as -1, "-1", an empty string or a plain return rather than an exception.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;

using Torrovio.Interop;

using Translator = Translators.DotNet.Common.Utilities;
using RaltaRix.Translators.DotNet.WPF;
using System.Windows.Threading;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
	public class XamGridTranslator
				: WPFDataGridTranslator, IWPFDataGrid
	{
		//Logging Messages
		private readonly string LOG_MESSAGE = "Infragistics XamGridTranslator.{0}: Failed to get {1}";

		//For Xaml Grid it is "Infragistics.Controls.Grids.XamGrid"
		private readonly string mXamGridTypeName = "Infragistics.Controls.Grids.XamGrid";


		#region IWPFDataGridCellPresenter overridden methods

		public XamGridTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{


		}


		/// <summary>
		/// Returns false for null and true only when the object's runtime type name equals
		/// mXamGridTypeName exactly; the assembly is not checked.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				return false;
			}

			//if match then supports else
			if (o.GetType().ToString() == mXamGridTypeName)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gives the assembly-qualified interface name for supported objects and an empty string
		/// for anything else, so callers can test for empty to reject.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFDataGrid, RaltaRix.Adapters.DotNet.Interfaces";
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Same pattern as VirtualInterfaceTypeName, naming the adapter type to create for a
		/// supported grid.
		/// </summary>
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.WPF.DataGrid, RaltaRix.Adapters.DotNet";
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Reads grid.Columns.Count and returns -1 if either read fails; a Count read that succeeds
		/// but yields null becomes 0 through Convert.ToInt32.
		/// </summary>
		public override int GetColumnCount(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			object xamGrid = VerifyXamGrid(o, "GetColumnCount");

			object columnObj = null;
			object columnCount = null;

			if (Translator.GetProperty(xamGrid, null, "Columns", out columnObj) && Translator.GetProperty(columnObj, null, "Count", out columnCount))
				return Convert.ToInt32(columnCount);
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetColumnCount: Failed to get 'ColumnCount' for 'XamGrid' {0}", xamGrid.ToString());
			return -1;
		}

		/// <summary>
		/// Reads grid.Rows.Count the same way as GetColumnCount, with -1 on failure.
		/// </summary>
		public override int GetRowCount(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			object xamGrid = VerifyXamGrid(o, "GetRowCount");

			object rowObj = null;
			object rowCount = null;

			if (Translator.GetProperty(xamGrid, null, "Rows", out rowObj) && Translator.GetProperty(rowObj, null, "Count", out rowCount))
				return Convert.ToInt32(rowCount);
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetRowCount: Failed to get 'RowCount' for 'XamGrid' {0}", xamGrid.ToString());
			return -1;
		}

		/// <summary>
		/// Takes the column by position from Columns.AllColumns, so column 2 is the third item
		/// enumerated, and returns its HeaderText. ElementAt throws for a column outside the
		/// collection. A null header and a failed read both return an empty string.
		/// </summary>
		public override string GetColumnHeader(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int column)
		{
			object xamGrid = VerifyXamGrid(o, "GetColumnHeader");

			object columnObj = null;
			object columnCount = null;

			if (Translator.GetProperty(xamGrid, null, "Columns", out columnObj) && Translator.GetProperty(columnObj, null, "AllColumns", out columnCount))
			{
				IEnumerable<object> objectList = ((System.Collections.IEnumerable)columnCount).Cast<object>();
				object desiredColumn = objectList.ElementAt(column);

				object headerText = null;

				if (Translator.GetProperty(desiredColumn, null, "HeaderText", out headerText))
				{
					return null != headerText ? headerText.ToString() : string.Empty;
				}
			}

			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetColumnHeader: Failed to get 'ColumnHeader' for 'XamGrid' {0}", xamGrid.ToString());
			return string.Empty;
		}

		/// <summary>
		/// Uses the row of the grid's ActiveCell, not any selection collection, so with no active
		/// cell the result is -1 even if rows are selected.
		/// </summary>
		public override int GetSelectedRow(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			object xamGrid = VerifyXamGrid(o, "GetSelectedRow");

			object activeCell = null;
			object row = null;
			object index = null;

			if (Translator.GetProperty(xamGrid, null, "ActiveCell", out activeCell) && null != activeCell
				&& Translator.GetProperty(activeCell, null, "Row", out row) && Translator.GetProperty(row, null, "Index", out index))
				return Convert.ToInt32(index);
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetSelectedRow: Failed to get 'SelectedRow' for 'XamGrid' {0}", xamGrid.ToString());
			return -1;
		}

		/// <summary>
		/// Scrolls the cell into view before setting its Selected property to true; if the cell
		/// cannot be found nothing is scrolled or selected.
		/// </summary>
		public override void SelectCell(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column)
		{
			object xamGrid = VerifyXamGrid(o, "SelectCell");

			object rowObj = null;
			object cellObj = GetGridCell(xamGrid, row, column, out rowObj);
			if (cellObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.SelectCell: Failed to get 'SelectCell' for 'XamGrid' {0}", xamGrid.ToString());
				return;
			}

			ScrollCellToVisibleRegion(xamGrid, rowObj, cellObj);
			if (!Translator.SetProperty(cellObj, true, null, "Selected"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.SelectCell: Failed to set 'Selected' for 'XamGrid' {0}", xamGrid.ToString());
			}
		}

		/// <summary>
		/// Fetches the row through the Rows collection's GetItem method rather than through
		/// GetGridCell, and sets its Selected property to the given value, so passing false
		/// deselects. No scrolling is done here.
		/// </summary>
		public override void SelectRow(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, bool value)
		{
			object xamGrid = VerifyXamGrid(o, "SelectRow");

			object rowObj = null;
			object[] args;
			if (!Translator.GetProperty(xamGrid, null, "Rows", out rowObj) || rowObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "SelectRow", "'Rows'");
				return;
			}

			// for method call we pass in a single row index as our single arg
			args = new object[] { Convert.ToInt32(row) };

			object rowObjItem = null;
			if (!Translator.InvokeMethod(rowObj, args, "GetItem", out rowObjItem) || rowObjItem == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "SelectRow", "'Item'");
				return;
			}


			// set the row data
			if (!Translator.SetProperty(rowObjItem, value, null, "Selected"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.{0}: Failed to set {1}", "SelectRow", "'Selected'");
			}
		}


		/// <summary>
		/// Returns the cell's Value as text. A missing cell, a failed read and a null value all
		/// return the string "-1", so a cell whose text is -1 reads the same as a failure.
		/// </summary>
		public override string GetCellValue(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column)
		{
			object xamGrid = VerifyXamGrid(o, "GetCellValue");

			object rowObj = null;
			object cellObj = GetGridCell(xamGrid, row, column, out rowObj);
			if (cellObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "GetCellValue", "cell");
				return "-1";
			}

			object value = null;
			if (!Translator.GetProperty(cellObj, null, "Value", out value) || null == value)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "GetCellValue", "Value");
				return "-1";
			}

			string returnValue = value.ToString();
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "XamGridTranslator.GetCellValue: {0}", returnValue);
			return returnValue;
		}

		/// <summary>
		/// Clicks with the real mouse: focuses the grid, finds the cell's UI element, takes the
		/// centre of its Rect in grid coordinates, converts it to screen coordinates, moves the
		/// cursor there and left-clicks once.
		/// </summary>
		public override void ClickCell(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column)
		{
			object xamGrid = VerifyXamGrid(o, "ClickCell");

			object rowObj = null;
			object cellObj = GetGridCell(xamGrid, row, column, out rowObj);
			if (cellObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "ClickCell", "Cell");
				return;
			}

			// The grid is used as a WPF Control both for Focus and for PointToScreen below.
			var _mControl = xamGrid as Control;
			_mControl.Focus();

			object cellElementObj = null;
			// An empty type array selects the parameterless GetUIElement overload.
			Type[] argTypes = new Type[0];
			if (!Translator.InvokeOverloadedMethod(cellObj, null, "GetUIElement", argTypes, out cellElementObj) || cellElementObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement pass 1");
			}

			// When the first attempt finds no element, the cell is scrolled into view and
			// GetUIElement is tried once more; if that also fails, no click is made.
			if (null == cellElementObj)
			{
				ScrollCellToVisibleRegion(xamGrid, rowObj, cellObj);
				if (!Translator.InvokeOverloadedMethod(cellObj, null, "GetUIElement", argTypes, out cellElementObj) || cellElementObj == null)
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement pass 2");
					return;
				}
			}


			// Last chance 
			object elementRect = null;
			if (!Translator.GetProperty(cellElementObj, null, "Rect", out elementRect) || elementRect == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement.Rect");
				return;
			}
			// Example: a Rect of X=10, Y=40, Width=80, Height=20 gives the grid point (50, 50),
			// which PointToScreen then turns into screen pixels.
			Rect rect = (Rect)elementRect;
			Point center = _mControl.PointToScreen(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
			// The cursor position takes whole pixels, so the screen coordinates are truncated
			// toward zero.
			System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)center.X, (int)center.Y);
			Translator.MouseSimulator.ClickLeftMouseButton(1);
		}

		/// <summary>
		/// Only scrolls; the column is still needed because GetGridCell must find the cell, and the
		/// cell drives the horizontal scroll.
		/// </summary>
		public override void EnsureVisible(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column)
		{
			object xamGrid = VerifyXamGrid(o, "EnsureVisible");

			object rowObj = null;
			object cellObj = GetGridCell(xamGrid, row, column, out rowObj);
			if (cellObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "EnsureVisible", "Cell");
				return;
			}

			ScrollCellToVisibleRegion(xamGrid, rowObj, cellObj);
		}

		/// <summary>
		/// Writes the string straight to the cell's Value property; any conversion to the column's
		/// data type happens only inside the property setter, if at all.
		/// </summary>
		public override void SetCellValue(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column, string value)
		{
			object xamGrid = VerifyXamGrid(o, "SetCellValue");

			object rowObj = null;
			object cellObj = GetGridCell(xamGrid, row, column, out rowObj);
			if (cellObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "SetCellValue", "Cell");
				return;
			}

			if (!Translator.SetProperty(cellObj, value, null, "Value"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.SetCellValue: Failed to set Value");
			}
		}


		/// <summary>
		/// Scans headers from index 0 upward with an ordinal, case-sensitive comparison and returns
		/// the first match. Returns -1 if the column count cannot be read or no header matches.
		/// Each GetColumnHeader call resolves the grid again.
		/// </summary>
		public override int GetColumnIndexByHeader(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string header)
		{
			object xamGrid = VerifyXamGrid(o, "GetColumnIndexByHeader");

			int columnCount = GetColumnCount(ref o);
			if (columnCount == -1)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetColumnIndexByHeader: Failed to get 'ColumnIndexByHeader' for 'XamGrid' {0}", xamGrid.ToString());
				return columnCount;
			}

			for (int i = 0; i < columnCount; i++)
			{
				string currentHeader = GetColumnHeader(ref o, i);
				if (string.Equals(currentHeader, header))
				{
					return (i);
				}
			}
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamGridTranslator.GetColumnIndexByHeader: Failed to get 'ColumnIndexByHeader' for 'XamGrid' {0}", xamGrid.ToString());
			return -1;
		}

		/// <summary>
		/// Subclasses can handle specific object types for connection to virtual events.
		/// </summary>
		/// <param name="o"></param>
		public override void SubscribeToEvents(object o)
		{
		}

		/// <summary>
		/// No-op, matching SubscribeToEvents: this translator wires up no events.
		/// </summary>
		public override void UnSubscribeToEvents(object o)
		{
		}

		#endregion

		#region helper methods

		/// <summary>
		/// Verifies that we're always working with the XamGrid
		/// Should be called from all the methods that require XamGrid
		/// </summary>
		/// <param name="o">The Broker's virtual URI (of the underlying XamGrid)</param>
		/// <param name="methodName">provided for useful debug messages</param>
		/// <returns></returns>
		private object VerifyXamGrid(RaltaRix.Virtual.Interfaces.ObjectUri o, string methodName)
		{
			// Resolves the broker id to the live grid; a null result means the id no longer maps
			// to an object.
			object xamGrid = base.Broker.GetObjectFromId(o.Id);
			if (xamGrid == null)
			{
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", methodName, "XamGrid");
                // The exception names parameter o even though o itself was not null; it is the
                // object behind o.Id that is missing.
                throw new ArgumentNullException("o");
			}

			return xamGrid;
		}


		/// <summary>
		/// Retrieves the XamGrid's cell at the (row, column) coordinates 
		/// passed in
		/// </summary>
		/// <param name="gridObj">The underlying XamGrid</param>
		/// <param name="row">row represented</param>
		/// <param name="column">column represented</param>
		/// <param name="rowObj">The row holding the cell</param>
		/// <returns>The XamGrid Cell else null</returns>
		private object GetGridCell(object gridObj, int row, int column, out object rowObj)
		{
			// Cleared first so the out parameter is null on every early return.
			rowObj = null;
			object rowsObj = null;

			// get the Rows collection
			if (!Translator.GetProperty(gridObj, null, "Rows", out rowsObj) || rowsObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.GetGridCell: Failed to get 'GridCell' for 'XamGrid' {0}", gridObj.ToString());
				return null;
			}

			// get the Count
			System.Collections.ICollection rowsCollection = rowsObj as System.Collections.ICollection;
			// A Rows value that is not an ICollection, or holds no rows, yields null.
			if (rowsCollection == null || rowsCollection.Count == 0)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.GetGridCell: Rows Collection is null");
				return null;
			}

			// copy to array
			object[] rowsArray = new object[rowsCollection.Count];
			// Copied into an array so the row can be taken by position; a row index outside the
			// array throws rather than returning null.
			rowsCollection.CopyTo(rowsArray, 0);

			// get the desired row
			rowObj = rowsArray[row];
			if (rowObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.GetGridCell: Row is null");
				return null;
			}

			// get the Cells object
			object cellsObj = null;
			if (!Translator.GetProperty(rowObj, null, "Cells", out cellsObj) || cellsObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "GetGridCell", "Cells");
				return null;
			}

			// get all cells
			object allCellsObj = null;
			// Cells.All is expected to hold every cell of the row in column order.
			if (!Translator.GetProperty(cellsObj, null, "All", out allCellsObj) || allCellsObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "GetGridCell", "All");
				return null;
			}

			// cast to cells array
			object[] cellsArray = allCellsObj as object[];
			if (cellsArray == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "GetGridCell", "Cells array is null");
				return null;
			}

			// return our target cell object
			return cellsArray[column];
		}

		/// <summary>
		/// Scrolls by setting the active row scroll region's FirstRow to the target row, then
		/// calling ScrollCellIntoView on that region with the cell and the active column scroll
		/// region. Missing regions stop it early; failures of the last two steps are only traced at
		/// Info, and callers continue either way.
		/// </summary>
		private void ScrollCellToVisibleRegion(object grid, object rowObj, object cellObj)
		{
			object activeRowRegionObj = null;
			object activeColRegionObj = null;

			if (!Translator.GetProperty(grid, null, "ActiveRowScrollRegion", out activeRowRegionObj) || activeRowRegionObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "ScrollCellToVisibleRegion", "XamGrid");
				return;
			}

			if (!Translator.GetProperty(grid, null, "ActiveColScrollRegion", out activeColRegionObj) || activeColRegionObj == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamGridTranslator.{0}: Failed to get {1}", "ScrollCellToVisibleRegion", "XamGrid");
				return;
			}

			if (!Translator.SetProperty(activeRowRegionObj, rowObj, null, "FirstRow"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "XamGridTranslator.{0}: Failed to set", "ScrollCellToVisibleRegion");
			}

			// The overload is chosen by the runtime types of the cell and column region, so the
			// parameter types must match them.
			Type[] typeArgs = new Type[] { cellObj.GetType(), activeColRegionObj.GetType() };
			object[] objArray = new object[] { cellObj, activeColRegionObj };
			object invokeObj = null;
			if (!Translator.InvokeOverloadedMethod(activeRowRegionObj, objArray, "ScrollCellIntoView", typeArgs, out invokeObj))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "XamGridTranslator.{0}: Failed to set", "ScrollCellToVisibleRegion");
			}
		}
		#endregion
	}
}
