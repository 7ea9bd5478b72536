/*
 * Exposes a formatted text control as an IGridTarget through a single IVirtualGrid proxy.
 * InitializeVirtual must be called first: it copies the object id out of mUri and creates the
 * proxy, throwing if the broker offers none. Each grid member forwards to the proxy with mObjectId
 * by ref. Each grid event registers locally on every subscription but attaches to the proxy only
 * for its first subscriber, which SubscribedEvents records. Proxy callbacks return through the
 * protected handlers and are raised with FireEvent.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Targets;

using RaltaRix.Adapters.Facets.Interfaces;
using RaltaRix.TypeManagement;

using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Facets.Targets
{
	/// <summary>
	/// Target for a formatted text control, exposed as a grid.
	/// </summary>
	[DesignerAttribute("RaltaRix.Adapters.Facets.Design.FmtTextDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class FmtTextTarget : VirtualControlContainer, IGridTarget
	{	
		/// <summary>
		/// Reads mUri and mContainerHelper, which this class never assigns. In the factories it
		/// always follows Initialize.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.AutomationUtility)]
		public void InitializeVirtual()
		{
			// Must be a field rather than the mUri property, because it is passed by ref to every
			// proxy call.
			mObjectId = new ObjectUri(mUri.ObjectId);
			// The final flag is true only when mChildControlGenericEventsSupport equals
			// GenericEventsSupport.None.
			mVirtualGrid = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, this.mChildControlGenericEventsSupport == GenericEventsSupport.None);
			if (mVirtualGrid == null)
			{
				// A missing proxy throws here at once, rather than leaving a null field for later
				// calls to hit.
				throw new Exception("IVirtualGrid interface not implemented by broker");
			}
		}
		
		#region IGridTarget implementation
		
		/// <summary>
		/// Gets the count of columns in the grid.
		/// </summary>
		/// <value>The number of columns.</value>
		[
		Description("Gets the count of columns in the grid."),
		]
		public int ColumnCount
		{
			// Computed on each read by a proxy call; no count is cached.
			get{return mVirtualGrid.GetColumnCount(ref mObjectId);}
		}
		
		/// <summary>
		/// Gets the count of rows in the grid.
		/// </summary>
		/// <value>The number of rows.</value>
		[
		Description("Gets the count of rows in the grid."),
		]
		public int RowCount
		{
			get{return mVirtualGrid.GetRowCount(ref mObjectId);}
		}
		
		#region Protocol-Level Methods
		
		/// <summary>
		/// Clicks the cell specified by the row and column integers
		/// </summary>
		/// <param name="row">The zero-based index of the row in which the target cell resides.</param>
		/// <param name="column">The zero-based index of the column in which the target cell resides.</param>
		public void ClickCell(int row, int column)
		{
			// Row and column are forwarded without range checks, and the proxy may replace
			// mObjectId through the ref.
			mVirtualGrid.ClickCell(ref mObjectId, row, column);	
		}

		/// <summary>
		/// Double-clicks the cell at the coordinates specified.
		/// </summary>
		/// <param name="row">The zero-based index of the row in which the target cell resides.</param>
		/// <param name="column">The zero-based index of the column in which the target cell resides.</param>
		public void DoubleClickCell(int row, int column)
		{
			mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);	
		}
		
		/// <summary>
		/// Retrieves the value found in the cell at the specified zero-based index.
		/// </summary>
		/// <param name="row">The zero-based index of the row in which the target cell resides.</param>
		/// <param name="column">The zero-based index of the column in which the target cell resides.</param>
		/// <returns>The value of the cell represented by the combination of the indexes.</returns>
		public string GetCellValue(int row, int column)
		{		
			return mVirtualGrid.GetCellValue(ref mObjectId, row, column);	
		}
		
		/// <summary>
		/// Determines the zero-based index of the column with the specified column header.
		/// </summary>
		/// <param name="header">The column header text.</param>
		/// <returns>The zero-based index of the column with the specified column header.</returns>
		public int GetColumnIndexByHeader(string header)
		{
			// The lookup from header to index happens on the proxy side; this method only forwards
			// the header string.
			return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
		}
		
		/// <summary>
		/// Gets the header text of a column at the specified index.
		/// </summary>
		/// <param name="column">The zero-based index of the column for which to retrieve header text.</param>
		/// <returns>The header text corresponding to the specified column index.</returns>
		public string GetColumnHeader(int column)
		{
			return mVirtualGrid.GetColumnHeader(ref mObjectId, column);
		}
		
		/// <summary>
		/// Selects the cell at the specified index. 
		/// </summary>
		/// <param name="row">The zero-based index of the row in which the target cell resides.</param>
		/// <param name="column">The zero-based index of the column in which the target cell resides.</param>
		public void SelectCell(int row, int column)
		{
			mVirtualGrid.SelectCell(ref mObjectId, row, column);
		}
		
		/// <summary>
		/// Selects or deselects a row in the grid.
		/// </summary>
		/// <param name="row">The index of a row to selecte or deselect.</param>
		/// <param name="value"><B>true</B> if the row is to be selected; otherwise, <B>false</B> if the row is to be deselected.</param>
		public void SelectRow(int row, bool value)
		{
			mVirtualGrid.SelectRow(ref mObjectId, row, value);
		}
		
		/// <summary>
		/// Selects or deselects a column in the grid.
		/// </summary>
		/// <param name="column">Indicates the column to select or deselect.</param>
		/// <param name="value"><B>true</B> if the column is to be selected; otherwise <B>false</B> if the column is to be deselected.</param>
		public void SelectColumn(int column, bool value)
		{
			mVirtualGrid.SelectColumn(ref mObjectId, column, value);
		}

		/// <summary>
        /// Gets the column index that the selected cell is in.
        /// </summary>
        /// <value>The column index that the selected cell is in.</value>
		[
		Description("Gets the column index that the currently selected cell is in."),
		]
		public int SelectedColumn
		{
			get{return mVirtualGrid.GetSelectedColumn(ref mObjectId);}
		}

		/// <summary>
        /// Gets the row index that the selected cell is in.
        /// </summary>
        /// <value>The row index that the selected cell is in.</value>
		[
		Description("Gets the row index that the currently selected cell is in."),
		]
		public int SelectedRow
		{
			// Like SelectedColumn, each read makes one proxy call.
			get{return mVirtualGrid.GetSelectedRow(ref mObjectId);}
		}
		
		
		/// <summary>
		/// Ensures that the target cell is visible. This may require the grid to horizontally or vertically scroll the cell into the visible area.
		/// </summary>
		/// <param name="row">The zero-based index of the row in which the target cell resides.</param>
		/// <param name="column">The zero-based index of the column in which the target cell resides.</param>
		public void EnsureVisible(int row, int column)
		{
			mVirtualGrid.EnsureVisible(ref mObjectId, row, column);
		}
		
		/// <summary>
		/// Sets the value of cell at the specified coordinates.
		/// </summary>
		/// <param name="row">The index of the row to set the value of.</param>
		/// <param name="column">The index of the column to set the value of.</param>
		/// <param name="value">The value to set the cell to.</param>
		public void SetCellValue(int row, int column, string value)
		{
			// The value is forwarded exactly as given.
			mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
		}
		
		#endregion
		
		
		#region Event Wrappers
		/// <summary>
        /// Occurs when a cell in the grid is clicked.
        /// </summary>
        /// <remarks>Event handlers obtain the row and column information that pertains to the event from the GridEventArgs parameter.</remarks>
        /// <group>Basic Information</group>
		[Description("Occurs when a cell in the grid is clicked.")]
		public event GridTargetEventHandler GridCellClicked
		{
			add
			{
				// Local handler first, then one remote attachment per key. The first subscriber
				// attaches GridCellClickedEventHandler to the proxy and records the key; later
				// subscribers only add to the local list.
				AddEventHandler(GridCellClickedEvent, value);
				if (!this.SubscribedEvents.Contains(GridCellClickedEvent))
				{
					mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
					this.SubscribedEvents.Add(GridCellClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellClickedEvent, value);
				// Detaches from the proxy only when no local handler remains. If the key was never
				// recorded, the Contains check fails and nothing remote changes.
				if (!IsEventHandlerRegister(GridCellClickedEvent) && this.SubscribedEvents.Contains(GridCellClickedEvent))
				{
					mVirtualGrid.GridCellClicked -= new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
					this.SubscribedEvents.Remove(GridCellClickedEvent);
				}
			}
		}

		/// <summary>
        /// Occurs when a cell in the grid is double-clicked.
        /// </summary>
        /// <remarks>Event handlers obtain the row and column information that pertains to the event from the GridEventArgs parameter.</remarks>
        /// <group>Basic Information</group>
		[Description("Occurs when a cell in the grid is double-clicked.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add
			{
				AddEventHandler(GridCellDoubleClickedEvent, value);
				// Same once-per-key attachment as GridCellClicked, with the double-click key and
				// handler.
				if (!this.SubscribedEvents.Contains(GridCellDoubleClickedEvent))
				{
					mVirtualGrid.GridCellDoubleClicked += new VirtualGridCellEventDelegate(GridCellDoubleClickedEventHandler);
					this.SubscribedEvents.Add(GridCellDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellDoubleClickedEvent, value);
				if (!IsEventHandlerRegister(GridCellDoubleClickedEvent) && this.SubscribedEvents.Contains(GridCellDoubleClickedEvent))
				{
					mVirtualGrid.GridCellDoubleClicked -= new VirtualGridCellEventDelegate(GridCellDoubleClickedEventHandler);
					this.SubscribedEvents.Remove(GridCellDoubleClickedEvent);
				}
			}
		}
		
		/// <summary>
        /// Occurs when a cell in the grid is selected.
        /// </summary>
        /// <remarks>Event handlers obtain the row and column information that pertains to the event from the GridEventArgs parameter.</remarks>
        /// <group>Basic Information</group>
		[Description("Occurs when a cell in the grid is selected.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add
			{
				AddEventHandler(GridCellSelectedEvent, value);
				if (!this.SubscribedEvents.Contains(GridCellSelectedEvent))
				{
					mVirtualGrid.GridCellSelected += new VirtualGridCellEventDelegate(GridCellSelectedEventHandler);
					this.SubscribedEvents.Add(GridCellSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellSelectedEvent, value);
				// Same last-handler rule as the other removals: the proxy handler stays attached
				// while any local handler is left.
				if (!IsEventHandlerRegister(GridCellSelectedEvent) && this.SubscribedEvents.Contains(GridCellSelectedEvent))
				{
					mVirtualGrid.GridCellSelected -= new VirtualGridCellEventDelegate(GridCellSelectedEventHandler);
					this.SubscribedEvents.Remove(GridCellSelectedEvent);
				}
			}
		}

		#endregion
		

		#endregion

		#region Event Response Handlers
		
		/// <summary>
		/// Wraps the proxy's row and column in GridEventArgs, raises the public event and always
		/// returns false to the proxy.
		/// </summary>
		protected virtual bool GridCellClickedEventHandler(int row, int column)
		{
			this.FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
			return false;
		}
		
		protected virtual bool GridCellDoubleClickedEventHandler(int row, int column)
		{
			this.FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
			return false;
		}
		
		protected virtual bool GridCellSelectedEventHandler(int row, int column)
		{
			this.FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
			return false;
		}
		#endregion
		
		#region Logging Utility Function
		/// <summary>
		/// Calls are dropped from builds that do not define DEBUG, like calls to the overload
		/// below.
		/// </summary>
		[Conditional("DEBUG")]
		protected void LogEvent(string eventName)
		{
		}
		
		/// <summary>
		/// For details { "x", null } the string grows " (", then " ( x", then " ( x,", then " ( x,
		/// ", and ends as " ( x,  )", because the null element adds only a space.
		/// </summary>
		[Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			string controlName= string.Empty;
			if (this.Control != null)
			{
				controlName = this.Control.Site.Name;
			}
		
			string extraDetails = string.Empty;
			if (details != null && details.Length > 0)
			{
				extraDetails = " (";
				for (int i = 0; i < details.Length; i++)
				{
					if (i > 0) 
					{
						extraDetails += ","; 
					}
					extraDetails += " " + details[i]?.ToString();
				}
				extraDetails += " )";
			}
		}
		#endregion
		
		/// <summary>
		/// Event keys currently attached to the proxy. The Contains check in each add accessor
		/// keeps every key at most once.
		/// </summary>
		protected List<object> SubscribedEvents
		{
			get
			{
				return mSubscribedEvents;
			}
		}
		private readonly List<object> mSubscribedEvents = new List<object>();

		/// <summary>
		/// Filled by InitializeVirtual and passed by ref, so a proxy call can update it in place.
		/// </summary>
		protected ObjectUri mObjectId;

		/// <summary>
		/// Static keys compared by reference and shared across all instances.
		/// </summary>
		protected static readonly object GridCellClickedEvent = new object();
		protected static readonly object GridCellDoubleClickedEvent = new object();
		protected static readonly object GridCellSelectedEvent = new object();
		
		protected static readonly object ChildrenUpdatingEvent = new object();
		protected static readonly object ChildrenUpdatedEvent = new object();
		
		/// <summary>
		/// Null until InitializeVirtual runs; the grid members use it without a check.
		/// </summary>
		private IVirtualGrid mVirtualGrid;
	}
}
