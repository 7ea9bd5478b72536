/*
 * Connects a remote grid interface to the WinForms DataGridView controls that the broker tracks,
 * resolving an object id to a live control and working on it. Every grid method first looks up the
 * id through Broker, rejects anything that is not a DataGridView, checks row and column bounds,
 * and then reads or changes the grid. Most failures after that point are traced and answered with
 * -1, an empty string or no action, instead of throwing. SubscribeToEvents hooks the grid's own
 * click, mouse and current-cell events, and the handlers pass them back to the broker as named
 * events through ThrowEvent. Clicks asked for by the remote side are simulated by calling the
 * grid's protected mouse methods through reflection.
 */
using System;
using System.Reflection;
using Torrovio.Remoting;
using System.Windows.Forms;
using System.Threading;
using Torrovio.Interop;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.SharedMemory.Interop;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
   /// <summary>
   ///    This class provides object translation support for the WindowsForms DataGridView controls
   /// </summary>
   public class DataGridTranslator : BaseControlTranslator, IVirtualGrid, IVirtualControl
   {
      /// <summary>
      /// Holds no state of its own; both services go to the base class, and the Broker used by
      /// every method below is read from there.
      /// </summary>
      public DataGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) {}

      #region ITranslator-ish (services to the broker)

      /// <summary>
      ///    Returns whether the translator supports the target object
      /// </summary>
      /// <param name="o">Object to evaluate</param>
      /// <returns>true when the translator supports the target object</returns>
      public override bool Supports(object o)
      {
         // A null target is rejected before the type test, so the virtual and target type name
         // lookups can pass any object without checking it first.
         if (o == null)
            return false;
 
         // The target must be a Control before it can count as a grid, so any non-control object
         // is turned away here.
         Control c = o as Control;
         if (c == null)
            return false;

         // Only DataGridView and its subclasses are accepted; every other control is declined.
         if (c is DataGridView)
            return true;
         return false;
      }

      /// <summary>
      /// Returns the string class name that represents the virtual interface
      /// corresponding with the translator.
      /// </summary>
      /// <param name="o">Object to evaluate</param>
      /// <returns>String class name of the virtual interface that corresponds to the translator</returns>
      public override string VirtualInterfaceTypeName(object o)
      {
         // The value is an assembly-qualified name, the type name and then the assembly after the
         // comma, so the broker can load the interface type by name; unsupported objects get an
         // empty string.
         if (Supports(o))
            return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces";
         return string.Empty;
      }

      /// <summary>
      /// Returns the actual target type name for the specified object
      /// </summary>
      /// <param name="o">Object to evaluate</param>
      /// <returns>String class name of the virtual interface that corresponds to the supplied object</returns>
      public override string TargetTypeName(object o)
      {
         // These are found in RaltaRix.Adapters.Virtual.dll
         // which in turn translates the calls below into shared memory APIs
         // that are serviced on the server side in CScoutService
         if (Supports(o))
            return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual";
         // An empty string tells the caller that this translator has no target type for the
         // object.
         return string.Empty;
      }

      #endregion /// ITranslator services to the broker

      #region IVirtualGrid members

      /// <summary>
      ///    Retrieves the number of rows in the specified object
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <returns>Number of rows in the target object</returns>
      public virtual int GetRowCount(ref ObjectUri o)
      {
         // The id is resolved through the broker and cast with as, so an unknown id and an object
         // that is not a Control both become null here.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         // The argument exception is raised whenever the id does not resolve to a Control, even
         // though the ObjectUri itself is not null.
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // RowCount counts every row in the grid; when the grid lets users add rows, this
            // includes the blank new row at the bottom.
            return grid.RowCount;
         }

         // A Control that is not a DataGridView is traced first and then reported to the caller as
         // an exception.
         string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
         ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);

         throw new ApplicationException(message);

      }

      /// <summary>
      ///    Retrieves the number of columns in the specified object
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <returns>Number of columns in the target object</returns>
      public virtual int GetColumnCount(ref ObjectUri o)
      {
         // The lookup and checks match GetRowCount, so an unresolved id or a non-grid control
         // fails the same way.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // ColumnCount counts all columns, hidden ones included, so it matches the index range
            // the other methods accept.
            return grid.ColumnCount;
         }

         string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
         ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);

         throw new ApplicationException(message);
      }

      /// <summary>
      ///    Retrieves the index of the selected row (or -1 if none are selected)
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <returns>Index of the selected row or -1 if no row is selected</returns>
      public virtual int GetSelectedRow(ref ObjectUri o)
      {
         // The id is resolved and checked the same way as in the count methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // A single selected row is only looked for when the grid selects by row; in cell or
            // column modes the call traces and answers -1.
            if (grid.SelectionMode == DataGridViewSelectionMode.RowHeaderSelect ||
                grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
               // Exactly one selected row is needed; with none or several selected, for example
               // rows 2 and 5 in a multi-select grid, the count is not 1, so the mismatch is
               // traced and -1 is returned.
               if (grid.SelectedRows.Count == 1)
                  return grid.SelectedRows[0].Index;
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "Unexpected result: SelectedRows.Count != 1");
            }
            else
            {
               string message = "Grid not in a row select mode: " + grid.SelectionMode.ToString();
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }

         // Every non-throwing path that does not return a row index ends here, so -1 stands for no
         // selection, several selected rows and the wrong selection mode alike.
         return -1; // No selection
      }

      /// <summary>
      ///    Retrieves the index of the selected column (or -1 if none are selected)
      /// </summary>
     /// <param name="o">Object identifier</param>
      /// <returns>Index of the selected column or -1 if no column is selected</returns>
      public virtual int GetSelectedColumn(ref ObjectUri o)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // Column selection is read only in the two column-based selection modes; any other
            // mode is traced and answers -1.
            if (grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect ||
                grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect)
            {
               // An empty column selection answers -1 without a trace, unlike the wrong-mode case.
               if (grid.SelectedColumns.Count == 0)
                  return -1;
               // When several columns are selected, the first entry in SelectedColumns is the one
               // reported.
               return grid.SelectedColumns[0].Index;
            }

            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "The grid is not in column selection mode.");
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }

         return -1; // No selection
      }

      /// <summary>
      ///    Retrieves the specified cell's value
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="column">Column identifier</param>>
      /// <returns>Cell value</returns>
      public virtual string GetCellValue(ref ObjectUri o, int row, int column)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // Row and column are both zero-based and must lie inside RowCount and ColumnCount; an
            // index out of range falls through to the trace below.
            if (row >= 0 && row < grid.RowCount &&
                column >= 0 && column < grid.ColumnCount)
            {
               // A null cell value comes back as an empty string and any other value as its
               // ToString text, so an empty cell looks the same to the caller as an out-of-range
               // one.
               return (grid.Rows[row].Cells[column].Value == null) ? string.Empty : grid.Rows[row].Cells[column].Value.ToString();
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }

         // Only the out-of-range case reaches this point, because the non-grid case has already
         // thrown.
         ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "Cell out of bounds");

         return string.Empty;
      }

      /// <summary>
      ///    Retrieves the specified column's header caption
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="columnId">Column identifier</param>
      /// <returns>Column header caption</returns>
      public virtual string GetColumnHeader(ref ObjectUri o, int columnId)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         // We use the Index of the column for the column
         // identifier. However, consumers can also use the header
         // as an identifier if they use the GetColumnIndexByHeader function
         if (c is DataGridView)
         {
            DataGridView grid = (DataGridView)c;

            // The column's Name is returned, not its HeaderText, so the value can be fed back to
            // GetColumnIndexByHeader, which matches on Name; out-of-range ids give an empty string
            // without a trace.
            if (columnId >= 0 && columnId < grid.ColumnCount)
               return grid.Columns[columnId].Name;
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }

         return string.Empty;
      }

      /// <summary>
      ///    Retrieves the index of the column with the specified header.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="header">Column's header</param>
      /// <returns>Index of the column whose header matches the specified value</returns>
      /// <returns>-1 is returned when a column with the matching header cannot be found.</returns>
      public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         // Look up the column index by header... allows consumers to reference columns by header
         // if they want.
         if (c is DataGridView)
         {
            DataGridView grid = (DataGridView)c;

            // Columns are scanned in index order and the first Name match wins, so when two
            // columns share a name the lower index is returned.
            for (int cols = 0; cols < grid.Columns.Count; cols++)
            {
               // The comparison is ordinal and case-sensitive; a null header never matches, so the
               // method answers -1.
               if (grid.Columns[cols].Name.Equals(header))
                  return cols;
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }

         // Reached when no column matches or when the grid has no columns.
         return -1;
      }

      /// <summary>
      ///    Sets the value of a specific DataGridView cell.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="column">Column identifier</param>>
      /// <param name="value">New cell value</param>>
      public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = (DataGridView)c;
            // An out-of-range cell leaves the grid unchanged and, unlike most methods here, writes
            // no trace.
            if (row >= 0 && row < grid.RowCount &&
                column >= 0 && column < grid.ColumnCount)
            {
               string reason;

               string strValue = value;
               object convertedValue;
               // The text is parsed into the cell's ValueType before it is stored; for example
               // "42" in an Int32 column becomes the integer 42, while "4x2" fails and the cell
               // keeps its old value.
               if (ConvertCellValue(grid.Rows[row].Cells[column].ValueType, strValue, out convertedValue, out reason))
               {
                  // The converted value is written straight to the cell, so the grid sees a value
                  // of the right type and not the raw string.
                  grid.Rows[row].Cells[column].Value = convertedValue;
               }
               else
               {
                  // A failed conversion is only traced; the caller is not told that nothing was
                  // written.
                  ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, reason);
               }
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }

      /// <summary>
      ///    Clicks the specified grid cell.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="column">Column identifier</param>>
      public virtual void ClickCell(ref ObjectUri o, int row, int column)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // Rows.Count and Columns.Count bound the indexes the same way RowCount and ColumnCount
            // do in the other methods.
            if (row >= 0 && row < grid.Rows.Count && column >= 0 && column < grid.Columns.Count)
            {
               string reason;
               // The click is simulated as a single left click at the centre of the cell; any
               // failure reason from doClickCell is traced and not thrown.
               if (!doClickCell(grid, TranslatorClick.LeftClick, row, column, out reason))
               {
                  ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, reason);
                  return;
               }
            }
            else
            {
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "Cell is out of bounds");
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }

      /// <summary>
      ///    Double-clicks the specified grid cell.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="column">Column identifier</param>>
      public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            if (row >= 0 && row < grid.Rows.Count && column >= 0 && column < grid.Columns.Count)
            {
               string reason;
               // Identical to ClickCell except for the click kind, which makes doClickCell send a
               // second down and up pair with a double-click between them.
               if (!doClickCell(grid, TranslatorClick.LeftDoubleClick, row, column, out reason))
               {
                  ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, reason);
                  return;
               }
            }
            else
            {
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "Cell is out of bounds");
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }

      /// <summary>
      ///    Selects the specified cell of the data grid.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="column">Column identifier</param>>
      public virtual void SelectCell(ref ObjectUri o, int row, int column)
      {
         // Unlike the other grid methods, an id that does not resolve to a Control makes this call
         // return quietly instead of throwing.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            return;

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            if (row >= 0 && row < grid.Rows.Count && column >= 0 && column < grid.Columns.Count)
            {
               // Only the cell's Selected flag is set; the method itself clears no other
               // selection, and the current cell is not moved.
               grid.Rows[row].Cells[column].Selected = true;
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }

      /// <summary>
      ///    Selects the specified row of the datagrid according to the row select mode.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>>
      /// <param name="value">Boolean indicating select (true) or deselect (false)</param>
      public virtual void SelectRow(ref ObjectUri o, int row, bool value)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // Rows are only changed in the row-based selection modes; in any other mode the
            // request is traced and ignored.
            if (grid.SelectionMode == DataGridViewSelectionMode.RowHeaderSelect ||
                grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
               if (row >= 0 && row < grid.Rows.Count)
               {
                  // Passing false deselects the row, so the same call both selects and deselects.
                  grid.Rows[row].Selected = value;
               }
               else
               {
                  ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, "Row is out of bounds");
               }
            }
            else
            {
               string message = "Grid is not in row select mode: " + grid.SelectionMode.ToString();
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }

      /// <summary>
      ///    Selects the specified column of the datagrid according to the column select mode.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="column">Column identifier</param>>
      /// <param name="value">Boolean indicating select (true) or deselect (false)</param>
      public virtual void SelectColumn(ref ObjectUri o, int column, bool value)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = (DataGridView)c;
            // The bounds are checked before the mode, so an out-of-range column is reported as
            // such even when the grid is not in a column mode.
            if (column >= 0 && column < grid.ColumnCount)
            {
               // In full-column mode the column itself carries the selection.
               if (grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect)
               {
                  grid.Columns[column].Selected = value;
                  return;
               }
               // In column-header mode the header cell is the one marked selected.
               if (grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect)
               {
                  grid.Columns[column].HeaderCell.Selected = value;
                  return;
               }
               // Any other selection mode is traced and leaves the selection unchanged.
               string message = "Grid is not in column select mode: " + grid.SelectionMode.ToString();
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
               return;
            }
            string message2 = "Column index out of bounds. Index: " + column.ToString();
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message2);
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }
      
      /// <summary>
      ///    Ensures that the specified grid cell is visible.
      /// </summary>
      /// <param name="o">Object identifier</param>
      /// <param name="row">Row identifier</param>
      /// <param name="column">Column identifier</param>
      public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
      {
         // The id is resolved and checked the same way as in the other grid methods.
         Control c = Broker.GetObjectFromId(o.Id) as Control;
         if (c == null)
            throw new ArgumentNullException(nameof(o));

         if (c is DataGridView)
         {
            DataGridView grid = (DataGridView)c;
            if (row >= 0 && row < grid.Rows.Count && column >= 0 && column < grid.ColumnCount)
            {
               // Setting FirstDisplayedCell scrolls the grid until this cell is the first one
               // displayed, which brings it into view.
               grid.FirstDisplayedCell = grid.Rows[row].Cells[column];
            }
            else
            {
               // Both indexes are put in the trace so the out-of-range one can be seen.
               string message = string.Format("Row or column is out of bounds. Row: {0}, Column: {1}", row, column);
               ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            }
         }
         else
         {
            string message = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
            ScoutInterop.Trace(TraceSource.DotNetAssembly, TraceLevel.Error, message);
            throw new ApplicationException(message);
         }
      }
      /// <summary>
      ///    Grid cell click event
      /// </summary>
      public virtual event VirtualGridCellEventDelegate GridCellClicked
      {
         // Accessors that ignore subscribers; consumers do not get these events through the
         // accessors, only through the ThrowEvent calls in the handlers below, which use the same
         // event names.
         add{}
         remove{}
      }
      /// <summary>
      ///    Grid cell double-click event
      /// </summary>
      public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked
      {
      	// Same empty accessors as GridCellClicked; double clicks reach consumers only as the named
      	// GridCellDoubleClicked event.
      	add{}
      	remove{}
      }

      /// <summary>
      ///    Grid selection (cell, row, column) changed event
      /// </summary>
      public virtual event VirtualGridCellEventDelegate GridCellSelected
      {
         // Same empty accessors; selection changes reach consumers only as the named
         // GridCellSelected event raised from OnCurrentCellChanged.
         add{}
         remove{}
      }
      #endregion IVirtualGrid members

      #region IVirtualControl members

      /// <summary>
      /// Overload of SubscribeToEvents. Base class version handles control-wide events.
      /// This version adds subscription to control-specific events.
      /// </summary>
      /// <param name="o">Target control</param>
      public override void SubscribeToEvents(object o)
      {
         // The base class hooks the events common to all controls first; only the grid-specific
         // ones are added here.
         base.SubscribeToEvents(o);

         Control c = o as Control;
         if (c == null)
            return;

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // Each call adds another copy of each handler, so subscribing twice to the same grid
            // would raise every event twice until it is unsubscribed twice.
            grid.CellClick += new DataGridViewCellEventHandler(OnDataGridViewCellClick);
            grid.CellDoubleClick += new DataGridViewCellEventHandler(OnDataGridViewCellDoubleClick);
            grid.CellMouseDown += new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseDown);
            grid.CellMouseUp += new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseUp);
            grid.CurrentCellChanged += new EventHandler(OnCurrentCellChanged);
         }
      }

      /// <summary>
      /// Overload of UnSubscribeToEvents. Base class version handles control-wide events.
      /// This version handles control-specific events.
      /// </summary>
      /// <param name="o"></param>
      public override void UnSubscribeToEvents(object o)
      {
         // Mirrors SubscribeToEvents, removing the base events first and then the grid-specific
         // ones.
         base.UnSubscribeToEvents(o);

         Control c = o as Control;
         if (c == null)
            return;

         if (c is DataGridView)
         {
            DataGridView grid = c as DataGridView;
            // A new delegate still removes the earlier one, because delegates compare equal when
            // they share the same target and method.
            grid.CellClick -= new DataGridViewCellEventHandler(OnDataGridViewCellClick);
            grid.CellDoubleClick -= new DataGridViewCellEventHandler(OnDataGridViewCellDoubleClick);
            grid.CellMouseDown -= new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseDown);
            grid.CellMouseUp -= new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseUp);
            grid.CurrentCellChanged -= new EventHandler(OnCurrentCellChanged);
         }
      }
      #endregion IVirtualControl members
      #region Windows Event handlers

      /// <summary>
      /// Event handler for selection (cell, row, column) change events
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event argument block</param>
      private void OnCurrentCellChanged(object sender, EventArgs e)
      {
         // Only events raised by a DataGridView are handled; any other sender is ignored.
         DataGridView grid = sender as DataGridView;
         if (grid != null)
         {
            try
            {
               // CurrentCell is null when the grid has no current cell, for example when it is
               // empty, and no event is raised then.
               if (grid.CurrentCell != null)
               {
                  int colId = grid.CurrentCell.ColumnIndex;
                  int rowId = grid.CurrentCell.RowIndex;
                  // The grid is turned back into its broker id so the consumer gets the same
                  // identifier it passes to the grid methods, along with the row and column.
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellSelected", rowId, colId);
               }
            }
            catch
            {

            }
         }
      }

      /// <summary>
      /// Event handler for mouse-down events
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event argument block</param>
      private void OnDataGridViewCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
      {
         // Only events raised by a DataGridView are handled; any other sender is ignored.
         var grid = sender as DataGridView;
         if (grid != null)
         {
            try
            {
               var rowId = e.RowIndex;
               var colId = e.ColumnIndex;

               // A press on a header has a row or column index of -1, so this lookup throws and
               // the empty catch drops the event without reporting it.
               DataGridViewCell cell = grid.Rows[rowId].Cells[colId];
               var cellHeader = cell.OwningColumn.HeaderText;
               var cellValue = String.Empty;
               if (cell.Value != null)
               {
                  cellValue = cell.Value.ToString();
               }

               // Make the right call with the right coordinates
               colId = cell.ColumnIndex;
               rowId = cell.RowIndex;
               // Clicks tells apart the first press (1) and the second press of a double click
               // (2); presses with other buttons or counts raise nothing.
               var clicks = e.Clicks;
               if (e.Button == MouseButtons.Left && clicks == 1)
               {
                  // Left single clicks are reported by the cell-click handler
               }
               else if (e.Button == MouseButtons.Right && clicks == 1)
               {
                  // A single right press raises GridCellClicked; the mouse-up handler uses the
                  // same mapping, so one right click reports the cell from both handlers.
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellClicked", rowId, colId);
               }
               else if (e.Button == MouseButtons.Left && clicks == 2)
               {
                  // The second press of a left double click is reported as a double click; the
                  // grid's own CellDoubleClick handler also reports that gesture.
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellDoubleClicked", rowId, colId);
               }
               else if (e.Button == MouseButtons.Right && clicks == 2)
               {
                  // A right double click is reported under the same event name as a left one, so
                  // consumers cannot tell the buttons apart.
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellDoubleClicked", rowId, colId);
               }
            }
            catch
            {

            }
         }
      }

      /// <summary>
      /// Event handler for mouse-up events
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event argument block</param>
      private void OnDataGridViewCellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
      {
         // Only events raised by a DataGridView are handled; any other sender is ignored.
         var grid = sender as DataGridView;
         if (grid != null)
         {
            try
            {
               var rowId = e.RowIndex;
               var colId = e.ColumnIndex;

               // As in the mouse-down handler, a header row or column gives -1, the lookup throws
               // and the catch drops the event.
               DataGridViewCell cell = grid.Rows[rowId].Cells[colId];
               var cellHeader = cell.OwningColumn.HeaderText;
               var cellValue = String.Empty;
               if (cell.Value != null)
               {
                  cellValue = cell.Value.ToString();
               }

               // Make the right call with the right coordinates
               colId = cell.ColumnIndex;
               rowId = cell.RowIndex;
               var clicks = e.Clicks;
               // The button and click-count mapping is the same as in OnDataGridViewCellMouseDown,
               // applied to the release.
               if (e.Button == MouseButtons.Left && clicks == 1)
               {
                  // Left single clicks are reported by the cell-click handler
               }
               else if (e.Button == MouseButtons.Right && clicks == 1)
               {
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellClicked", rowId, colId);
               }
               else if (e.Button == MouseButtons.Left && clicks == 2)
               {
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellDoubleClicked", rowId, colId);
               }
               else if (e.Button == MouseButtons.Right && clicks == 2)
               {
                  ThrowEvent(Broker.GetIdFromObject(grid), "GridCellDoubleClicked", rowId, colId);
               }
            }
            catch
            {

            }
         }
      }

      /// <summary>
      /// Event handler for cell-click events
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event argument block</param>
      private void OnDataGridViewCellClick(object sender, DataGridViewCellEventArgs e)
      {
         // Only events raised by a DataGridView are handled; any other sender is ignored.
         var grid = sender as DataGridView;
         if (grid != null)
         {
            try
            {
               var rowId = e.RowIndex;
               var colId = e.ColumnIndex;

               // Clicks on headers carry a -1 index, so the lookup throws here and the event is
               // dropped by the catch.
               DataGridViewCell cell = grid.Rows[rowId].Cells[colId];
               var cellHeader = cell.OwningColumn.HeaderText;
               var cellValue = String.Empty;
               if (cell.Value != null)
               {
                  cellValue = cell.Value.ToString();
               }
               
               // Make the right call with the right coordinates
               colId = cell.ColumnIndex;
               rowId = cell.RowIndex;
               // Left single clicks are reported only from here, which is why both mouse handlers
               // skip that case.
               ThrowEvent(Broker.GetIdFromObject(grid), "GridCellClicked", rowId, colId);
            }
            catch
            {

            }
         }
      }

      /// <summary>
      /// Event handler for cell-double-click events
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event argument block</param>
      private void OnDataGridViewCellDoubleClick(object sender, DataGridViewCellEventArgs e)
      {
         // Only events raised by a DataGridView are handled; any other sender is ignored.
         var grid = sender as DataGridView;
         if (grid != null)
         {
            try
            {
               var rowId = e.RowIndex;
               var colId = e.ColumnIndex;

               // Double clicks on headers carry a -1 index, throw at this lookup and are dropped
               // by the catch.
               DataGridViewCell cell = grid.Rows[rowId].Cells[colId];
               var cellHeader = cell.OwningColumn.HeaderText;
               var cellValue = String.Empty;
               if (cell.Value != null)
               {
                  cellValue = cell.Value.ToString();
               }

               // Make the right call with the right coordinates
               colId = cell.ColumnIndex;
               rowId = cell.RowIndex;
               // Together with the mouse handlers, one left double click can reach consumers as
               // more than one GridCellDoubleClicked event.
               ThrowEvent(Broker.GetIdFromObject(grid), "GridCellDoubleClicked", rowId, colId);
            }
            catch
            {

            }
         }
      }
      #endregion /// Windows Events Handlers

      #region Helper methods

      /// <summary>
      /// Turns the incoming text into a value of the cell's type, returns true on success and on
      /// failure leaves the value null with a reason the caller traces.
      /// </summary>
      private bool ConvertCellValue(Type cellDataType, string str, out object convertedValue, out string reason)
      {
         // This function exists because there's no good way to get 
         // ConvertCellDataType(string value, Type cellValue)
         bool Success = false;
         reason = string.Empty;
         convertedValue = null;

         // The match is on the exact type name, so a nullable type such as a nullable Int32 column
         // falls to the default branch and is reported as unhandled.
         switch (cellDataType.FullName)
         {
            case "System.Boolean":
               Boolean bData;
               // The TryParse calls here use the current culture and never throw; a value out of
               // range, such as "300" for Byte, just fails the parse.
               if (Boolean.TryParse(str, out bData))
               {
                  Success = true;
                  convertedValue = bData;
               }
               break;
            case "System.Byte":
               Byte bYte;
               if (Byte.TryParse(str, out bYte))
               {
                  Success = true;
                  convertedValue = bYte;
               }
               break;
            case "System.Char":
               Char cHar;
               if (Char.TryParse(str, out cHar))
               {
                  Success = true;
                  convertedValue = cHar;
               }
               break;
            case "System.DateTime":
               DateTime dtData;
               // Dates are read in the current culture's format, so the same text can give
               // different dates on machines with different settings.
               if (DateTime.TryParse(str, out dtData))
               {
                  Success = true;
                  convertedValue = dtData;
               }
               break;
            case "System.Decimal":
               Decimal deciMal;
               // Decimal, Double and Single also follow the current culture, so the decimal
               // separator has to match it; "3.5" may fail where the separator is a comma.
               if (Decimal.TryParse(str, out deciMal))
               {
                  Success = true;
                  convertedValue = deciMal;
               }
               break;
            case "System.Double":
               Double doUble;
               if (Double.TryParse(str, out doUble))
               {
                  Success = true;
                  convertedValue = doUble;
               }
               break;
            case "System.Int16":
               Int16 int16;
               if (Int16.TryParse(str, out int16))
               {
                  Success = true;
                  convertedValue = int16;
               }
               break;
            case "System.Int32":
               Int32 int32;
               if (Int32.TryParse(str, out int32))
               {
                  Success = true;
                  convertedValue = int32;
               }
               break;
            case "System.Int64":
               Int64 int64;
               if (Int64.TryParse(str, out int64))
               {
                  Success = true;
                  convertedValue = int64;
               }
               break;
            case "System.SByte":
               SByte sByte;
               if (SByte.TryParse(str, out sByte))
               {
                  Success = true;
                  convertedValue = sByte;
               }
               break;
            case "System.Single":
               Single sIngle;
               if (Single.TryParse(str, out sIngle))
               {
                  Success = true;
                  convertedValue = sIngle;
               }
               break;
            case "System.TimeSpan":
               TimeSpan timeSpan;
               if (TimeSpan.TryParse(str, out timeSpan))
               {
                  Success = true;
                  convertedValue = timeSpan;
               }
               break;
            case "System.UInt16":
               UInt16 uInt16;
               if (UInt16.TryParse(str, out uInt16))
               {
                  Success = true;
                  convertedValue = uInt16;
               }
               break;
            case "System.UInt32":
               UInt32 uInt32;
               if (UInt32.TryParse(str, out uInt32))
               {
                  Success = true;
                  convertedValue = uInt32;
               }
               break;
            case "System.UInt64":
               UInt64 uInt64;
               if (UInt64.TryParse(str, out uInt64))
               {
                  Success = true;
                  convertedValue = uInt64;
               }
               break;
            // Object and String columns take the text unchanged, and a null string is stored as
            // null.
            case "System.Object":
            case "System.String":
               Success = true;
               convertedValue = str;
               break;
            default:
               // Only unknown types set a reason here, which lets the check below tell an unknown
               // type from a failed parse.
               reason = string.Format("Unhandled data type {0}", cellDataType.FullName);
               break;
         }

         // An empty reason together with no success can only mean a known type whose parse failed.
         if (!Success && reason.Equals(string.Empty))
         {
            // The reason names the input text and the target type so the trace shows what could
            // not be stored.
            reason = String.Format("JORDAN, FIX ERROR MSG (DataGridTranslator.cs):/n Invalid DataType Conversion: Unable to assign data '{0}' to ValueType {1}", str, cellDataType.FullName);
         }

         return Success;
      }
      
      /// <summary>
      /// Simulates mouse clicks on a cell by calling DataGridView's protected event methods through
      /// reflection, and returns false with a reason when it cannot.
      /// </summary>
      private bool doClickCell(System.Windows.Forms.DataGridView grid, TranslatorClick click, int row, int column, out string reason)
      {
         // At the minimum we need to fire mouseDown and mouseUp. Some grids require
         // a click event while others require mouseMove as well. Additionally, we need
         // to figure out how to make it so the grid never loses focus throughout the process
         // or else we'll see a TextBox editor pop up for a celected cell because the grid lost
         // focus and the TextBox gets the focus after GOTFOCUS is triggered by mouseUp
         //
         // For double-click, we need to wait in between each higher-order
         // mouseDown/mouseUp event-pair to ensure we get the appropriate DoubleClick event.
         //
         bool success = false;
         reason = String.Empty;
         // The rectangle is in grid client coordinates; a cell that is not displayed gives an
         // empty rectangle, so the click point becomes 0,0.
         System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(column, row, false);

         // Get the button click argument
         MouseButtons msb = MouseButtons.None;
         // Double-click kinds use the same button as their single-click kinds; the extra press
         // pair is added further down.
         switch (click)
         {
            case TranslatorClick.LeftClick:
            case TranslatorClick.LeftDoubleClick:
               msb = MouseButtons.Left;
               break;
            case TranslatorClick.RightClick:
            case TranslatorClick.RightDoubleClick:
               msb = MouseButtons.Right;
               break;
            default:
               // An unknown click kind leaves the button at None, so the block below is skipped
               // and false is returned with this reason.
               reason = string.Format("Unknown TranslatorClick: {0}", click);
               break;
         }

         if (msb != MouseButtons.None)
         {
            // The point is the centre of the cell; a cell at Left 100, Top 40, 80 wide and 22 high
            // gives 140, 51. The same args, with a click count of 1 and no wheel delta, are reused
            // for every call.
            MouseEventArgs mea = new MouseEventArgs(
                                                    msb,
                                                    1,
                                                    cell.Left + cell.Width / 2,
                                                    cell.Top + cell.Height / 2, 0);
            Type gridType = typeof(DataGridView);

            // OnMouseDown and the other three methods are protected, so they are looked up as
            // non-public instance methods of DataGridView.
            MethodInfo MouseDownMethod = gridType.GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo MouseUpMethod = gridType.GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo ClickMethod = gridType.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo DoubleClickMethod = gridType.GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);

            // All four methods must be found before anything is invoked, so a click is never sent
            // only in part.
            if (MouseDownMethod != null && MouseUpMethod != null && ClickMethod != null && DoubleClickMethod != null)
            {
               // The grid gets mouse down, then click, then mouse up, each handled as if the user
               // had pressed at the centre point.
               MouseDownMethod.Invoke(grid, new object[] { mea });
               ClickMethod.Invoke(grid, new object[] { mea });
               MouseUpMethod.Invoke(grid, new object[] { mea });

               // A double click repeats the sequence with OnDoubleClick in place of OnClick for
               // the second press.
               if (click == TranslatorClick.LeftDoubleClick || click == TranslatorClick.RightDoubleClick)
               {
                  // For double-click events, need to do another click
                  Thread.Sleep(50);
                  MouseDownMethod.Invoke(grid, new object[] { mea });
                  DoubleClickMethod.Invoke(grid, new object[] { mea });
                  MouseUpMethod.Invoke(grid, new object[] { mea });
               }
               // Success only means that the calls were made; it does not show how the grid
               // reacted to them.
               success = true;
            }
            else
            {
               // Reached when any of the four reflected methods is missing.
               reason = "Unable to query OnMouseDown or OnMouseUp";
            }
         }
         // False when the click kind is unknown or a method was not found; reason then holds the
         // cause.
         return success;
      }
      #endregion // Helper methods
	} //  class DataGridTranslator
} //  namespace
