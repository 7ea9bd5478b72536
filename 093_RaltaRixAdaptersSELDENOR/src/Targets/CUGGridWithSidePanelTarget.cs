/*
 * Exposes a grid control in another process as an IGridTarget and also answers row status queries.
 * It forwards grid calls to an IVirtualGrid proxy and GetRowStatus to an IVirtualGridSidePanel
 * proxy. Both proxies address the same remote object through the same URI and mObjectId. A factory
 * calls Initialize and then InitializeVirtual. Until then both proxies are null and any member
 * would fail. Events are attached to the grid proxy only on the first local handler and detached
 * after the last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Adapters.SELDENOR.Interfaces;

namespace RaltaRix.Adapters.SELDENOR.Targets
{
	/// <summary>
	/// Implements <see cref="IGridTarget"/> for the CUGGrid control with a row status side panel.
	/// </summary>
	[Designer("RaltaRix.Adapters.SELDENOR.Design.CUGGridDesigner,RaltaRix.Adapters.SELDENOR.Design",
	"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class CUGGridWithSidePanelTarget : VirtualControlContainer, IGridTarget, IGridSidePanelTarget
	{
		/// <summary>
		/// Gets the count of columns in the grid.
		/// </summary>
		[Description("Gets the count of columns in the grid.")]
		public int ColumnCount => mVirtualGrid.GetColumnCount(ref mObjectId);
		/// <summary>
		/// Gets the count of rows in the grid.
		/// </summary>
		[Description("Gets the count of rows in the grid.")]
		public int RowCount => mVirtualGrid.GetRowCount(ref mObjectId);
		/// <summary>
		/// Gets the column index that the currently selected cell is in.
		/// </summary>
		[Description("Gets the column index that the currently selected cell is in.")]
		public int SelectedColumn => mVirtualGrid.GetSelectedColumn(ref mObjectId);
		/// <summary>
		/// Gets the row index that the currently selected cell is in.
		/// </summary>
		[Description("Gets the row index that the currently selected cell is in.")]
		public int SelectedRow => mVirtualGrid.GetSelectedRow(ref mObjectId);

		/// <summary>
		/// This is a field rather than a property because each proxy call takes it by ref, which C#
		/// allows only for variables. It holds its default value until InitializeVirtual runs.
		/// </summary>
		protected RaltaRix.Virtual.Interfaces.ObjectUri mObjectId;
		private IVirtualGrid mVirtualGrid;
		/// <summary>
		/// Only GetRowStatus uses this proxy. No events are read from it.
		/// </summary>
		private IVirtualGridSidePanel mVirtualGridSidePanel;

		[MemberVisibility(MemberVisibilityLevel.Low)]
		public void InitializeVirtual()
		{
			// The id is copied from mUri, which the base container sets up during Initialize.
			mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
			// The grid proxy is created and checked before the side panel proxy. A broker without
			// the grid interface throws before the second proxy is attempted.
			mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true /*Synchronized*/, false);
			if (mVirtualGrid == null)
			{
				throw new Exception("IVirtualGrid interface is not implemented by broker");
			}
			// The side panel proxy uses the same URI, invoke manager and flags as the grid proxy.
			// It must also be present, or InitializeVirtual throws, so a returned target always
			// has both proxies.
			mVirtualGridSidePanel = RaltaRixIPCProxy.CreateProxy<IVirtualGridSidePanel>(mUri, mContainerHelper.InvokeManager, true /*Synchronized*/, false);
			if (mVirtualGridSidePanel == null)
			{
				throw new Exception("IVirtualGridSidePanel interface is not implemented by broker");
			}
		}
		/// <summary>
		/// The row passes straight to the side panel proxy, and its bool result is returned
		/// unchanged.
		/// </summary>
		public bool GetRowStatus(int row)
		{
			return mVirtualGridSidePanel.GetRowStatus(ref mObjectId, row);
		}
		/// <summary>
		/// Row and column pass through unchanged, so their base and valid range are decided by the
		/// broker.
		/// </summary>
		public void ClickCell(int row, int column)
		{
			mVirtualGrid.ClickCell(ref mObjectId, row, column);
		}
		public void DoubleClickCell(int row, int column)
		{
			mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);
		}
		public void EnsureVisible(int row, int column)
		{
			mVirtualGrid.EnsureVisible(ref mObjectId, row, column);
		}
		public string GetCellValue(int row, int column)
		{
			return mVirtualGrid.GetCellValue(ref mObjectId, row, column);
		}
		public int GetColumnIndexByHeader(string header)
		{
			return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
		}
		public string GetColumnHeader(int column)
		{
			return mVirtualGrid.GetColumnHeader(ref mObjectId, column);
		}
		public void SelectCell(int row, int column)
		{
			mVirtualGrid.SelectCell(ref mObjectId, row, column);
		}
		/// <summary>
		/// The bool is passed as given, so one call can set or clear a row's selection.
		/// </summary>
		public void SelectRow(int row, bool value)
		{
			mVirtualGrid.SelectRow(ref mObjectId, row, value);
		}
		public void SelectColumn(int column, bool value)
		{
			mVirtualGrid.SelectColumn(ref mObjectId, column, value);
		}


		public void SetCellValue(int row, int column, string value)
		{
			mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
		}
		/// <summary>
		/// Occurs when a cell in the grid is clicked.
		/// </summary>
		[Description("Occurs when a cell in the grid is clicked.")]
		public event GridTargetEventHandler GridCellClicked
		{
			// The handler is stored first. The proxy event is attached only when this key is not
			// yet in SubscribedEvents, so adding three handlers makes one proxy subscription.
			add
			{
				AddEventHandler(GridCellClickedEvent, value);
				if (!SubscribedEvents.Contains(GridCellClickedEvent))
				{
					mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate(this.GridCellClickedEventHandler);
					SubscribedEvents.Add(GridCellClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellClickedEvent, value);
				// The proxy link is dropped only when no handler remains for this key and the key
				// was subscribed. For example, after two adds and one remove, the link stays.
				if (!IsEventHandlerRegister(GridCellClickedEvent) && SubscribedEvents.Contains(GridCellClickedEvent))
				{
					// A new delegate over the same instance and method compares equal, so this
					// removes the delegate attached in add.
					mVirtualGrid.GridCellClicked -= new VirtualGridCellEventDelegate(this.GridCellClickedEventHandler);
					SubscribedEvents.Remove(GridCellClickedEvent);
				}
			}
		}
		/// <summary>
		/// Occurs when a cell in the grid is double-clicked.
		/// </summary>
		[Description("Occurs when a cell in the grid is double-clicked.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add
			{
				AddEventHandler(GridCellDoubleClickedEvent, value);
				if (!SubscribedEvents.Contains(GridCellDoubleClickedEvent))
				{
					mVirtualGrid.GridCellDoubleClicked += new VirtualGridCellEventDelegate(this.GridCellDoubleClickedEventHandler);
					SubscribedEvents.Add(GridCellDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellDoubleClickedEvent, value);
				if (!IsEventHandlerRegister(GridCellDoubleClickedEvent) && SubscribedEvents.Contains(GridCellDoubleClickedEvent))
				{
					mVirtualGrid.GridCellDoubleClicked -= new VirtualGridCellEventDelegate(this.GridCellDoubleClickedEventHandler);
					SubscribedEvents.Remove(GridCellDoubleClickedEvent);
				}
			}
		}

		/// <summary>
		/// Occurs when a cell in the grid is selected.
		/// </summary>
		[Description("Occurs when a cell in the grid is selected.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add
			{
				AddEventHandler(GridCellSelectedEvent, value);
				if (!SubscribedEvents.Contains(GridCellSelectedEvent))
				{
					mVirtualGrid.GridCellSelected += new VirtualGridCellEventDelegate(this.GridCellSelectedEventHandler);
					SubscribedEvents.Add(GridCellSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellSelectedEvent, value);
				if (!IsEventHandlerRegister(GridCellSelectedEvent) && SubscribedEvents.Contains(GridCellSelectedEvent))
				{
					mVirtualGrid.GridCellSelected -= new VirtualGridCellEventDelegate(this.GridCellSelectedEventHandler);
					SubscribedEvents.Remove(GridCellSelectedEvent);
				}
			}
		}

		/// <summary>
		/// The grid proxy calls this method. It re-raises the event to local handlers with row and
		/// column wrapped in GridEventArgs, and always answers false to the proxy.
		/// </summary>
		protected virtual bool GridCellClickedEventHandler(int row, int column)
		{
			FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
			return false;
		}
		protected virtual bool GridCellDoubleClickedEventHandler(int row, int column)
		{
			FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
			return false;
		}
		protected virtual bool GridCellSelectedEventHandler(int row, int column)
		{
			FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
			return false;
		}

		/// <summary>
		/// Calls to either overload are dropped unless the DEBUG symbol is defined where they are
		/// made.
		/// </summary>
		[Conditional("DEBUG")]
		protected void LogEvent(string eventName)
		{
		}

		[Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			string controlName = string.Empty;
			if (this.Control != null)
			{
				controlName = this.Control.Site.Name;
			}

			string detailString = string.Empty;
			if (details != null && details.Length > 0)
			{
				detailString = " (";
				for (int i = 0; i < details.Length; i++)
				{
					if (i > 0)
					{
						detailString += ",";
					}
					detailString += " " + details[i]?.ToString();
				}
				detailString += " )";
			}
		}

		/// <summary>
		/// This per-instance list holds the event keys currently attached to the grid proxy. Each
		/// accessor checks it so a proxy event is never attached twice.
		/// </summary>
		protected List<object> SubscribedEvents => mSubscribedEvents;
		private readonly List<object> mSubscribedEvents = new List<object>();
		protected List<ITarget> mTargets = new List<ITarget>();

		/// <summary>
		/// These are static identity keys shared by all instances. Plain objects compare by
		/// reference, so each event gets a distinct key.
		/// </summary>
		protected static readonly object GridCellClickedEvent = new object();
		protected static readonly object GridCellDoubleClickedEvent = new object();
		protected static readonly object GridCellSelectedEvent = new object();
	}
}
