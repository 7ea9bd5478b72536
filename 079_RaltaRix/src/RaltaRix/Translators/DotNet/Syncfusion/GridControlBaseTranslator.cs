/*
 * Exposes a grid control in the inspected application as a virtual grid: Supports recognises
 * instances of the grid base type through SyncfusionHelper, and the two type-name methods then
 * name the virtual interface and target type for it. Each data method resolves the ObjectUri to a
 * live object through the broker, then reads or writes members by reflection, going through the
 * Model property for counts and cells and through CurrentCell for the selection. Callers use
 * 0-based rows and columns, while the grid is 1-based and keeps row 0 for headers, so every call
 * shifts indices by one. Failures are traced and reported as -1, an empty string or a silent
 * return, except that the read methods throw when the object id cannot be resolved.
 */
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using Torrovio.Interop;
using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using System;
using System.Windows.Forms;
using System.Reflection;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class GridControlBaseTranslator: BaseControlTranslator, IVirtualGrid
	{
		/// <summary>
		/// Created once per translator and reused, so the grid types it looks up by reflection stay
		/// cached across all calls on this instance.
		/// </summary>
		private SyncfusionHelper	syncfusionHelper = null;

		public GridControlBaseTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService): base(virtualBroker, invokeManagementService)
		{
			syncfusionHelper = new SyncfusionHelper();
		}

		/// <summary>
		/// Returns true only when o is an instance of the grid base type from the loaded grid
		/// assembly; a null object, or a process without that assembly, gives false.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) {
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.Supports: Object is NULL");
				return false;
			}
			if (syncfusionHelper.IsGridControlBase(o)) {
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "GridControlBaseTranslator.Supports: {0} is a 'GridControlBase'", o.GetType().ToString());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Yields the assembly-qualified name of the virtual grid interface for a supported object
		/// and an empty string for anything else.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o)) 
				return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces";

			return String.Empty;
		}

		/// <summary>
		/// Same pattern as VirtualInterfaceTypeName, naming the target type that wraps a supported
		/// grid.
		/// </summary>
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual";

			return String.Empty;
		}
			
		/// <summary>
		/// Reads Model.RowCount by reflection, matching Model against the cached grid model type,
		/// which is null when the grid assembly is absent. The count is returned as the grid
		/// reports it, without the index shift the cell methods apply. It returns -1 if the model
		/// or count cannot be read and throws ArgumentNullException if the id does not resolve.
		/// </summary>
		public virtual int GetRowCount(ref ObjectUri o)
		{
			object gridControlBase = VerifyGridControlBase(o, "GetRowCount");
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (model != null)
				{
					object rowCount;
					if (Utilities.GetProperty(model, null, "RowCount", out rowCount))
						return Convert.ToInt32(rowCount);
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetRowCount: Failed to get row count");
			return -1;
		}

		/// <summary>
		/// Mirrors GetRowCount using the ColCount property, with -1 on failure.
		/// </summary>
		public virtual int GetColumnCount(ref ObjectUri o)
		{
			object gridControlBase = VerifyGridControlBase(o, "GetColumnCount");
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (model != null)
				{
					object colCount;
					if (Utilities.GetProperty(model, null, "ColCount", out colCount))
						return Convert.ToInt32(colCount);
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetColumnCount: Failed to get column count");
			return -1;
		}
		
		/// <summary>
		/// Reads CurrentCell.RowIndex and shifts it to the 0-based convention; for example, a
		/// current cell on grid row 3 gives 2, and one on header row 0 gives -1, the same value
		/// used for failure.
		/// </summary>
		public virtual int GetSelectedRow(ref ObjectUri o)
		{
			object gridControlBase = VerifyGridControlBase(o, "GetSelectedRow");
			object currentCell;
			if (Utilities.GetProperty(gridControlBase, null, "CurrentCell", out currentCell) && currentCell != null)
			{
				object rowIndex;
				if (Utilities.GetProperty(currentCell, null, "RowIndex", out rowIndex))
				{
					int result = Convert.ToInt32(rowIndex);
					result = result - 1; //Translator works on 0-based index, syncfusion on 1-based index.
					return result;
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetSelectedRow: Failed to get row index");
			return -1;
		}

		/// <summary>
		/// Same as GetSelectedRow but reads CurrentCell.ColIndex, so grid column 1 becomes 0.
		/// </summary>
		public virtual int GetSelectedColumn(ref ObjectUri o)
		{		
			object gridControlBase = VerifyGridControlBase(o, "GetSelectedColumn");
			object currentCell;
			if (Utilities.GetProperty(gridControlBase, null, "CurrentCell", out currentCell) && currentCell != null)
			{
				object colIndex;
				if (Utilities.GetProperty(currentCell, null, "ColIndex", out colIndex))
				{
					int result = Convert.ToInt32(colIndex);
					result = result - 1; //Translator works on 0-based index, syncfusion on 1-based index.
					return result;
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetSelectedColumn: Failed to get column index");
			return -1;
		}
		
		/// <summary>
		/// Shifts both indices by one before reading the model's indexed Item property, so row 0,
		/// column 0 reads grid cell (1, 1). The result is the cell's FormattedText; a missing
		/// model, cell or text gives an empty string, which callers cannot tell apart from an empty
		/// cell.
		/// </summary>
		public virtual string GetCellValue(ref ObjectUri o, int row, int column) 
		{
			object gridControlBase = VerifyGridControlBase(o, "GetCellValue");
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (model != null)
				{
					object cell;
					//Translator works on 0-based index, syncfusion on 1-based index.
					if (Utilities.GetProperty(model, new object[] { row+1, column+1 }, "Item", out cell))
					{
						if (cell != null)
						{
							object text;
							if (Utilities.GetProperty(cell, null, "FormattedText", out text) && text != null)
								return Convert.ToString(text);
						}
					}
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetCellValue: Failed to get cell value for row: {0}, col: {1}", row, column);
			return String.Empty;
		}

		/// <summary>
		/// Reads header text from grid row 0 at column+1; a negative column is rejected before any
		/// cell is read and, like every other failure, gives an empty string.
		/// </summary>
		public virtual string GetColumnHeader(ref ObjectUri o, int column) 
		{
			object gridControlBase = VerifyGridControlBase(o, "GetColumnHeader");
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (column > -1)
				{
					if (model != null)
					{
						object cell;
						//Translator works on 0-based index, syncfusion on 1-based index.
						if (Utilities.GetProperty(model, new object[] { 0, column+1 }, "Item", out cell))
						{
							if (cell != null)
							{
								object text;
								if (Utilities.GetProperty(cell, null, "FormattedText", out text) && text != null)
									return Convert.ToString(text);
							}
						}
					}
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetColumnHeader: Failed to get column header for index: {0}", column);
			return String.Empty;
		}
		
		/// <summary>
		/// Trims the requested header and compares it case-insensitively with each trimmed header
		/// cell, returning the 0-based index of the first match, so duplicate headers resolve to
		/// the lowest index. A null header is rejected before the model is read, while a
		/// whitespace-only header trims to empty and can match a blank header cell.
		/// </summary>
		public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header) 
		{
			object gridControlBase = VerifyGridControlBase(o, "GetColumnIndexByHeader");
			header = (header != null)? header.Trim() : null;
			if (header == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.GetColumnIndexByHeader: Cannot get index when header is NULL");
				return -1;
			}
				
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (model != null)
				{
					object colCount;
					if (Utilities.GetProperty(model, null, "ColCount", out colCount))
					{
						int total = Convert.ToInt32(colCount);
						for (int i = 0; i <= total; i++)
						{
							object cell;
							//Translator works on 0-based index, syncfusion on 1-based index.
							//0 represents the header in Syncfusion
							if (Utilities.GetProperty(model, new object[] { 0, i+1 }, "Item", out cell))
							{
								if (cell != null)
								{
									object text;
									if (Utilities.GetProperty(cell, null, "FormattedText", out text) && text != null)
									{
										string textVal = Convert.ToString(text);
										textVal = textVal.Trim();
										if (String.Compare(header, textVal, true) == 0)
											return i;
									}
								}
							}
						}
					}
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.GetColumnIndexByHeader: Failed to get column index for header: {0}", header);
			return -1;
		}
		
		/// <summary>
		/// Unlike the read methods, passes false so an unresolved id returns silently instead of
		/// throwing. The string is written to the cell's FormattedText with the same one-based
		/// shift as GetCellValue; a rejected write is traced as a warning, while a missing model or
		/// cell is traced as an error.
		/// </summary>
		public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value) 
		{
			object gridControlBase = VerifyGridControlBase(o, "SetCellValue", false);
			if (gridControlBase == null)
				return;
				
			object model;
			if (Utilities.GetProperty(gridControlBase, null, "Model", out model, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, syncfusionHelper.GridModel))
			{
				if (model != null)
				{
					object cell;
					if (Utilities.GetProperty(model, new object[] { row+1, column+1 }, "Item", out cell))
					{
						if (cell != null)
						{
							if (!Utilities.SetProperty(cell, value, null, "FormattedText"))
								ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.SetCellValue: Unable to set value: {0}, at row: {1}, col: {2}", value, row, column);

							return;
						}
					}
				}
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.SetCellValue: Failed to set value: {0}, at row: {1}, col: {2}", value, row, column);
		}
		
		/// <summary>
		/// Not supported: always traces a warning and throws NotImplementedException.
		/// </summary>
		public virtual void ClickCell(ref ObjectUri o, int row, int column) 
		{
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.ClickCell: Method is not supported");
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not supported: always traces a warning and throws NotImplementedException.
		/// </summary>
		public virtual void DoubleClickCell(ref ObjectUri o, int row, int column) 
		{
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.DoubleClickCell: Method is not supported");
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Moves the current cell by invoking the MoveTo(int, int) overload on CurrentCell with
		/// 1-based indices; a false result is only traced as a warning, and an unresolved id
		/// returns silently.
		/// </summary>
		public virtual void SelectCell(ref ObjectUri o, int row, int column) 
		{
			object gridControlBase = VerifyGridControlBase(o, "SelectCell", false);
			if (gridControlBase == null)
				return;
			
			object currentCell;
			if (Utilities.GetProperty(gridControlBase, null, "CurrentCell", out currentCell) && currentCell != null)
			{
				object result;
				if (Utilities.InvokeOverloadedMethod(currentCell, new object[] {row+1, column+1}, "MoveTo", new Type[] {typeof(int), typeof(int)}, out result))
				{
					bool ret = Convert.ToBoolean(result);
					if (!ret)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.SelectCell: Unable to select cell at row: {0}, col: {1}", row, column);
					}
					return;
				}
			}				

			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.SelectCell: Failed to select cell at row: {0}, col: {1}", row, column);
		}
		
		/// <summary>
		/// Not supported: always traces a warning and throws NotImplementedException.
		/// </summary>
		public virtual void SelectRow(ref ObjectUri o, int row, bool value) 
		{
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.SelectRow: Method is not supported");
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Not supported: always traces a warning and throws NotImplementedException.
		/// </summary>
		public virtual void SelectColumn(ref ObjectUri o, int column, bool value) 
		{
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.SelectColumn: Method is not supported");
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Calls the grid's ScrollCellInView(int, int) overload with both indices shifted by one; a
		/// false result traces a warning and a failed invocation traces an error, and in neither
		/// case does the caller get a signal.
		/// </summary>
		public virtual void EnsureVisible(ref ObjectUri o, int row, int column) 
		{
			object gridControlBase = VerifyGridControlBase(o, "EnsureVisible", false);
			if (gridControlBase == null)
				return;
			
			object result;
			if (Utilities.InvokeOverloadedMethod(gridControlBase, new object[] {row+1, column+1}, "ScrollCellInView", new Type[] {typeof(int), typeof(int)}, out result))
			{
				bool ret = Convert.ToBoolean(result);
				if (!ret)
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "GridControlBaseTranslator.EnsureVisible: Unable to scroll to cell at row: {0}, col: {1}", row, column);
				}
				return;
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.EnsureVisible: Failed to scroll to cell at row: {0}, col: {1}", row, column);
		}

		/// <summary>
		/// The three cell events have empty accessors, so subscribing and unsubscribing do nothing
		/// and handlers are never called.
		/// </summary>
		public virtual event VirtualGridCellEventDelegate GridCellClicked 
		{
			add {}
			remove{}
		}
	   
		public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked
		{
			add {}
			remove{}
		}
	   
		public virtual event VirtualGridCellEventDelegate GridCellSelected
		{
			add {}
			remove{}
		}
	  
		
		/// <summary>
		/// Resolves the ObjectUri id through the broker. With throwException true, the default used
		/// by the read methods, an unresolved id throws ArgumentNullException naming o. With false
		/// it traces and returns null, which SetCellValue, SelectCell and EnsureVisible check
		/// before going on.
		/// </summary>
		private object VerifyGridControlBase(ObjectUri o, string methodName, bool throwException = true)
		{
			object gridControlBase = Broker.GetObjectFromId(o.Id);
			if(gridControlBase == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "GridControlBaseTranslator.{0}: Failed to get 'GridControlBase' for Object ID: {1}", methodName, o.Id);
				if (throwException)
					throw new ArgumentNullException("o");
			}
			
			return gridControlBase;
		}
	}
}
