/*
 * Exposes a remote list element through the list interface; each property and method forwards to
 * the proxy with the element's object URI, and no value is cached. Each event uses two layers.
 * Local handlers are stored under a static key object, and the matching proxy event is hooked only
 * on the first add, with the key recorded in SubscribedEvents. It is unhooked once no local
 * handler remains. When the remote side raises an event, the callback wraps its arguments in
 * cancelable event args, fires the local handlers and returns Cancel, so a local handler can veto
 * the remote action.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
	#region Designer Attribute
	// The designer and its base designer type are given as assembly-qualified strings, so they are
	// only resolved when a designer is requested.
	[Designer("RaltaRix.Adapters.Siebel.Design.SiebelOpenUIListDesigner,RaltaRix.Adapters.Siebel.Design",
			 "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	#endregion
	public class SiebelOpenUIListTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelList>, ISiebelListElement
	{
		#region Event Handling
		#region Events
		/// <summary>
		/// Only the identity of this object matters: it is the key in both the local handler store
		/// and SubscribedEvents.
		/// </summary>
		protected static readonly object SortingColumnEvent = new object();
		#endregion
		#endregion

		#region Fields

		/// <summary>
		/// Set only through the view-taking Initialize overload.
		/// </summary>
		private SiebelOpenUIViewTarget mView;


		#endregion

		#region Construction and Disposal
		/// <summary>
		/// Only this overload sets the view; a target set up through the base overload keeps View
		/// null.
		/// </summary>
		public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServerVirtualContainer server, HtmlBrowser browser, HtmlDocument document, object nativeObject, Torrovio.Remoting.IpcUri uri, SiebelOpenUIViewTarget view)
		{
			this.mView = view;

			base.Initialize(adapter, process, server, browser, document, nativeObject, uri);
		}
		#endregion

		#region Properties 
		public SiebelOpenUIViewTarget View
		{
			get { return mView; }
		}
		#endregion

		#region Public overrides 
		/// <summary>
		/// The remote element loses focus first, then the local base logic runs.
		/// </summary>
		public override void RemoveFocus()
		{
			mVirtualInterface.RemoveFocus(ref mObjectUri);
			base.RemoveFocus();
		}
		#endregion

		#region Properties provided thru the proxy 
		#endregion

		#region ISiebelListElement Members

		/// <summary>
		/// Every get and set is a separate round trip to the remote list, so two reads in a row can
		/// differ if the list changed in between.
		/// </summary>
		public int ActiveRow
		{
			get { return mVirtualInterface.GetActiveRow(ref mObjectUri); }
			set { mVirtualInterface.SetActiveRow(ref mObjectUri, value); }
		}

		public int DisplayRows
		{
			get { return mVirtualInterface.GetDisplayRows(ref mObjectUri); }
		}

		public string AppletName
		{
			get { return mVirtualInterface.GetAppletName(ref mObjectUri); }
		}

		public int Rows
		{
			get { return mVirtualInterface.GetRows(ref mObjectUri); }
		}

		public int Columns
		{
			get { return mVirtualInterface.GetColumns(ref mObjectUri); }
		}

		public string GetCellValue(int row, int column)
		{
			return mVirtualInterface.GetCellValue(ref mObjectUri, row, column);
		}

		public string GetCellEditValue(int row, int column)
		{
			return mVirtualInterface.GetCellEditValue(ref mObjectUri, row, column);
		}

		public string GetHeading(int column)
		{
			return mVirtualInterface.GetHeading(ref mObjectUri, column);
		}

		public int GetColumnFromHeading(string heading)
		{
			return mVirtualInterface.GetColumnFromHeading(ref mObjectUri, heading);
		}

		/// <summary>
		/// The returned array is copied into a new list, so changing the list does not change the
		/// remote selection.
		/// </summary>
		public List<int> GetSelectedRows()
		{
			return new List<int>(mVirtualInterface.GetSelectedRows(ref mObjectUri));
		}

		/// <summary>
		/// The rows list must not be null; its contents are copied to an array at call time.
		/// </summary>
		public void SetSelectedRows(List<int> rows)
		{
			mVirtualInterface.SetSelectedRows(ref mObjectUri, rows.ToArray());
		}

		/// <summary>
		/// Use caution with these navigational methods. The Siebel EK
		/// may have altered records in the list and may have since copied other
		/// record data  to the Siebel grid in place of the old list records.
		/// These need to be used in place of simulating keyboard or mouse
		/// inputs off the target (doing so will not raise the EK's line up
		/// and down events.)
		/// </summary>
		public void LineUp()
		{
			mVirtualInterface.LineUp(ref mObjectUri);
		}

		public void LineDown()
		{
			mVirtualInterface.LineDown(ref mObjectUri);
		}

		public void PageUp()
		{
			mVirtualInterface.PageUp(ref mObjectUri);
		}

		public void PageDown()
		{
			mVirtualInterface.PageDown(ref mObjectUri);
		}

		public void SetActiveCell(int row, int column)
		{
			mVirtualInterface.SetActiveCell(ref mObjectUri, row, column);
		}

		public void CellPerformClick(int row, int column)
		{
			mVirtualInterface.CellPerformClick(ref mObjectUri, row, column);
		}

		public void CellLinkPerformClick(int row, int column)
		{
			mVirtualInterface.CellLinkPerformClick(ref mObjectUri, row, column);
		}

		public void CellExpandCollapseRow(int row, int column)
		{
			mVirtualInterface.CellExpandCollapseRow(ref mObjectUri, row, column);
		}

		/// <summary>
		/// Two remote calls are made in a fixed order. The cell is made active first, so the popup
		/// opens on the cell that now holds focus.
		/// </summary>
		public void CellShowPopup(int row, int column)
		{
			SetActiveCell(row, column);
			mVirtualInterface.CellShowPopup(ref mObjectUri, row, column);
		}

		public void SetCellValue(int row, int column, string value)
		{
			mVirtualInterface.SetCellValue(ref mObjectUri, row, column, value);
		}

		public List<string> GetHeadings()
		{
			return new List<string>(mVirtualInterface.GetHeadings(ref mObjectUri));
		}
		#endregion

		#region IListElement Specifics 
		/// <summary>
		/// Always returns an empty array, whatever control is passed, so no child targets are
		/// offered for the list.
		/// </summary>
		public override ICollection GetTargets(IControl control)
		{
			return new ITarget[0];
		}
		#endregion

		#region IListElement Members

		/* event members */

		public event SiebelListColumnSortCancelEventHandler SortingColumn
		{
			add
			{
				// The local handler is stored before the check, so every subscriber is kept even
				// when the proxy is already hooked.
				AddEventHandler(SortingColumnEvent, value);

				// The proxy gets at most one handler per event. For example, with three
				// subscribers the first add hooks the proxy, and the next two only add to the
				// local store.
				if (!this.SubscribedEvents.Contains(SortingColumnEvent))
				{
					mVirtualInterface.SortingColumn += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(this.SortingColumnEventHandler);
					this.SubscribedEvents.Add(SortingColumnEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(SortingColumnEvent, value);

				// The proxy is unhooked only when the last local handler has gone and the key
				// shows it was hooked. Removing one of two subscribers leaves the proxy hooked.
				if (!this.IsEventHandlerRegister(SortingColumnEvent) && this.SubscribedEvents.Contains(SortingColumnEvent))
				{
					// While the container is destroying, the proxy detach is skipped, but the key
					// is still removed, so a later add would hook the proxy again.
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.SortingColumn -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(this.SortingColumnEventHandler);

					this.SubscribedEvents.Remove(SortingColumnEvent);
				}
			}
		}

		/// <summary>
		/// Runs when the remote list raises the sort event. The column and direction are wrapped in
		/// cancel args and passed to every local handler. If no handler sets Cancel, false goes
		/// back and the sort is not vetoed.
		/// </summary>
		private bool SortingColumnEventHandler(int col, bool ascending)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListColumnSortCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListColumnSortCancelEventArgs(col, ascending);
			FireEvent(SortingColumnEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the row-change event, managed with the same once-only hook and last-handler
		/// unhook rules as SortingColumn.
		/// </summary>
		protected static readonly object ActiveRowChangingEvent = new object();
		public event SiebelListRowCancelEventHandler ActiveRowChanging
		{
			add
			{
				AddEventHandler(ActiveRowChangingEvent, value);

				if (!this.SubscribedEvents.Contains(ActiveRowChangingEvent))
				{
					mVirtualInterface.ActiveRowChanging += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(this.ActiveRowChangingEventHandler);
					this.SubscribedEvents.Add(ActiveRowChangingEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(ActiveRowChangingEvent, value);

				if (!this.IsEventHandlerRegister(ActiveRowChangingEvent) && this.SubscribedEvents.Contains(ActiveRowChangingEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.ActiveRowChanging -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(this.ActiveRowChangingEventHandler);

					this.SubscribedEvents.Remove(ActiveRowChangingEvent);
				}
			}
		}
		/// <summary>
		/// Wraps only the target row. A true return lets a local handler veto the change of active
		/// row.
		/// </summary>
		private bool ActiveRowChangingEventHandler(int row)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListRowCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListRowCancelEventArgs(row);
			FireEvent(ActiveRowChangingEvent, e);
			return e.Cancel;
		}


		/// <summary>
		/// Key for cell clicks, using the same subscribe and unsubscribe rules as the other events.
		/// </summary>
		protected static readonly object ClickingCellEvent = new object();
		public event SiebelListCellCancelEventHandler ClickingCell
		{
			add
			{
				AddEventHandler(ClickingCellEvent, value);

				if (!this.SubscribedEvents.Contains(ClickingCellEvent))
				{
					mVirtualInterface.ClickingCell += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.ClickingCellEventHandler);
					this.SubscribedEvents.Add(ClickingCellEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(ClickingCellEvent, value);

				if (!this.IsEventHandlerRegister(ClickingCellEvent) && this.SubscribedEvents.Contains(ClickingCellEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.ClickingCell -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.ClickingCellEventHandler);

					this.SubscribedEvents.Remove(ClickingCellEvent);
				}
			}
		}
		/// <summary>
		/// Row and column come from the remote side unchanged. Cancel from the local handlers is
		/// returned to it.
		/// </summary>
		private bool ClickingCellEventHandler(int row, int col)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs(row, col);
			FireEvent(ClickingCellEvent, e);
			return e.Cancel;
		}


		/// <summary>
		/// Uses the same delegate type as ClickingCell but its own key, so handlers for link clicks
		/// and plain cell clicks stay apart.
		/// </summary>
		protected static readonly object ClickingCellLinkEvent = new object();
		public event SiebelListCellCancelEventHandler ClickingCellLink
		{
			add
			{
				AddEventHandler(ClickingCellLinkEvent, value);

				if (!this.SubscribedEvents.Contains(ClickingCellLinkEvent))
				{
					mVirtualInterface.ClickingCellLink += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.ClickingCellLinkEventHandler);
					this.SubscribedEvents.Add(ClickingCellLinkEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(ClickingCellLinkEvent, value);

				if (!this.IsEventHandlerRegister(ClickingCellLinkEvent) && this.SubscribedEvents.Contains(ClickingCellLinkEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.ClickingCellLink -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.ClickingCellLinkEventHandler);

					this.SubscribedEvents.Remove(ClickingCellLinkEvent);
				}
			}
		}
		/// <summary>
		/// Same wrapping as the cell-click callback, fired under the link key.
		/// </summary>
		private bool ClickingCellLinkEventHandler(int row, int col)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs(row, col);
			FireEvent(ClickingCellLinkEvent, e);
			return e.Cancel;
		}


		/// <summary>
		/// Key for the event raised before a cell control takes focus.
		/// </summary>
		protected static readonly object CellControlFocusingEvent = new object();
		public event SiebelListCellCancelEventHandler CellControlFocusing
		{
			add
			{
				AddEventHandler(CellControlFocusingEvent, value);

				if (!this.SubscribedEvents.Contains(CellControlFocusingEvent))
				{
					mVirtualInterface.CellControlFocusing += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlFocusingEventHandler);
					this.SubscribedEvents.Add(CellControlFocusingEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(CellControlFocusingEvent, value);

				if (!this.IsEventHandlerRegister(CellControlFocusingEvent) && this.SubscribedEvents.Contains(CellControlFocusingEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.CellControlFocusing -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlFocusingEventHandler);

					this.SubscribedEvents.Remove(CellControlFocusingEvent);
				}
			}
		}
		/// <summary>
		/// A true return tells the remote side to veto the focus change.
		/// </summary>
		private bool CellControlFocusingEventHandler(int row, int col)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs(row, col);
			FireEvent(CellControlFocusingEvent, e);
			return e.Cancel;
		}


		/// <summary>
		/// Key for the event raised before a cell control loses focus. It follows the same hook
		/// rules.
		/// </summary>
		protected static readonly object CellControlLosingFocusEvent = new object();
		public event SiebelListCellCancelEventHandler CellControlLosingFocus
		{
			add
			{
				AddEventHandler(CellControlLosingFocusEvent, value);

				if (!this.SubscribedEvents.Contains(CellControlLosingFocusEvent))
				{
					mVirtualInterface.CellControlLosingFocus += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlLosingFocusEventHandler);
					this.SubscribedEvents.Add(CellControlLosingFocusEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(CellControlLosingFocusEvent, value);

				if (!this.IsEventHandlerRegister(CellControlLosingFocusEvent) && this.SubscribedEvents.Contains(CellControlLosingFocusEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.CellControlLosingFocus -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlLosingFocusEventHandler);

					this.SubscribedEvents.Remove(CellControlLosingFocusEvent);
				}
			}
		}
		/// <summary>
		/// Wraps row and column and returns Cancel, which starts as false.
		/// </summary>
		private bool CellControlLosingFocusEventHandler(int row, int col)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs(row, col);
			FireEvent(CellControlLosingFocusEvent, e);
			return e.Cancel;
		}


		/// <summary>
		/// Key for the event raised before a cell control shows its popup. It is separate from the
		/// CellShowPopup method, which asks for a popup directly.
		/// </summary>
		protected static readonly object CellControlDisplayingPopupEvent = new object();
		public event SiebelListCellCancelEventHandler CellControlDisplayingPopup
		{
			add
			{
				AddEventHandler(CellControlDisplayingPopupEvent, value);

				if (!this.SubscribedEvents.Contains(CellControlDisplayingPopupEvent))
				{
					mVirtualInterface.CellControlDisplayingPopup += new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlDisplayingPopupEventHandler);
					this.SubscribedEvents.Add(CellControlDisplayingPopupEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(CellControlDisplayingPopupEvent, value);

				if (!this.IsEventHandlerRegister(CellControlDisplayingPopupEvent) && this.SubscribedEvents.Contains(CellControlDisplayingPopupEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.CellControlDisplayingPopup -= new global::RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(this.CellControlDisplayingPopupEventHandler);

					this.SubscribedEvents.Remove(CellControlDisplayingPopupEvent);
				}
			}
		}
		/// <summary>
		/// Local handlers can veto the popup through Cancel.
		/// </summary>
		private bool CellControlDisplayingPopupEventHandler(int row, int col)
		{
			global::RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs e = new RaltaRix.Adapters.Siebel.SiebelListCellCancelEventArgs(row, col);
			FireEvent(CellControlDisplayingPopupEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// The local side uses the standard CancelEventHandler. The proxy side uses a
		/// VirtualEventDelegate with no arguments, so the callback builds empty cancel args.
		/// </summary>
		protected static readonly object BeforeLineUpEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforeLineUp
		{
			add
			{
				AddEventHandler(BeforeLineUpEvent, value);

				if (!this.SubscribedEvents.Contains(BeforeLineUpEvent))
				{
					mVirtualInterface.BeforeLineUp += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLineUpEventHandler);
					this.SubscribedEvents.Add(BeforeLineUpEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforeLineUpEvent, value);

				if (!this.IsEventHandlerRegister(BeforeLineUpEvent) && this.SubscribedEvents.Contains(BeforeLineUpEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforeLineUp -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLineUpEventHandler);

					this.SubscribedEvents.Remove(BeforeLineUpEvent);
				}
			}
		}
		/// <summary>
		/// A fresh CancelEventArgs starts with Cancel false, so the line move goes ahead unless a
		/// handler sets it.
		/// </summary>
		private bool BeforeLineUpEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforeLineUpEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the event raised before a one-line move down. It has the same add and remove
		/// rules as BeforeLineUp.
		/// </summary>
		protected static readonly object BeforeLineDownEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforeLineDown
		{
			add
			{
				AddEventHandler(BeforeLineDownEvent, value);

				if (!this.SubscribedEvents.Contains(BeforeLineDownEvent))
				{
					mVirtualInterface.BeforeLineDown += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLineDownEventHandler);
					this.SubscribedEvents.Add(BeforeLineDownEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforeLineDownEvent, value);

				if (!this.IsEventHandlerRegister(BeforeLineDownEvent) && this.SubscribedEvents.Contains(BeforeLineDownEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforeLineDown -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLineDownEventHandler);

					this.SubscribedEvents.Remove(BeforeLineDownEvent);
				}
			}
		}
		/// <summary>
		/// Returns the combined Cancel of the local handlers to the remote side.
		/// </summary>
		private bool BeforeLineDownEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforeLineDownEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the event raised before a page up. Its proxy hook follows the same once-only
		/// rule.
		/// </summary>
		protected static readonly object BeforePageUpEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforePageUp
		{
			add
			{
				AddEventHandler(BeforePageUpEvent, value);

				if (!this.SubscribedEvents.Contains(BeforePageUpEvent))
				{
					mVirtualInterface.BeforePageUp += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforePageUpEventHandler);
					this.SubscribedEvents.Add(BeforePageUpEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforePageUpEvent, value);

				if (!this.IsEventHandlerRegister(BeforePageUpEvent) && this.SubscribedEvents.Contains(BeforePageUpEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforePageUp -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforePageUpEventHandler);

					this.SubscribedEvents.Remove(BeforePageUpEvent);
				}
			}
		}

		/// <summary>
		/// With no local handlers, FireEvent leaves Cancel false and the page move goes ahead.
		/// </summary>
		private bool BeforePageUpEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforePageUpEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the event raised before a page down.
		/// </summary>
		protected static readonly object BeforePageDownEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforePageDown
		{
			add
			{
				AddEventHandler(BeforePageDownEvent, value);

				if (!this.SubscribedEvents.Contains(BeforePageDownEvent))
				{
					mVirtualInterface.BeforePageDown += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforePageDownEventHandler);
					this.SubscribedEvents.Add(BeforePageDownEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforePageDownEvent, value);

				if (!this.IsEventHandlerRegister(BeforePageDownEvent) && this.SubscribedEvents.Contains(BeforePageDownEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforePageDown -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforePageDownEventHandler);

					this.SubscribedEvents.Remove(BeforePageDownEvent);
				}
			}
		}
		/// <summary>
		/// Same argument-free wrapping as the other navigation callbacks.
		/// </summary>
		private bool BeforePageDownEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforePageDownEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the event raised before a move to the first line. The class has no matching
		/// navigation method.
		/// </summary>
		protected static readonly object BeforeFirstLineEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforeFirstLine
		{
			add
			{
				AddEventHandler(BeforeFirstLineEvent, value);

				if (!this.SubscribedEvents.Contains(BeforeFirstLineEvent))
				{
					mVirtualInterface.BeforeFirstLine += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeFirstLineEventHandler);
					this.SubscribedEvents.Add(BeforeFirstLineEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforeFirstLineEvent, value);

				if (!this.IsEventHandlerRegister(BeforeFirstLineEvent) && this.SubscribedEvents.Contains(BeforeFirstLineEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforeFirstLine -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeFirstLineEventHandler);

					this.SubscribedEvents.Remove(BeforeFirstLineEvent);
				}
			}
		}
		/// <summary>
		/// Fires local handlers and returns their veto.
		/// </summary>
		private bool BeforeFirstLineEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforeFirstLineEvent, e);
			return e.Cancel;
		}

		/// <summary>
		/// Key for the event raised before a move to the last line. It is also unhooked only after
		/// its last local handler goes.
		/// </summary>
		protected static readonly object BeforeLastLineEvent = new object();
		public event System.ComponentModel.CancelEventHandler BeforeLastLine
		{
			add
			{
				AddEventHandler(BeforeLastLineEvent, value);

				if (!this.SubscribedEvents.Contains(BeforeLastLineEvent))
				{
					mVirtualInterface.BeforeLastLine += new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLastLineEventHandler);
					this.SubscribedEvents.Add(BeforeLastLineEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(BeforeLastLineEvent, value);

				if (!this.IsEventHandlerRegister(BeforeLastLineEvent) && this.SubscribedEvents.Contains(BeforeLastLineEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.BeforeLastLine -= new global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate(this.BeforeLastLineEventHandler);

					this.SubscribedEvents.Remove(BeforeLastLineEvent);
				}
			}
		}
		/// <summary>
		/// Returns Cancel, false by default, to the remote side.
		/// </summary>
		private bool BeforeLastLineEventHandler()
		{
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			FireEvent(BeforeLastLineEvent, e);
			return e.Cancel;
		}
		#endregion
	}
}
