using System;
using System.Reflection;
using Torrovio.Interop;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
	/// <summary>
	/// Implements an Infragistics XamDataPresenter Virtual Grid.
	/// </summary>
	public class XamDataPresenterTranslator : WPFItemsControlTranslator, IWPFDataGrid, IVirtualGrid, IWPFDataGridCellPresenter
	{
		#region Constants
		private const string XAMDATAPRESENTER_CLASS = "Infragistics.Windows.DataPresenter.XamDataPresenter";
		private const string LOG_MESSAGE = "InfragisticsXamDataPresenterTranslator.{0}: Failed to get {1}";
		private const string ERROR_LOG_MESSAGE = "InfragisticsXamDataPresenterTranslator.{0}: {1}";
		#endregion

		#region Events
		/// <summary>
		/// Occurs when any cell is clicked
		/// </summary>
		public event VirtualGridCellEventDelegate GridCellClicked;

		/// <summary>
		/// Occurs when any cell is clicked twice
		/// </summary>
		public event VirtualGridCellEventDelegate GridCellDoubleClicked;

		/// <summary>
		/// Occurs when any cell is selected
		/// </summary>
		public event VirtualGridCellEventDelegate GridCellSelected;
		#endregion

		#region Constructor
		/// <summary>
		/// Instantiates a new instance of XamDataPresenterTranslator
		/// </summary>
		/// <param name="virtualBroker">the C# virtual broker for the target application domain</param>
		/// <param name="invokeManagementService">The remoting invoke management service</param>
		public XamDataPresenterTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
		}
		#endregion

		#region IVirtualControl Members
		/// <summary>
		/// Determines if the object is supported by the CLASS_LIBRARY
		/// </summary>
		/// <param name="o">The object acting as an Infragistics XamDataPresenter grid</param>
		/// <returns>a value determining if the grid is supported</returns>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				return false;
			}
			string className = o.GetType().ToString();

			if (className == XAMDATAPRESENTER_CLASS)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The virtual interface type name that is supported by this translator
		/// </summary>
		/// <param name="o">The object to determine whether it is supported</param>
		/// <returns>The target interface type name for the target object</returns>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (this.Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFDataGrid, RaltaRix.Adapters.DotNet.Interfaces";
			}
			return string.Empty;
		}

		/// <summary>
		/// The target type name that is supported by this translator
		/// </summary>
		/// <param name="o">The object to determine whether it is supported</param>
		/// <returns>The target type name for the target object</returns>
		public override string TargetTypeName(object o)
		{
			if (this.Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.WPF.DataGrid, RaltaRix.Adapters.DotNet";
			}
			return string.Empty;
		}
		#endregion

		#region IVirtualGrid Members

		/// <summary>
		/// Gets the number of rows in the grid. 
		/// </summary>
		/// <param name="o">Infragistics XamDataPresenter</param>
		/// <returns>the number of rows in the grid</returns>
		public int GetRowCount(ref ObjectUri o)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetRowCount");
			if (!Utilities.GetProperty(xamDataPresenter, null, "Records", out object records) || records == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetRowCount", "'Records'");
				return -1;
			}

			if (!Utilities.GetProperty(records, null, "Count", out object count) || count == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetRowCount", "'Count'");
				return -1;
			}
			return (int)count;
		}

		/// <summary>
		/// Gets the number of columns in the grid. 
		/// </summary>
		/// <param name="o">Infragistics XamDataPresenter</param>
		/// <returns>the number of columns in the grid</returns>
		public int GetColumnCount(ref ObjectUri o)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetColumnCount");
			if (!Utilities.GetProperty(xamDataPresenter, null, "DefaultFieldLayout", out object fieldLayout) || fieldLayout == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnCount", "'DefaultFieldLayout'");
				return -1;
			}

			if (!Utilities.GetProperty(fieldLayout, null, "Fields", out object fields) || fields == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnCount", "'Fields'");
				return -1;
			}

			if (!Utilities.GetProperty(fields, null, "Count", out object count) || count == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnCount", "'Count'");
				return -1;
			}
			return (int)count;
		}

		/// <summary>
		/// Gets the index of the selected row in the grid. 
		/// </summary>
		/// <param name="o">Infragistics XamDataPresenter</param>
		/// <returns>the index of the selected row in the grid</returns>
		public int GetSelectedRow(ref ObjectUri o)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetSelectedRow");
			if (!Utilities.GetProperty(xamDataPresenter, null, "ActiveRecord", out object activeRecord) || activeRecord == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedRow", "'ActiveRecord'");
				return -1;
			}

			if (!Utilities.GetProperty(activeRecord, null, "Index", out object index) || index == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedRow", "'Index'");
				return -1;
			}
			return (int)index;
		}

		/// <summary>
		/// Gets the index of the selected column in the grid. 
		/// </summary>
		/// <param name="o">Infragistics XamDataPresenter</param>
		/// <returns>the index of the selected column in the grid</returns>
		public int GetSelectedColumn(ref ObjectUri o)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetSelectedColumn");
			if (!Utilities.GetProperty(xamDataPresenter, null, "SelectedItems", out object selectedItems) || selectedItems == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedColumn", "'SelectedItems'");
				return -1;
			}

			if (!Utilities.GetProperty(selectedItems, null, "Fields", out object fields) || fields == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedColumn", "'Fields'");
				return -1;
			}

			// If we don't know the name of the column, just pick the first one
			object[] idx = { 0 };
			if (!Utilities.GetProperty(fields, idx, "Item", out object item) || item == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedColumn", "'Item'");
				return -1;
			}

			if (!Utilities.GetProperty(item, null, "Index", out object index) || index == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetSelectedColumn", "'Index'");
				return -1;
			}
			return (int)index;
		}

		/// <summary>
		/// Gets the value of a cell
		/// </summary>
		/// <param name="o">Not used on this implemenation. Should be native control to be called cannot be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		/// <returns>the value of the targeted cell</returns>
		public string GetCellValue(ref ObjectUri o, int row, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetCellValue");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell == null)
			{
				return null;
			}
			if (!Utilities.GetProperty(cell, null, "Value", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetCellValue", "'Value'");
				return null;
			}
			return value.ToString();
		}

		/// <summary>
		/// Gets the column header value
		/// </summary>
		/// <param name="o">ObjectUri, identifying the native object to retireive content for</param>
		/// <param name="column">The index of the column on which to retrieve the column header text for </param>
		/// <returns>the value of the targeted header </returns>
		public string GetColumnHeader(ref ObjectUri o, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetColumnHeader");
			object field = this.GetFieldByIndex(xamDataPresenter, column);
			if (field == null)
			{
				return null;
			}
			if (!Utilities.GetProperty(field, null, "Label", out object columnLabel) || columnLabel == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnHeader", "'Label'");
				return null;
			}
			return (string)columnLabel;
		}

		/// <summary>
		/// Command to retrieve the index of a column based on the header, as a string. 
		/// </summary>
		/// <param name="o">ObjectUri, identifying the native object to retireive content for</param>
		/// <param name="header">The header text of the column to retrieve the index for.</param>
		/// <returns>The index of the column. </returns>
		public int GetColumnIndexByHeader(ref ObjectUri o, string header)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "GetColumnIndexByHeader");
			if (!Utilities.GetProperty(xamDataPresenter, null, "DefaultFieldLayout", out object fieldLayout) || fieldLayout == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnIndexByHeader", "'DefaultFieldLayout'");
				return -1;
			}

			if (!Utilities.GetProperty(fieldLayout, null, "Fields", out object fields) || fields == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnIndexByHeader", "'Fields'");
				return -1;
			}

			object[] val = { header };
			Type[] arguments = { Type.GetType("System.String") };
			if (!Utilities.InvokeOverloadedMethod(fields, val, "IndexOf", arguments, out object index) || index == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetColumnIndexByHeader", "'IndexOf'");
				return -1;
			}
			return (int)index;
		}

		/// <summary>
		/// Sets the value of a cell
		/// </summary>
		/// <param name="o">Not used on this implemenation. Should be native control to be called cannot be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		/// <param name="value">the value to set the cell to</param> 
		public void SetCellValue(ref ObjectUri o, int row, int column, string value)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "SetCellValue");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell != null)
			{
				if (!Utilities.SetProperty(cell, value, null, "Value"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SetCellValue", "'Value'");
				}
			}
		}

		/// <summary>
		/// Clicks on a cell in the grid
		/// </summary>
		/// <param name="o">Not used on this implemenation. Should be native control to be called cannot be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		public void ClickCell(ref ObjectUri o, int row, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "ClickCell");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell != null)
			{
				if (!Utilities.SetProperty(cell, true, null, "IsActive"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "ClickCell", "'IsActive'");
				}
			}
		}

		/// <summary>
		/// Double-clicks on a cell on the grid
		/// </summary>
		/// <param name="o">Not used on this implemenation. Should be native control to be called cannot be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		public void DoubleClickCell(ref ObjectUri o, int row, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "DoubleClickCell");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell != null)
			{
				if (!Utilities.SetProperty(cell, true, null, "IsActive"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "DoubleClickCell", "'IsActive'");
				}
			}
		}

		/// <summary>
		/// Selects on a cell in the grid
		/// </summary>
		/// <param name="o">Not used on this implemenation. Should be native control to be called cannot be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		public void SelectCell(ref ObjectUri o, int row, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "SelectCell");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell != null)
			{
				if (!Utilities.SetProperty(cell, true, null, "IsSelected"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SelectCell", "'IsSelected'");
				}
			}
		}

		/// <summary>
		/// Selects on a row in the grid
		/// </summary>
		/// <param name="o">native view of the control that contains the row. Should not be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="value">Indicates up to one of the items in the grid should be selected</param>
		public void SelectRow(ref ObjectUri o, int row, bool value)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "SelectRow");
			object record = this.GetRecordByIndex(xamDataPresenter, row);
			if (record != null)
			{
				if (!Utilities.SetProperty(record, value, null, "IsSelected"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SelectRow", "'IsSelected'");
				}
			}
		}

		/// <summary>
		/// Selects on a column in the grid
		/// </summary>
		/// <param name="o">native view of the control that contains the row. Should not be null</param>
		/// <param name="column">the index of the column</param>
		/// <param name="value">Indicates up to one of the items in the grid should be selected</param>
		public void SelectColumn(ref ObjectUri o, int column, bool value)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "SelectColumn");
			object field = this.GetFieldByIndex(xamDataPresenter, column);
			if (field != null)
			{
				if (!Utilities.SetProperty(field, value, null, "IsSelected"))
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SelectColumn", "'IsSelected'");
				}
			}
		}

		/// <summary>
		/// Ensures that a specific row and column location on a grid is visible. 
		/// </summary>
		/// <param name="o">native view of the control that contains the row. Should not be null</param>
		/// <param name="row">the index of the row</param>
		/// <param name="column">the index of the column</param>
		public void EnsureVisible(ref ObjectUri o, int row, int column)
		{
			object xamDataPresenter = VerifyInfragisticsXamDataPresenter(o, "EnsureVisible");
			object cell = this.GetCellByRowAndColumn(xamDataPresenter, row, column);
			if (cell != null)
			{
				object[] param = { cell };
				if (!Utilities.InvokeMethod(xamDataPresenter, param, "BringCellIntoView", out object result) || result != null)
				{
					ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "EnsureVisible", "'BringCellIntoView'");
				}
			}
		}
		#endregion

		#region IWPFVisual Members
		/// <summary>
		/// Assigns an event handler to an object in the ApplicationDomain
		/// </summary>
		/// <param name="o">The base object assuming it not null</param>
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);

			if (o == null || !o.GetType().ToString().Equals(XAMDATAPRESENTER_CLASS))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE,
				                           "SubscribeToEvents", "Cannot add events for " + (o == null ? "<null>" : o.ToString()));
				return;
			}

			this.AddGridEvent(o, "CellActivated", this.OnCellActivated);
		}

		/// <summary>
		/// Assigns an event handler to an object in the ApplicationDomain
		/// </summary>
		/// <param name="o">The base object assuming it not null</param>
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);

			if (o == null || !o.GetType().ToString().Equals(XAMDATAPRESENTER_CLASS))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE,
				                           "UnSubscribeToEvents", "Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
				return;
			}

			this.RemoveGridEvent(o, "CellActivated", this.OnCellActivated);
		}
		#endregion

		#region Private Methods

		private object VerifyInfragisticsXamDataPresenter(ObjectUri o, string methodName)
		{
			object xamDataPresenter = base.Broker.GetObjectFromId(o.Id);
			if (xamDataPresenter == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE,
				                methodName, "XamDataPresenter");
				throw new ArgumentNullException("o");
			}
			return xamDataPresenter;
		}

		private object GetRecordByIndex(object xamDataPresenter, int row)
		{
			object records;
			if (!Utilities.GetProperty(xamDataPresenter, null, "Records", out records) || records == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetRecordByIndex", "'Records'");
				return null;
			}

			object value;
			var collection = records as System.Collections.ICollection;
			if (collection == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE, "GetRecordByIndex",
				                           "Conversion as ICollection failed");
				return null;
			}

			var values = new object[collection.Count];
			collection.CopyTo(values,0);
			if (row >= values.Length)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE, "GetRecordByIndex",
				                           "Row index out of range");
				return null;
			}
			value = values[row];
			return value;
		}

		private object GetFieldByIndex(object xamDataPresenter, int column)
		{
			object fieldLayout;
			if (!Utilities.GetProperty(xamDataPresenter, null, "DefaultFieldLayout", out fieldLayout) || fieldLayout == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetFieldByIndex", "'DefaultFieldLayout'");
				return null;
			}

			object fields;
			if (!Utilities.GetProperty(fieldLayout, null, "Fields", out fields) || fields == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetFieldByIndex", "'Fields'");
				return null;
			}

			object value;
			var collection = fields as System.Collections.ICollection;
			if (collection == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE, "GetFieldByIndex",
				                           "Conversion as ICollection failed");
				return null;
			}
			var values = new object[collection.Count];
			collection.CopyTo(values, 0);
			if (column >= values.Length)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, ERROR_LOG_MESSAGE, "GetFieldByIndex",
				                           "Column index out of range");
				return null;
			}
			value = values[column];
			return value;
		}

		private object GetCellByRowAndColumn(object xamDataPresenter, int row, int column)
		{
			object[] idx = { column };
			object record = this.GetRecordByIndex(xamDataPresenter, row);
			if (record == null)
			{
				return null;
			}
			if (!Utilities.GetProperty(record, null, "Cells", out object cells) || cells == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetCellByRowAndColumn", "'Cells'");
				return null;
			}

			Type[] arguments = { Type.GetType("System.Int32") };
			if (!Utilities.GetProperty(cells, idx, "Item", out object cell, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, arguments) || cell == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetCellByRowAndColumn", "'Item'");
				return null;
			}
			return cell;
		}

		/// <summary>
		/// Assigns the supported event delegate handler
		/// </summary>
		/// <param name="obj">The native object on which the event is declared</param>
		/// <param name="eventName">The actual event name</param>
		/// <param name="eventHandler">The anonymous method to be triggered on the event</param>
		private void AddGridEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
		{
			EventInfo eventInfo = obj.GetType().GetEvent(eventName);
			Delegate evtHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandler.Target, eventHandler.Method);
			if(evtHandler == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
				return;
			}
			eventInfo.AddEventHandler(obj,evtHandler);
		}

		/// <summary>
		/// Removes the supported event delegate handler
		/// </summary>
		/// <param name="obj">The native object on which the event is declared</param>
		/// <param name="eventName">The actual event name</param>
		/// <param name="eventHandler">The anonymous method to be triggered on the event</param>
		private void RemoveGridEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
		{
			EventInfo eventInfo = obj.GetType().GetEvent(eventName);
			Delegate evtHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandler.Target, eventHandler.Method);
			eventInfo.RemoveEventHandler(obj, evtHandler);
		}

		private void OnCellActivated(object sender, EventArgs args)
		{
			try
			{
				if (sender != null && sender.GetType().ToString().Equals(XAMDATAPRESENTER_CLASS))
				{
					if (!Utilities.GetProperty(args, null, "Cell", out object cell) || cell == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "OnCellActivated", "'Cell'");
						return;
					}
					if (!Utilities.GetProperty(cell, null, "Record", out object record) || record == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "OnCellActivated", "'Record'");
						return;
					}
					if (!Utilities.GetProperty(cell, null, "Field", out object field) || field == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "OnCellActivated", "'Field'");
						return;
					}
					if (!Utilities.GetProperty(record, null, "Index", out object rowProperty) || rowProperty == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "OnCellActivated", "'Index'");
						return;
					}
					if (!Utilities.GetProperty(field, null, "Index", out object columnProperty) || columnProperty == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "OnCellActivated", "'Index'");
						return;
					}

					int row = (int)rowProperty;
					int column = (int)columnProperty;
					base.ThrowEvent(base.Broker.GetObjectId(sender), "GridCellClicked", row, column);
				}
			}
			catch (Exception ex)
			{
				ScoutInterop.TraceException(TraceSource.Framework, ex);
			}
		}
		#endregion
	}
}
