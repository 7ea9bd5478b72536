#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Remoting;

using RaltaRix;
using RaltaRix.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Virtual.Interfaces;

using Value = System.Int32;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualTreeGrid
	[ToolboxBitmap(typeof(System.Windows.Forms.ListView))]
	[Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualTreeGridDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]	
	public class VirtualTreeGrid : VirtualGrid, ITreeGridTarget
	{
		#region Private Members
		/// <summary>
		/// These are per-event keys shared by all instances. They keep tree-grid handlers apart
		/// from those registered by VirtualGrid.
		/// </summary>
		protected static readonly object TreeGridCellClickedEvent			= new object();
		protected static readonly object TreeGridCellDoubleClickedEvent		= new object();
		protected static readonly object TreeGridCellSelectedEvent			= new object();

		IVirtualTreeGrid			  mVirtualTreeGrid;
		#endregion
		/// <summary>
		/// Initializes the target.
		/// </summary>
		/// <param name="uri">URI for remote object activation</param>
		/// <param name="virtualControls">The remote object activated</param>
		/// <param name="container">The virtual container for this target.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// This must be set before base.Initialize, matching the pattern used by the other
			// targets.
			mVirtualTreeGrid = (IVirtualTreeGrid)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}
		#region TreeStructure event handlers
		/// <summary>
		/// Virtual so that derived grids can change how a remote cell callback becomes a local
		/// event. Row, column and path pass into TreeGridEventArgs unchanged. Returns false to the
		/// remote side.
		/// </summary>
		protected virtual bool TreeGridCellClickedEventHandler(int row, int column, string path)
		{
			FireEvent(TreeGridCellClickedEvent , new TreeGridEventArgs(row, column, path));
			return false;
		}
		protected virtual bool TreeGridCellDoubleClickedEventHandler(int row, int column, string path)
		{
			FireEvent(TreeGridCellDoubleClickedEvent, new TreeGridEventArgs(row, column, path));
			return false;
		}
		protected virtual bool TreeGridCellSelectedEventHandler(int row, int column, string path)
		{
			FireEvent(TreeGridCellSelectedEvent, new TreeGridEventArgs(row, column, path));
			return false;
		}
		#endregion

		/// <summary>
		/// Path selects the level of the tree being counted. It is forwarded unchanged, with no
		/// local check for null or empty.
		/// </summary>
		public int GetRowCount(string path)
		{
			return mVirtualTreeGrid.GetRowCount(ref mObjectId, path);
		}

		public int GetColumnCount(string path)
		{
			return mVirtualTreeGrid.GetColumnCount(ref mObjectId, path);
		}

		/// <summary>
		/// This is read remotely on every access and never cached, so two reads can differ if the
		/// selection moves.
		/// </summary>
		public string SelectedRowPath
		{
			get
			{
				return mVirtualTreeGrid.GetSelectedRowPath(ref mObjectId);
			}

		}

		public string SelectedColumnPath
		{
			get
			{
				return mVirtualTreeGrid.GetSelectedColumnPath(ref mObjectId);
			}
		}

		/// <summary>
		/// Row and column are not range-checked here. Any bounds handling happens in the remote
		/// call.
		/// </summary>
		public string GetCellValue(Int32 row, Int32 column, string path)
		{
			return mVirtualTreeGrid.GetCellValue(ref mObjectId, row, column, path);
		}

		public string GetColumnHeader(Int32 column, string path)
		{
			return mVirtualTreeGrid.GetColumnHeader(ref mObjectId, column, path);
		}
		public int GetColumnIndexByHeader(String header, string path)
		{
			return mVirtualTreeGrid.GetColumnIndexByHeader(ref mObjectId, header, path);
		}
		public void SetCellValue(Int32 row, Int32 column, string value, string path)
		{
			mVirtualTreeGrid.SetCellValue(ref mObjectId, row, column, value, path);
		}

		public void ClickCell(Int32 row, Int32 column, string path)
		{
			mVirtualTreeGrid.ClickCell(ref mObjectId, row, column, path);
		}

		public void DoubleClickCell(Int32 row, Int32 column, string path)
		{
			mVirtualTreeGrid.DoubleClickCell(ref mObjectId, row, column, path);
		}

		public void RightClickCell(Int32 row, Int32 column, string path)
		{
			mVirtualTreeGrid.RightClickCell(ref mObjectId, row, column, path);
		}

		public void SelectCell(Int32 row, Int32 column, string path)
		{
			mVirtualTreeGrid.SelectCell(ref mObjectId, row, column, path);
		}

		/// <summary>
		/// The bool is forwarded as given, together with the row and path.
		/// </summary>
		public void SelectRow(int row, bool value, string path)
		{
			mVirtualTreeGrid.SelectRow(ref mObjectId, row, value, path);
		}

		public void SelectColumn(int column, bool value, string path)
		{
			mVirtualTreeGrid.SelectColumn(ref mObjectId, column, value, path);
		}

		/// <summary>
		/// Row, column and path are forwarded together; no scrolling happens locally.
		/// </summary>
		public void EnsureVisible(Int32 row, Int32 column, string path)
		{
			mVirtualTreeGrid.EnsureVisible(ref mObjectId, row, column, path);
		}

		/// <summary>
		/// Virtual so that derived grids can replace the menu click. The item is named by its text.
		/// </summary>
		public virtual void PerformClick(String menuItem)
		{
			mVirtualTreeGrid.PerformClick(ref mObjectId, menuItem);
		}
		#region TreeGridCellClicked
		/// <summary>
		/// Occurs when a cell in the tree grid is clicked.
		/// </summary>
		[Description("Occurs when a cell in the tree grid is clicked.")]
		public event TreeGridTargetEventHandler TreeGridCellClicked
		{
			add
			{
				// The handler is stored locally first. The remote callback is attached only once
				// per event kind and recorded in SubscribedEvents.
				AddEventHandler( TreeGridCellClickedEvent, value );
				if( !SubscribedEvents.Contains( TreeGridCellClickedEvent ) ) 
				{
					mVirtualTreeGrid.TreeGridCellClicked += new VirtualTreeGridCellEventDelegate( TreeGridCellClickedEventHandler );
					SubscribedEvents.Add(TreeGridCellClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( TreeGridCellClickedEvent, value );
				if( !IsEventHandlerRegister( TreeGridCellClickedEvent ) && SubscribedEvents.Contains( TreeGridCellClickedEvent ) ) 
				{
					// The remote detach is skipped while the container is being destroyed. The key
					// is removed either way, so a later add subscribes again.
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualTreeGrid.TreeGridCellClicked -= new VirtualTreeGridCellEventDelegate( TreeGridCellClickedEventHandler );
					}
					SubscribedEvents.Remove(TreeGridCellClickedEvent);
				}
			}
		}
		#endregion
		#region TreeGridCellDoubleClicked
		/// <summary>
		/// Occurs when a cell in the tree grid is double clicked.
		/// </summary>
		[Description("Occurs when a cell in the tree grid is double clicked.")]
		public event TreeGridTargetEventHandler TreeGridCellDoubleClicked
		{
			add
			{
				AddEventHandler( TreeGridCellDoubleClickedEvent, value );
				if( !SubscribedEvents.Contains( TreeGridCellDoubleClickedEvent ) ) 
				{
					// This is the same single-attach rule as TreeGridCellClicked, using the
					// double-click key.
					mVirtualTreeGrid.TreeGridCellDoubleClicked += new VirtualTreeGridCellEventDelegate( TreeGridCellDoubleClickedEventHandler );
					SubscribedEvents.Add(TreeGridCellDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( TreeGridCellDoubleClickedEvent, value );
				if( !IsEventHandlerRegister( TreeGridCellDoubleClickedEvent ) && SubscribedEvents.Contains( TreeGridCellDoubleClickedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualTreeGrid.TreeGridCellDoubleClicked -= new VirtualTreeGridCellEventDelegate( TreeGridCellDoubleClickedEventHandler );
					}
					SubscribedEvents.Remove(TreeGridCellDoubleClickedEvent);
				}
			}
		}
		#endregion
		#region TreeGridCellSelected
		/// <summary>
		/// Occurs when a cell in the tree grid is selected.
		/// </summary>
		[Description("Occurs when a cell in the tree grid is selected.")]
		public event TreeGridTargetEventHandler TreeGridCellSelected
		{
			add
			{
				AddEventHandler( TreeGridCellSelectedEvent, value );
				if( !SubscribedEvents.Contains( TreeGridCellSelectedEvent ) ) 
				{
					// This is the same single-attach rule, using the selection key.
					mVirtualTreeGrid.TreeGridCellSelected += new VirtualTreeGridCellEventDelegate( TreeGridCellSelectedEventHandler );
					SubscribedEvents.Add(TreeGridCellSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( TreeGridCellSelectedEvent, value );
				if( !IsEventHandlerRegister( TreeGridCellSelectedEvent ) && SubscribedEvents.Contains( TreeGridCellSelectedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualTreeGrid.TreeGridCellSelected -= new VirtualTreeGridCellEventDelegate( TreeGridCellSelectedEventHandler );
					}
					SubscribedEvents.Remove(TreeGridCellSelectedEvent);
				}
			}
		}
		#endregion
	}
	#endregion
}
