/*
 * Exposes a reflected grid control through the IVirtualGrid contract, so callers can read row and
 * column counts, cell text, headers and the current cell, write cell text, move the current cell
 * and scroll. Each operation first resolves the ObjectUri to a live object through the broker in
 * VerifyGridControlBase. It then walks Model, Item or CurrentCell by property name, and on any
 * failed step writes a trace and returns -1, an empty string or nothing. Callers use 0-based rows
 * and columns, while the grid is addressed 1-based with row 0 holding column headers, so every
 * call shifts indexes by one. Click, double-click and row or column selection throw
 * NotSupportedException, and the three cell events accept subscribers without ever raising them.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;


namespace RaltaRix.Translators.DotNet.Syncfusion
{
	public class GridControlBaseTranslator : BaseControlTranslator, IVirtualGrid
	{
		/// <summary>
		/// Created once in the constructor, so every Supports check and Model lookup on this
		/// translator shares the grid types the helper resolves and caches.
		/// </summary>
		private SyncfusionHelper syncfusionHelper = null;

		public GridControlBaseTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
			syncfusionHelper = new SyncfusionHelper();
		}

		public override bool Supports(object o)
		{
			if (o == null) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.Supports: Object is NULL");
				return false;
			}

			// Matches by an instance-of test against the grid base type, so derived grid classes
			// are accepted too; the result is false while the grid assembly is not loaded.
			if (syncfusionHelper.IsGridControlBase(o)) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Info, "GridControlBaseTranslator.Supports: {0} is a 'GridControlBase'", o.GetType().ToString());
				return true;
			}

			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			// Both type names are returned only for objects Supports accepts; anything else,
			// including null, gets an empty string.
			if (Supports(o)) {
				return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o)) {
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		public virtual int GetRowCount(ref ObjectUri o)
		{
			// With the default throwException, an unknown id throws ArgumentNullException here, so
			// the reflection calls below never receive null.
			object @object = VerifyGridControlBase(o, "GetRowCount");

			object model;
			// The helper's GridModel type is passed with the property name; the && stops before
			// RowCount is read when the lookup fails or yields null.
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && model != null) {
				object rowCount;
				if (Utilities.GetProperty(model, null, "RowCount", out rowCount, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					// The -1 failure value below stays distinct from a real count of 0.
					return Convert.ToInt32(rowCount);
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetRowCount: Failed to get row count");
			return -1;
		}

		public virtual int GetColumnCount(ref ObjectUri o)
		{
			object @object = VerifyGridControlBase(o, "GetColumnCount");

			object model;
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && model != null) {
				object colCount;
				if (Utilities.GetProperty(model, null, "ColCount", out colCount, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					return Convert.ToInt32(colCount);
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetColumnCount: Failed to get column count");
			return -1;
		}

		public virtual int GetSelectedRow(ref ObjectUri o)
		{
			object @object = VerifyGridControlBase(o, "GetSelectedRow");

			object currentCell;
			if (Utilities.GetProperty(@object, null, "CurrentCell", out currentCell, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && currentCell != null) {
				object rowIndex;
				if (Utilities.GetProperty(currentCell, null, "RowIndex", out rowIndex, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					// RowIndex 3 becomes 2 after the shift; a RowIndex of 0, the header row,
					// becomes -1, the same value returned on failure.
					int index = Convert.ToInt32(rowIndex);
					index -= 1; //convert to 0 based index
					return index;
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetSelectedRow: Failed to get row index");
			return -1;
		}

		public virtual int GetSelectedColumn(ref ObjectUri o)
		{
			object @object = VerifyGridControlBase(o, "GetSelectedColumn");

			object currentCell;
			if (Utilities.GetProperty(@object, null, "CurrentCell", out currentCell, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && currentCell != null) {
				object colIndex;
				if (Utilities.GetProperty(currentCell, null, "ColIndex", out colIndex, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					// ColIndex 1 maps to column 0, and ColIndex 0 yields -1, matching the failure
					// value.
					int index = Convert.ToInt32(colIndex);
					index -= 1; //convert to 0 based index
					return index;
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetSelectedColumn: Failed to get column index");
			return -1;
		}

		public virtual string GetCellValue(ref ObjectUri o, int row, int column)
		{
			object @object = VerifyGridControlBase(o, "GetCellValue");

			object model;
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && model != null) {
				object item;
				// Item is an indexed property taking (row, column); caller row 0, column 2 reads
				// grid cell [1, 3], so grid row 0 and column 0 are never reached from here.
				if (Utilities.GetProperty(model, new object[] { row+1, column+1 }, "Item", out item, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && item != null) {
					object formattedText;
					// FormattedText is the cell's display string; a null value falls through to
					// the empty-string failure result.
					if (Utilities.GetProperty(item, null, "FormattedText", out formattedText, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && formattedText != null) {
						return Convert.ToString(formattedText);
					}
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetCellValue: Failed to get cell value for row: {0}, col: {1}", row, column);
			return string.Empty;
		}

		public virtual string GetColumnHeader(ref ObjectUri o, int column)
		{
			object @object = VerifyGridControlBase(o, "GetColumnHeader");

			object model;
			// Negative column indexes are rejected before any cell is read; model row 0 supplies
			// the header text.
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && column > -1 && model != null) {
				object item;
				if (Utilities.GetProperty(model, new object[] { 0, column+1 }, "Item", out item, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && item != null) {
					object formattedText;
					if (Utilities.GetProperty(item, null, "FormattedText", out formattedText, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && formattedText != null) {
						return Convert.ToString(formattedText);
					}
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetColumnHeader: Failed to get column header for index: {0}", column);
			return string.Empty;
		}

		public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header)
		{
			object @object = VerifyGridControlBase(o, "GetColumnIndexByHeader");

			// Trimming both the query and each header lets padded headers match; whitespace-only
			// input becomes an empty string and is still searched for.
			header = header == null ? null : header.Trim();

			if (header == null) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.GetColumnIndexByHeader: Cannot get index when header is NULL");
				return -1;
			}

			object model;
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && model != null) {
				object colCount;
				if (Utilities.GetProperty(model, null, "ColCount", out colCount, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					int count = Convert.ToInt32(colCount);
					// Scans header cells from left to right and returns the first match, so with
					// duplicate headers the lowest index wins; i is in the caller's 0-based
					// numbering, the same one GetColumnHeader takes.
					for (int i = 0; i <= count; i++) {
						object item;
						if (Utilities.GetProperty(model, new object[] { 0, i+1 }, "Item", out item, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && item != null) {
							object formattedText;
							if (Utilities.GetProperty(item, null, "FormattedText", out formattedText, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && formattedText != null) {
								string txt = Convert.ToString(formattedText);
								txt = txt.Trim();
								// The ignoreCase overload compares using the current culture, so
								// "NAME" matches "Name".
								if (String.Compare(header, txt, true) == 0) {
									return i;
								}
							}
						}
					}
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.GetColumnIndexByHeader: Failed to get column index for header: {0}", header);
			return -1;
		}

		public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value)
		{
			// Passing false turns an unknown id into a silent no-op instead of an exception,
			// unlike the read methods.
			object @object = VerifyGridControlBase(o, "SetCellValue", false);

			if (@object == null) {
				return;
			}

			object model;
			if (Utilities.GetProperty(@object, null, "Model", out model, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel) && model != null) {
				object item;
				if (Utilities.GetProperty(model, new object[] { row+1, column+1 }, "Item", out item, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && item != null) {
					// The string goes to FormattedText, so the grid receives display text; a
					// refused write is logged as a warning, and the method still returns normally.
					if (!Utilities.SetProperty(item, value, null, "FormattedText")) {
						ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.SetCellValue: Unable to set value: {0}, at row: {1}, col: {2}", value, row, column);
					}
					return;
				}
			}

			// Reached only when Model or the target cell could not be obtained.
			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.SetCellValue: Failed to set value: {0}, at row: {1}, col: {2}", value, row, column);
			return;
		}

		/// <summary>
		/// Always throws NotSupportedException after a warning trace, as do DoubleClickCell,
		/// SelectRow and SelectColumn.
		/// </summary>
		public virtual void ClickCell(ref ObjectUri o, int row, int column)
		{
			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.ClickCell: Method is not supported");
			throw new NotSupportedException();
		}

		public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
		{
			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.DoubleClickCell: Method is not supported");
			throw new NotSupportedException();
		}

		public virtual void SelectCell(ref ObjectUri o, int row, int column)
		{
			object @object = VerifyGridControlBase(o, "SelectCell", false);

			if (@object == null) {
				return;
			}

			object currentCell;
			if (Utilities.GetProperty(@object, null, "CurrentCell", out currentCell, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance) && currentCell != null) {
				object result;
				// The explicit (int, int) signature picks the two-integer MoveTo overload; caller
				// cell (2, 0) moves to grid cell (3, 1).
				if (Utilities.InvokeOverloadedMethod(currentCell, new object[] { row+1, column+1 }, "MoveTo", new Type[] { typeof(int), typeof(int) }, out result)) {
					// MoveTo's return value reports whether the move happened; false is only
					// logged, never thrown.
					bool moveToStatus = Convert.ToBoolean(result);
					if (!moveToStatus) {
						ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.SelectCell: Unable to select cell at row: {0}, col: {1}", row, column);
					}
					return;
				}
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.SelectCell: Failed to select cell at row: {0}, col: {1}", row, column);
			return;
		}

		public virtual void SelectRow(ref ObjectUri o, int row, bool value)
		{
			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.SelectRow: Method is not supported");
			throw new NotSupportedException();
		}

		public virtual void SelectColumn(ref ObjectUri o, int column, bool value)
		{
			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.SelectColumn: Method is not supported");
			throw new NotSupportedException();
		}

		public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
		{
			object @object = VerifyGridControlBase(o, "EnsureVisible", false);

			if (@object == null) {
				return;
			}

			object result;
			// ScrollCellInView is called on the grid itself rather than on the current cell, with
			// the same 1-based shift; a false result is only logged.
			if (Utilities.InvokeOverloadedMethod(@object, new object[] { row+1, column+1 }, "ScrollCellInView", new Type[] { typeof(int), typeof(int) }, out result)) {
				bool moveToStatus = Convert.ToBoolean(result);
				if (!moveToStatus) {
					ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "GridControlBaseTranslator.EnsureVisible: Unable to scroll to cell at row: {0}, col: {1}", row, column);
				}
				return;
			}

			ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.EnsureVisible: Failed to scroll to cell at row: {0}, col: {1}", row, column);
			return;
		}

		/// <summary>
		/// Empty accessors discard every handler, so subscribing succeeds but none of these three
		/// events is ever raised.
		/// </summary>
		public virtual event VirtualGridCellEventDelegate GridCellClicked {
			add {}
			remove {}
		}

		public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked {
			add {}
			remove {}
		}

		public virtual event VirtualGridCellEventDelegate GridCellSelected {
			add {}
			remove {}
		}

		/// <summary>
		/// Shared by every grid method: looks the id up in the broker and either throws or, when
		/// throwException is false, returns null for the caller to check.
		/// </summary>
		private object VerifyGridControlBase(ObjectUri o, string methodName, bool throwException = true)
		{
			// Retrieve the Object from the Broker
			object @object = Broker.GetObjectFromId(o.Id);

			// Verify
			if (@object == null) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "GridControlBaseTranslator.{0}: Failed to get 'GridControlBase' for Object ID: {1}", methodName, o.Id);
				if (throwException) {
					throw new ArgumentNullException("o");
				}
			}

			return @object;
		}
	}
}
