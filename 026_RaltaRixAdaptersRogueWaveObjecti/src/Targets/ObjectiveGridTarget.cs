using System;
using System.ComponentModel;
using System.Collections.Generic;

using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.RogueWave.ObjectiveGrid.Targets
{
	/// <summary>
	/// An Objective Grid (ObjectiveGrid_CONTROL) read and driven through the IVirtualGrid the Objective Grid translator gives.
	/// </summary>
	[Designer("RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design.ObjectiveGridDesigner,RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design", 
		"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class ObjectiveGridTarget : VirtualControlContainer, IGridTarget
	{
		protected static readonly object GridCellClickedEvent = new object();
		protected static readonly object GridCellDoubleClickedEvent = new object();
		protected static readonly object GridCellSelectedEvent = new object();
		protected ObjectUri mObjectId;
		readonly List<object> mSubscribedEvents = new List<object>();
		private IVirtualGrid mVirtualGrid;

		/// <summary>
		/// Special Initialization for the Target to accommodate the virtual flow.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(RaltaRix.TypeManagement.MemberVisibilityLevel.Global)]
		public void InitializeVirtual()
		{
			mObjectId = new ObjectUri(mUri.ObjectId);
			mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, false);
			if (mVirtualGrid == null) 
				throw new Exception("IVirtualGrid interface not implemented by broker");
		}

		[Description("Gets the count of rows in the grid.")]
		public int RowCount { get { return mVirtualGrid.GetRowCount(ref mObjectId); } }
		[Description("Gets the count of columns in the grid.")]
		public int ColumnCount { get { return mVirtualGrid.GetColumnCount(ref mObjectId); } }
		[Description("Gets the row index that the currently selected cell is in.")]
		public int SelectedRow { get { return mVirtualGrid.GetSelectedRow(ref mObjectId); } }
		[Description("Gets the column index that the currently selected cell is in.")]
		public int SelectedColumn { get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); } }

		public string GetCellValue(int row, int column) { return mVirtualGrid.GetCellValue(ref mObjectId, row, column); }
		public string GetColumnHeader(int column) { return mVirtualGrid.GetColumnHeader(ref mObjectId, column); }
		public int GetColumnIndexByHeader(string header) { return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header); }
		public void SetCellValue(int row, int column, string value) { mVirtualGrid.SetCellValue(ref mObjectId, row, column, value); }
		public void ClickCell(int row, int column) { mVirtualGrid.ClickCell(ref mObjectId, row, column); }
		public void DoubleClickCell(int row, int column) { mVirtualGrid.DoubleClickCell(ref mObjectId, row, column); }
		public void SelectCell(int row, int column) { mVirtualGrid.SelectCell(ref mObjectId, row, column); }
		public void SelectRow(int row, bool value) { mVirtualGrid.SelectRow(ref mObjectId, row, value); }
		public void SelectColumn(int column, bool value) { mVirtualGrid.SelectColumn(ref mObjectId, column, value); }
		public void EnsureVisible(int row, int column) { mVirtualGrid.EnsureVisible(ref mObjectId, row, column); }

		[Description("Occurs when a cell in the grid is clicked.")]
		public event GridTargetEventHandler GridCellClicked
		{
			add { Subscribe(GridCellClickedEvent, value, () => mVirtualGrid.GridCellClicked += GridCellClickedEventHandler); }
			remove { Unsubscribe(GridCellClickedEvent, value, () => mVirtualGrid.GridCellClicked -= GridCellClickedEventHandler); }
		}

		[Description("Occurs when a cell in the grid is double-clicked.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add { Subscribe(GridCellDoubleClickedEvent, value, () => mVirtualGrid.GridCellDoubleClicked += GridCellDoubleClickedEventHandler); }
			remove { Unsubscribe(GridCellDoubleClickedEvent, value, () => mVirtualGrid.GridCellDoubleClicked -= GridCellDoubleClickedEventHandler); }
		}

		[Description("Occurs when a cell in the grid is selected.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add { Subscribe(GridCellSelectedEvent, value, () => mVirtualGrid.GridCellSelected += GridCellSelectedEventHandler); }
			remove { Unsubscribe(GridCellSelectedEvent, value, () => mVirtualGrid.GridCellSelected -= GridCellSelectedEventHandler); }
		}

		// the grid's events are asked of the broker once, when the first handler comes, and given back when the last goes
		private void Subscribe(object key, Delegate value, Action subscribe)
		{
			AddEventHandler(key, value);
			if (!mSubscribedEvents.Contains(key)) 
			{
				subscribe();
				mSubscribedEvents.Add(key);
			}
		}

		private void Unsubscribe(object key, Delegate value, Action unsubscribe)
		{
			RemoveEventHandler(key, value);
			if (mSubscribedEvents.Contains(key) && Events[key] == null) 
			{
				if (!IsDestroying) 
					unsubscribe();
				mSubscribedEvents.Remove(key);
			}
		}

		private bool GridCellClickedEventHandler(int row, int column)
		{
			FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
			return false;
		}

		private bool GridCellDoubleClickedEventHandler(int row, int column)
		{
			FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
			return false;
		}

		private bool GridCellSelectedEventHandler(int row, int column)
		{
			FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
			return false;
		}
	}
}
