#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrovio.Remoting;

using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualGrid
	/// <summary>
	/// A grid of a virtual (translated) control: every member is a call on the remote IVirtualGrid, and the
	/// remote cell events are raised here as GridCellClicked, GridCellDoubleClicked and GridCellSelected.
	/// </summary>
	[ToolboxBitmap(typeof(DataGridView))]
	[Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualGridDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
	public class VirtualGrid : VirtualControl, IGridTarget
	{
		#region Private Members
		protected static readonly object GridCellClickedEvent			= new object();
		protected static readonly object GridCellDoubleClickedEvent		= new object();
		protected static readonly object GridCellSelectedEvent			= new object();

		IVirtualGrid					mVirtualGrid;
		#endregion

		#region Initialization
		/// <summary>
		/// Initializes the target.
		/// </summary>
		/// <param name="uri">URI for remote object activation</param>
		/// <param name="virtualControls">The remote object activated</param>
		/// <param name="container">The virtual container for this target.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			mVirtualGrid = (IVirtualGrid)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}
		#endregion

		#region Properties
		[Description("Gets the count of rows in the grid.")]
		public int RowCount
		{
			get { return mVirtualGrid.GetRowCount(ref mObjectId); }
		}

		[Description("Gets the count of columns in the grid.")]
		public int ColumnCount
		{
			get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
		}

		[Description("Gets the index of the selected row.")]
		public int SelectedRow
		{
			get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
		}

		[Description("Gets the index of the selected column.")]
		public int SelectedColumn
		{
			get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); }
		}
		#endregion

		#region Methods
		public string GetCellValue(int row, int column)
		{
			return mVirtualGrid.GetCellValue(ref mObjectId, row, column);
		}

		public string GetColumnHeader(int column)
		{
			return mVirtualGrid.GetColumnHeader(ref mObjectId, column);
		}

		public int GetColumnIndexByHeader(string header)
		{
			return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
		}

		public void SetCellValue(int row, int column, string value)
		{
			mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
		}

		public void ClickCell(int row, int column)
		{
			mVirtualGrid.ClickCell(ref mObjectId, row, column);
		}

		public void DoubleClickCell(int row, int column)
		{
			mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);
		}

		public void SelectCell(int row, int column)
		{
			mVirtualGrid.SelectCell(ref mObjectId, row, column);
		}

		public void SelectRow(int row, bool value)
		{
			mVirtualGrid.SelectRow(ref mObjectId, row, value);
		}

		public void SelectColumn(int column, bool value)
		{
			mVirtualGrid.SelectColumn(ref mObjectId, column, value);
		}

		public void EnsureVisible(int row, int column)
		{
			mVirtualGrid.EnsureVisible(ref mObjectId, row, column);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Virtual so that derived grids can change how a remote cell callback becomes a local event.
		/// Returns false to the remote side.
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
		#endregion

		#region GridCellClicked
		[Description("Occurs when a cell in the grid is clicked.")]
		public event GridTargetEventHandler GridCellClicked
		{
			add
			{
				AddEventHandler( GridCellClickedEvent, value );
				if( !SubscribedEvents.Contains( GridCellClickedEvent ) ) 
				{
					mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate( GridCellClickedEventHandler );
					SubscribedEvents.Add(GridCellClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( GridCellClickedEvent, value );
				if( !IsEventHandlerRegister( GridCellClickedEvent ) && SubscribedEvents.Contains( GridCellClickedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualGrid.GridCellClicked -= new VirtualGridCellEventDelegate( GridCellClickedEventHandler );
					}
					SubscribedEvents.Remove(GridCellClickedEvent);
				}
			}
		}
		#endregion
		#region GridCellDoubleClicked
		[Description("Occurs when a cell in the grid is double-clicked.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add
			{
				AddEventHandler( GridCellDoubleClickedEvent, value );
				if( !SubscribedEvents.Contains( GridCellDoubleClickedEvent ) ) 
				{
					mVirtualGrid.GridCellDoubleClicked += new VirtualGridCellEventDelegate( GridCellDoubleClickedEventHandler );
					SubscribedEvents.Add(GridCellDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( GridCellDoubleClickedEvent, value );
				if( !IsEventHandlerRegister( GridCellDoubleClickedEvent ) && SubscribedEvents.Contains( GridCellDoubleClickedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualGrid.GridCellDoubleClicked -= new VirtualGridCellEventDelegate( GridCellDoubleClickedEventHandler );
					}
					SubscribedEvents.Remove(GridCellDoubleClickedEvent);
				}
			}
		}
		#endregion
		#region GridCellSelected
		[Description("Occurs when a cell in the grid is selected.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add
			{
				AddEventHandler( GridCellSelectedEvent, value );
				if( !SubscribedEvents.Contains( GridCellSelectedEvent ) ) 
				{
					mVirtualGrid.GridCellSelected += new VirtualGridCellEventDelegate( GridCellSelectedEventHandler );
					SubscribedEvents.Add(GridCellSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( GridCellSelectedEvent, value );
				if( !IsEventHandlerRegister( GridCellSelectedEvent ) && SubscribedEvents.Contains( GridCellSelectedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualGrid.GridCellSelected -= new VirtualGridCellEventDelegate( GridCellSelectedEventHandler );
					}
					SubscribedEvents.Remove(GridCellSelectedEvent);
				}
			}
		}
		#endregion
	}
	#endregion
}
