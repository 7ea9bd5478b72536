using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Collections;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Diagnostics;

namespace RaltaRix.Adapters.RENDABEX.Targets
{
	/// <summary>
	/// Used to wrap a RENDABEX grid control.
	/// </summary>
	[Designer("RaltaRix.Adapters.RENDABEX.Design.CSGCMGridCtrlDesigner,RaltaRix.Adapters.RENDABEX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class CSGCMGridCtrlTarget : VirtualControlContainer, IGridTarget
	{
		protected RaltaRix.Virtual.Interfaces.ObjectUri mObjectId;
		private IVirtualGrid mVirtualGrid;

		[MemberVisibility(MemberVisibilityLevel.Infrastructure)]
		public void InitializeVirtual()
		{
			mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);

			mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, false);
			if (mVirtualGrid == null)
				throw new Exception("Virtual grid interface not implemented by broker");
		}

		#region IGridTarget Members

		/// <summary>
		/// Gets the count of columns in the grid.
		/// </summary>
		[Description("Gets the count of columns in the grid.")]
		public int ColumnCount
		{
			get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
		}

		/// <summary>
		/// Gets the count of rows in the grid.
		/// </summary>
		[Description("Gets the count of rows in the grid.")]
		public int RowCount
		{
			get { return mVirtualGrid.GetRowCount(ref mObjectId); }
		}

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

		public void SelectRow(int row, bool value)
		{
			mVirtualGrid.SelectRow(ref mObjectId, row, value);
		}

		public void SelectColumn(int column, bool value)
		{
			mVirtualGrid.SelectColumn(ref mObjectId, column, value);
		}

		/// <summary>
		/// Gets the column index that the currently selected cell is in.
		/// </summary>
		[Description("Gets the column index that the currently selected cell is in.")]
		public int SelectedColumn
		{
			get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); }
		}

		/// <summary>
		/// Gets the row index that the currently selected cell is in.
		/// </summary>
		[Description("Gets the row index that the currently selected cell is in.")]
		public int SelectedRow
		{
			get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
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
			add
			{
				AddEventHandler(GridCellClickedEvent, value);
				if (!SubscribedEvents.Contains(GridCellClickedEvent))
				{
					mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
					SubscribedEvents.Add(GridCellClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellClickedEvent, value);
				if (!IsEventHandlerRegister(GridCellClickedEvent) && SubscribedEvents.Contains(GridCellClickedEvent))
				{
					mVirtualGrid.GridCellClicked -= new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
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
					mVirtualGrid.GridCellDoubleClicked += new VirtualGridCellEventDelegate(GridCellDoubleClickedEventHandler);
					SubscribedEvents.Add(GridCellDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellDoubleClickedEvent, value);
				if (!IsEventHandlerRegister(GridCellDoubleClickedEvent) && SubscribedEvents.Contains(GridCellDoubleClickedEvent))
				{
					mVirtualGrid.GridCellDoubleClicked -= new VirtualGridCellEventDelegate(GridCellDoubleClickedEventHandler);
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
					mVirtualGrid.GridCellSelected += new VirtualGridCellEventDelegate(GridCellSelectedEventHandler);
					SubscribedEvents.Add(GridCellSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(GridCellSelectedEvent, value);
				if (!IsEventHandlerRegister(GridCellSelectedEvent) && SubscribedEvents.Contains(GridCellSelectedEvent))
				{
					mVirtualGrid.GridCellSelected -= new VirtualGridCellEventDelegate(GridCellSelectedEventHandler);
					SubscribedEvents.Remove(GridCellSelectedEvent);
				}
			}
		}

		protected static readonly object GridCellClickedEvent = new object();
		protected static readonly object GridCellDoubleClickedEvent = new object();
		protected static readonly object GridCellSelectedEvent = new object();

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

		/// <summary>
		/// Gets the name of the control that is assigned in its application. 
		/// </summary>
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(NativeControlName)")]
		[ReadOnly(true)]
		public string NativeControlName
		{
			[DebuggerStepThrough]
			get
			{
				string name =
					((IVirtualControl)mVirtualGrid).GetName(ref mObjectId);
				return name;
			}
		}

		/// <summary>
		/// Gets the ID of the control that is assigned in its application.
		/// </summary>
		[Description("Gets the ID of the control that is assigned in its application.")]
		[DisplayName("(ID)")]
		[ReadOnly(true)]
		public string ID
		{
			[DebuggerStepThrough]
			get
			{
				string id =
					((IVirtualControl)mVirtualGrid).GetId(ref mObjectId);
				return id;
			}
		}

		/// <summary>
		/// Gets the virtual class name of the control.
		/// </summary>
		[Description("Gets the virtual class name of the control.")]
		[ReadOnly(true)]
		public string VirtualClassName
		{
			[DebuggerStepThrough]
			get
			{
				string className =
					((IVirtualControl)mVirtualGrid).GetVirtualClassName(ref mObjectId);
				return className;
			}
		}

		[Browsable(true)]
		public override string Name
		{
			get
			{
				return NativeControlName;
			}
		}

		public override string NativeTypeName
		{
			get
			{
				return VirtualClassName;
			}
		}

		public override string ObjectId
		{
			get
			{
				return Uri.ToString();
			}
		}

		[Description("Gets a list of targets contained by this target.")]
		[ReadOnly(true)]
		public List<ITarget> Targets
		{
			[DebuggerStepThrough]
			get { return mTargets; }
			[DebuggerStepThrough]
			set { mTargets = value; }
		}

		public override ITarget ParentTarget
		{
			get
			{
				return Parent;
			}
		}

		private readonly List<object> mSubscribedEvents = new List<object>();
		protected List<ITarget> mTargets = new List<ITarget>();

		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}

		public override void Attach(IControl control)
		{
			((IVirtualControl)mVirtualGrid).Attach(ref mObjectId);
			base.Attach(control);
		}

		public override void Detach()
		{
			try
			{
				((IVirtualControl)mVirtualGrid).Detach(ref mObjectId);
				base.Detach();
			}
			catch ( Exception ex )
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException( ex );
			}
		}

		protected void OnMatchRequest(object sender, EventArgs e)
		{
			try
			{
				lock (SyncRoot)
				{
					if (!IsDisposed &&
							MatchOnIdle &&
							Visible)
					{
						ControlList controlList = null;
						if (Parent != null && Parent.IsAttached)
						{
							controlList = Parent.Control.Controls;
						}
						else if (Process.IsAttached)
						{
							controlList = Process.Control.Controls;
						}
						if (controlList != null)
						{
							MatchingService.MatchTarget(this, controlList);
						}
					}
				}
			}
			finally
			{
				if (IsAttached)
				{
					MatchOnIdle = false;
				}
			}
		}

		#region for debugging only
		[Conditional("DEBUG")]
		protected void LogEvent(string eventName)
		{
		}

		[Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			string virtualControlID = string.Empty;
			if (Control != null)
			{
				virtualControlID = ((IComponent)Control).Site.Name;
			}
			string detailsString = string.Empty;
			if (details != null && details.Length > 0)
			{
				detailsString = " (";
				for (int index = 0; index < details.Length; index++)
				{
					if (index > 0)
					{
						detailsString += ",";
					}
					detailsString += " " + details[index]?.ToString();
				}
				detailsString += " )";
			}
		}
		#endregion

		private bool ClickEventHandler()
		{
			FireEvent(Window.ClickEvent, EventArgs.Empty);
			return false;
		}

		private bool ClickingEventHandler()
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs();
			FireEvent(Window.ClickingEvent, cancelEventArgs);
			return cancelEventArgs.Cancel;
		}

		private bool RightClickEventHandler()
		{
			FireEvent(Window.RightClickEvent, EventArgs.Empty);
			return false;
		}

		private bool RightClickingEventHandler()
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs();
			FireEvent(Window.RightClickingEvent, cancelEventArgs);
			return cancelEventArgs.Cancel;
		}

		private bool DoubleClickEventHandler()
		{
			FireEvent(Window.DoubleClickEvent, EventArgs.Empty);
			return false;
		}

		private bool DoubleClickingEventHandler()
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs();
			FireEvent(Window.DoubleClickingEvent, cancelEventArgs);
			return cancelEventArgs.Cancel;
		}

		private bool EnabledChangedEventHandler()
		{
			FireEvent(Window.EnabledChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool GotFocusEventHandler()
		{
			FireEvent(Window.GotFocusEvent, EventArgs.Empty);
			return false;
		}

		private bool LostFocusEventHandler()
		{
			FireEvent(Window.LostFocusEvent, EventArgs.Empty);
			return false;
		}

		private bool TextChangedEventHandler()
		{
			FireEvent(Window.TextChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool VisibleChangedEventHandler()
		{
			FireEvent(Window.VisibleChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool HiddenEventHandler()
		{
			FireEvent(Window.HiddenEvent, EventArgs.Empty);
			return false;
		}

		private bool ShownEventHandler()
		{
			FireEvent(Window.ShownEvent, EventArgs.Empty);
			return false;
		}

		private bool CutEventHandler(string text)
		{
			FireEvent(Window.CutEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool CopyEventHandler(string text)
		{
			FireEvent(Window.CopyEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool PasteEventHandler(string text)
		{
			FireEvent(Window.PasteEvent, new CutCopyPasteEventArgs(text));
			return false;
		}
		public virtual void Replace(IpcUri newUri)
		{
			this.mUri = newUri;
			this.mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(newUri.ObjectId);
		}

		public override string ToString()
		{
			return $"{this.GetType().Name}[{mUri}]";
		}
	}
}
