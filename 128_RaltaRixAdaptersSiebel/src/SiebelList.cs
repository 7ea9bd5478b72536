/*
 * Wraps a Siebel list element behind a published control surface. Scripts read and write cells,
 * headings, the active row and the selection, and scroll the grid; every cell call is checked
 * against the element's current visible Rows and Columns before it is forwarded. In the other
 * direction, AttachTarget subscribes to the element's own cancelable events. Each handler relays
 * one as a pair of public events: a before-event raised through FireEvent, whose Cancel flag is
 * then read, and an after-event raised through FireEventAsynchronously only when no handler
 * cancelled. Handlers live in the inherited Events list under static key objects, and DetachTarget
 * removes exactly what AttachTarget added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.TypeManagement;
using Design = RaltaRix.Design;

namespace RaltaRix.Adapters.Siebel
{
    /// <summary>
    /// Rows and columns are 1 based throughout. Every index check rejects values below 1 and values
    /// above the element's current Rows or Columns, so only the visible part of the grid is
    /// reachable, and the LineUp, LineDown, PageUp and PageDown methods move that window.
    /// </summary>
    public class SiebelList : WebControl
	{
		/// <summary>
		/// Each field is used only by its identity, as a lookup key in Events; the objects carry no
		/// data. A new event needs its own key here, matching add and remove accessors, and a raise
		/// in one of the handlers below.
		/// </summary>
		static readonly object mSortingColumnEvent = new object();
		static readonly object mColumnSortedEvent = new object();
		static readonly object mActiveRowChangingEvent = new object();
		static readonly object mActiveRowChangedEvent = new object();
		static readonly object mClickingCellEvent = new object();
		static readonly object mCellClickEvent = new object();
		static readonly object mClickingCellLinkEvent = new object();
		static readonly object mCellLinkClickEvent = new object();
		static readonly object mCellControlGotFocusEvent = new object();
		static readonly object mCellControlLostFocusEvent = new object();
        static readonly object mCellControlPopupDisplayedEvent = new object();
        static readonly object mBeforeLineUpEvent = new object();
        static readonly object mBeforeLineDownEvent = new object();
        static readonly object mBeforePageUpEvent = new object();
        static readonly object mBeforePageDownEvent = new object();
        static readonly object mAfterLineUpEvent = new object();
        static readonly object mAfterLineDownEvent = new object();
        static readonly object mAfterPageUpEvent = new object();
        static readonly object mAfterPageDownEvent = new object();
        static readonly object mObjectWindowFoundEvent = new object();
        static readonly object mBeforeFirstLineEvent = new object();
        static readonly object mBeforeLastLineEvent = new object();
        static readonly object mAfterFirstLineEvent = new object();
        static readonly object mAfterLastLineEvent = new object();
        #region Events

        /// <summary>
        /// Only raised when the attached element implements ISiebelListObjectWindowElement, because
        /// only then does AttachTarget subscribe OnObjectWindowFoundList. Unlike the other events
        /// it carries Private visibility.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.WindowFound")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
		public event EventHandler ObjectWindowFound
		{
			// Stores the handler in the Events list under this event's key; every event in this
			// class follows the same add and remove pattern with its own key.
			add
			{
				Events.AddHandler(mObjectWindowFoundEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mObjectWindowFoundEvent, value);
			}
		}

		/// <summary>
		/// Cancelable. OnActiveRowChanging hands handlers the very args object the element raised,
		/// so a Cancel set here is seen on that object and also suppresses ActiveRowChanged.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.ActiveRowChanging")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListRowCancelEventHandler ActiveRowChanging
		{
			add
			{
				Events.AddHandler(mActiveRowChangingEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mActiveRowChangingEvent, value);
			}
		}

		/// <summary>
		/// Receives a fresh SiebelListRowEventArgs that carries only the Row copied from the
		/// changing args.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.ActiveRowChanged")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListRowEventHandler ActiveRowChanged
		{
			add
			{
				Events.AddHandler(mActiveRowChangedEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mActiveRowChangedEvent, value);
			}
		}

		/// <summary>
		/// Handlers get the element's own sort args, with Column and Ascending; setting Cancel
		/// stops ColumnSorted from being raised.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.SortingColumn")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListColumnSortCancelEventHandler SortingColumn
		{
			add
			{
				Events.AddHandler(mSortingColumnEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mSortingColumnEvent, value);
			}
		}

		/// <summary>
		/// Its args are rebuilt from the Column and Ascending of the SortingColumn args, read after
		/// the SortingColumn handlers have run.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.ColumnSorted")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListColumnSortEventHandler ColumnSorted
		{
			add
			{
				Events.AddHandler(mColumnSortedEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mColumnSortedEvent, value);
			}
		}

		/// <summary>
		/// Cancelable. Setting Cancel here suppresses CellClick for the same Row and Column.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.ClickingCell")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellCancelEventHandler ClickingCell
		{
			add
			{
				Events.AddHandler(mClickingCellEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mClickingCellEvent, value);
			}
		}

		/// <summary>
		/// Raised only when no ClickingCell handler cancelled; its args hold the Row and Column
		/// copied from the cancelable args.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.CellClick")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellEventHandler CellClick
		{
			add
			{
				Events.AddHandler(mCellClickEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mCellClickEvent, value);
			}
		}

		/// <summary>
		/// Cancelable counterpart of CellLinkClick; it is handled exactly as ClickingCell, but it
		/// is fed by the element's ClickingCellLink event.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.ClickingCellLink")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellCancelEventHandler ClickingCellLink
		{
			add
			{
				Events.AddHandler(mClickingCellLinkEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mClickingCellLinkEvent, value);
			}
		}

		[RaltaRix.Design.MemberAlias("Siebel.CellLinkClick")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellEventHandler CellLinkClick
		{
			add
			{
				Events.AddHandler(mCellLinkClickEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mCellLinkClickEvent, value);
			}
		}

		/// <summary>
		/// No cancelable stage is exposed for focus changes: OnCellControlFocusing passes the
		/// element's focusing event straight on to this event with Row and Column.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.CellControlGotFocus")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellEventHandler CellControlGotFocus
		{
			add
			{
				Events.AddHandler(mCellControlGotFocusEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mCellControlGotFocusEvent, value);
			}
		}

		[RaltaRix.Design.MemberAlias("Siebel.CellControlLostFocus")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellEventHandler CellControlLostFocus
		{
			add
			{
				Events.AddHandler(mCellControlLostFocusEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mCellControlLostFocusEvent, value);
			}
		}

		/// <summary>
		/// Raised for every popup the element reports, because OnCellControlDisplayingPopup has no
		/// cancel step in front of it.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.CellControlPopupDisplayed")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public event SiebelListCellEventHandler CellControlPopupDisplayed
		{
			add
			{
				Events.AddHandler(mCellControlPopupDisplayedEvent, value);
			}
			remove
			{
				Events.RemoveHandler(mCellControlPopupDisplayedEvent, value);
			}
		}

        /// <summary>
        /// Plain CancelEventArgs taken from the element; setting Cancel suppresses AfterLineUp.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.BeforeLineUp")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforeLineUp
        {
            add
            {
                Events.AddHandler(mBeforeLineUpEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforeLineUpEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.BeforeLineDown")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforeLineDown
        {
            add
            {
                Events.AddHandler(mBeforeLineDownEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforeLineDownEvent, value);
            }
        }

        /// <summary>
        /// Raised with EventArgs.Empty, so handlers get no position data and must query ActiveRow
        /// or Rows themselves.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.AfterLineUp")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterLineUp
        {
            add
            {
                Events.AddHandler(mAfterLineUpEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterLineUpEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.AfterLineDown")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterLineDown
        {
            add
            {
                Events.AddHandler(mAfterLineDownEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterLineDownEvent, value);
            }
        }

        /// <summary>
        /// Setting Cancel suppresses AfterPageUp.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.BeforePageUp")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforePageUp
        {
            add
            {
                Events.AddHandler(mBeforePageUpEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforePageUpEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.BeforePageDown")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforePageDown
        {
            add
            {
                Events.AddHandler(mBeforePageDownEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforePageDownEvent, value);
            }
        }

        /// <summary>
        /// Raised with EventArgs.Empty only after BeforePageUp handlers left Cancel unset.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.AfterPageUp")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterPageUp
        {
            add
            {
                Events.AddHandler(mAfterPageUpEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterPageUpEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.AfterPageDown")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterPageDown
        {
            add
            {
                Events.AddHandler(mAfterPageDownEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterPageDownEvent, value);
            }
        }

        #endregion

        #region Event Handlers from Element

        /// <summary>
        /// Passes the element's args object on unchanged through FireEventAsynchronously; this
        /// event has no cancel stage.
        /// </summary>
        protected void OnObjectWindowFoundList(object sender, EventArgs e)
        {
            FireEventAsynchronously(mObjectWindowFoundEvent, e);
        }

        #endregion

        /// <summary>
        /// Paired with AfterFirstLine by OnBeforeFirstLine, in the same way as the line and page
        /// events.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.BeforeFirstLine")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforeFirstLine
        {
            add
            {
                Events.AddHandler(mBeforeFirstLineEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforeFirstLineEvent, value);
            }
        }
        /// <summary>
        /// Setting Cancel suppresses AfterLastLine.
        /// </summary>
        [RaltaRix.Design.MemberAlias("Siebel.BeforeLastLine")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.ComponentModel.CancelEventHandler BeforeLastLine
        {
            add
            {
                Events.AddHandler(mBeforeLastLineEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mBeforeLastLineEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.AfterFirstLine")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterFirstLine
        {
            add
            {
                Events.AddHandler(mAfterFirstLineEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterFirstLineEvent, value);
            }
        }

        [RaltaRix.Design.MemberAlias("Siebel.AfterLastLine")]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public event System.EventHandler AfterLastLine
        {
            add
            {
                Events.AddHandler(mAfterLastLineEvent, value);
            }
            remove
            {
                Events.RemoveHandler(mAfterLastLineEvent, value);
            }
        }

        #region List Event Handlers

        /// <summary>
        /// Order matters: FireEvent is called first and Cancel is read only after it returns, so
        /// the before-event handlers decide whether ColumnSorted is raised at all. For example, if
        /// one handler sets Cancel to true, ColumnSorted never fires; if no handler touches it,
        /// Cancel keeps whatever the element set.
        /// </summary>
        protected void OnClickingColumnSort(object sender, SiebelListColumnSortCancelEventArgs args)
		{
			FireEvent(mSortingColumnEvent, args);

			if(!args.Cancel)
				FireEventAsynchronously(mColumnSortedEvent, new SiebelListColumnSortEventArgs(args.Column, args.Ascending));
		}

		/// <summary>
		/// Same veto pattern as OnClickingCell, but it drives the link-click pair of events.
		/// </summary>
		protected void OnClickingCellLink(object sender, SiebelListCellCancelEventArgs args)
		{
			FireEvent(mClickingCellLinkEvent, args);
			
			if(!args.Cancel)
				FireEventAsynchronously(mCellLinkClickEvent, new SiebelListCellEventArgs(args.Row, args.Column));
		}

		/// <summary>
		/// Handlers share the element's args object, so the Cancel they set is both read here and
		/// left on the element's args.
		/// </summary>
		protected void OnClickingCell(object sender, SiebelListCellCancelEventArgs args)
		{
			FireEvent(mClickingCellEvent, args);
			
			if(!args.Cancel)
				FireEventAsynchronously(mCellClickEvent, new SiebelListCellEventArgs(args.Row, args.Column));
		}

		/// <summary>
		/// The element's args are cancelable, but no handler sees them here, so nothing in this
		/// class can veto the popup; only Row and Column are copied into the after-event.
		/// </summary>
		protected void OnCellControlDisplayingPopup(object sender, SiebelListCellCancelEventArgs args)
		{
            FireEventAsynchronously(mCellControlPopupDisplayedEvent, new SiebelListCellEventArgs(args.Row, args.Column));
		}

		/// <summary>
		/// Relays the element's losing-focus event as CellControlLostFocus without any cancel
		/// check.
		/// </summary>
		protected void OnCellControlLosingFocus(object sender, SiebelListCellCancelEventArgs args)
		{
            FireEventAsynchronously(mCellControlLostFocusEvent, new SiebelListCellEventArgs(args.Row, args.Column));
		}

		/// <summary>
		/// Relays the element's focusing event as CellControlGotFocus without any cancel check.
		/// </summary>
		protected void OnCellControlFocusing(object sender, SiebelListCellCancelEventArgs args)
		{
		    FireEventAsynchronously(mCellControlGotFocusEvent, new SiebelListCellEventArgs(args.Row, args.Column));
		}

		/// <summary>
		/// Raises BeforePageUp on the element's own CancelEventArgs, then raises AfterPageUp only
		/// if Cancel is still false.
		/// </summary>
		protected void OnBeforePageUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FireEvent(mBeforePageUpEvent, e);

		    if (!e.Cancel)
		        FireEventAsynchronously(mAfterPageUpEvent, EventArgs.Empty);
		}

        /// <summary>
        /// Mirrors OnBeforePageUp for the page-down pair.
        /// </summary>
        protected void OnBeforePageDown(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FireEvent(mBeforePageDownEvent, e);
            
            if (!e.Cancel)
                FireEventAsynchronously(mAfterPageDownEvent, EventArgs.Empty);
        }
        
        /// <summary>
        /// Mirrors OnBeforePageUp for the line-up pair.
        /// </summary>
        protected void OnBeforeLineUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FireEvent(mBeforeLineUpEvent, e);

		    if (!e.Cancel)
		        FireEventAsynchronously(mAfterLineUpEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Mirrors OnBeforePageUp for the line-down pair.
		/// </summary>
		protected void OnBeforeLineDown(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FireEvent(mBeforeLineDownEvent, e);

		    if (!e.Cancel)
		        FireEventAsynchronously(mAfterLineDownEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Raises ActiveRowChanging on the element's args; only if Cancel stays false does it build
		/// a row-only args object for ActiveRowChanged.
		/// </summary>
		protected void OnActiveRowChanging(object sender, SiebelListRowCancelEventArgs args)
		{
			FireEvent(mActiveRowChangingEvent, args);

			if(!args.Cancel)
				FireEventAsynchronously(mActiveRowChangedEvent, new SiebelListRowEventArgs(args.Row));

		}

        /// <summary>
        /// Same before and after pattern as the line and page handlers, for the first-line pair.
        /// </summary>
        protected void OnBeforeFirstLine(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FireEvent(mBeforeFirstLineEvent, e);

            if (!e.Cancel)
                FireEventAsynchronously(mAfterFirstLineEvent, EventArgs.Empty);
        }
        /// <summary>
        /// Same pattern for the last-line pair.
        /// </summary>
        protected void OnBeforeLastLine(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FireEvent(mBeforeLastLineEvent, e);

            if (!e.Cancel)
                FireEventAsynchronously(mAfterLastLineEvent, EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Uses 'as', so it yields null rather than throwing when Element is not an
        /// ISiebelListElement; every public member calls VerifyElement before it dereferences this
        /// property.
        /// </summary>
        [Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public ISiebelListElement SiebelListElement
		{
			get
			{
				return Element as ISiebelListElement;
			}
		}

				/// <summary>
		/// Gets the Number of rows to Display for a dynamic list.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.DisplayRows")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int DisplayRows
		{
			// Passes the element's value straight through; unlike Rows, no check in this class
			// uses it.
			get
			{
				VerifyElement();
				return this.SiebelListElement.DisplayRows;
			}
		}

		/// <summary>
		/// Gets the Number of columns to Display.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.Columns")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Columns
		{
			// Upper bound for every column check in this class; it is read from the element on
			// each call and never cached.
			get
			{
				VerifyElement();
				return this.SiebelListElement.Columns;
			}
		}

		/// <summary>
		/// Gets the Number of visible rows.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.Rows")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Rows
		{
			// Upper bound for every row check in this class; it is read from the element on each
			// call and never cached.
			get
			{
				VerifyElement();
				return this.SiebelListElement.Rows;
			}
		}


		/// <summary>
		/// Gets or sets the current row in the grid.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">When Value is less than or equal to 0</exception>
		/// <exception cref="ArgumentOutOfRangeException">When Value is greater that the number of visible rows</exception>
		[RaltaRix.Design.MemberAlias("Siebel.ActiveRow")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int ActiveRow
		{
			get
			{
				VerifyElement();
				return this.SiebelListElement.ActiveRow;
			}
			// The valid range is 1 to Rows inclusive. For example, with Rows at 10, both 0 and 11
			// throw ArgumentOutOfRangeException, while 10 is passed to the element.
			set
			{
				VerifyElement();
				if (value < 1)
					throw new ArgumentOutOfRangeException("value", "Row cannot be less than or equal to zero.");

				if (value > this.SiebelListElement.Rows)
					throw new ArgumentOutOfRangeException("value", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

				this.SiebelListElement.ActiveRow = value;
			}
		}
		#endregion

		#region Methods

        /// <summary>
        /// Gets the cell value.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
        [RaltaRix.Design.MemberAlias("Siebel.GetCellValue")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string GetCellValue(int row, int column)
		{
			// Checks run in the order row low, row high, column low, column high, so the argument
			// named in the exception follows that order. For example, with Rows 5 and Columns 3, a
			// call with (6, 0) reports row and a call with (2, 4) reports column.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");
			
			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");
			
			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			return this.SiebelListElement.GetCellValue(row, column);
		}

		/// <summary>
		/// Gets the cell edit value.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <returns>
		/// The edit value of the cell.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.GetCellEditValue")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string GetCellEditValue(int row, int column)
		{
			// Same four bounds checks as GetCellValue; only the element call differs, so a change
			// to the valid range must be repeated in every cell method.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");

			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			return this.SiebelListElement.GetCellEditValue(row, column);
		}

		/// <summary>
		/// Gets the heading for the specified column.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>
		/// The column heading.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.GetHeading")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string GetHeading(int column)
		{
			// Only column is checked, against 1 to Columns; no row bound applies.
			VerifyElement();

            if (column < 1)
                throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

            if (column > this.SiebelListElement.Columns)
                throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			return this.SiebelListElement.GetHeading(column);
		}


		/// <summary>
		/// Gets the headings for the columns.
		/// </summary>
		/// <returns>
		/// An array of strings containing the column names for the list.
		/// </returns>
		[RaltaRix.Design.MemberAlias("Siebel.GetHeadings")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string[] GetHeadings()
		{
            // Nothing to validate here; the element's collection is converted to an array for
            // callers.
            VerifyElement();
            // return as array
			string[] items = this.SiebelListElement.GetHeadings().ToArray();
			return items;
		}

		[RaltaRix.Design.MemberAlias("Siebel.GetColumnFromHeading")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public int GetColumnFromHeading(string Heading)
		{
			// Heading goes to the element unchecked, including null or empty, and the result is
			// returned as is; nothing here range-checks it.
			VerifyElement();
			return this.SiebelListElement.GetColumnFromHeading(Heading);
		}


		/// <summary>
		/// Gets an int array containing the selected rows (1 based)
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.GetSelectedRows")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public int[] GetSelectedRows()
		{
			// Converts the element's selection to an array; the remark above says the numbers are
			// 1 based, the same as the cell methods.
			VerifyElement();

			return this.SiebelListElement.GetSelectedRows().ToArray() ;
		}

		/// <summary>
		/// Sets the selected rows (1 based) on the List control based on the supplied index values.
		/// </summary>
		/// <param name="rows">An int array containing the row numbers to select.</param>
		[RaltaRix.Design.MemberAlias("Siebel.SetSelectedRows")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void SetSelectedRows(int[] rows)
		{
			// Wraps the array in a new List<int>, so a null array throws ArgumentNullException
			// from the List constructor. Unlike in the cell methods, the entries are not checked
			// against Rows.
			VerifyElement();

			this.SiebelListElement.SetSelectedRows(new List<int>(rows));
		}

		/// <summary>
		/// Sets the selected rows (1 based) on the List control based on the supplied string of comma-delimited index values.
		/// </summary>
		/// <param name="rows">A string containing comma-delimited row numbers to select - must be numeric values only.</param>
		[RaltaRix.Design.MemberAlias("Siebel.SetSelectedRows")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void SetSelectedRows(string rows)
		{
			// Parses a comma-separated string into row numbers. For example, "2,5,7" selects rows
			// 2, 5 and 7, while null or an empty string throws before any parsing.
			VerifyElement();

			if (string.IsNullOrEmpty(rows))
				throw new ArgumentException("rows cannot be null or empty", "rows");

			List<int> rowList = new List<int>() ;

			// Reused as the out target for every TryParse call; its value is only read after a
			// successful parse.
			int temp = 0 ;
			// Splits on commas only. Int32.TryParse accepts surrounding whitespace and a leading
			// sign, so "1, 3" parses, but an empty piece from "1,,3" or from a trailing comma
			// fails and throws. Parsed numbers are not range-checked.
			foreach (String row in rows.Split(','))
			{
				// The first bad piece rejects the whole call, and because rowList is passed on
				// only after the loop, the element never receives a partial selection.
				if (Int32.TryParse(row, out temp))
					rowList.Add(temp);
				else
					throw new ArgumentException("rows cannot contain non numeric values", "rows");
			}
			
			this.SiebelListElement.SetSelectedRows(rowList);
		}


		/// <summary>
		/// Scrolls the grid up a line.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.LineUp")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void LineUp()
		{
			// Scrolls through the element directly. The public BeforeLineUp and AfterLineUp events
			// are not raised here; they come only when the element raises its own BeforeLineUp,
			// which reaches OnBeforeLineUp.
			VerifyElement();
			this.SiebelListElement.LineUp();
		}

		/// <summary>
		/// Scrolls the grid down a line.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.LineDown")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void LineDown()
		{
			// As with LineUp, the line-down events come only from the element's BeforeLineDown
			// event.
			VerifyElement();
			this.SiebelListElement.LineDown();
		}

		/// <summary>
		/// Scrolls the grid up a page.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.PageUp")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void PageUp()
		{
			// The page-up events come only from the element's BeforePageUp event.
			VerifyElement();
			this.SiebelListElement.PageUp();
		}

		/// <summary>
		/// Scrolls the grid down a page.
		/// </summary>
		[RaltaRix.Design.MemberAlias("Siebel.PageDown")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void PageDown()
		{
			// The page-down events come only from the element's BeforePageDown event.
			VerifyElement();
			this.SiebelListElement.PageDown();
		}

		/// <summary>
		/// Sets the value of the specified cell to the value provided.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="value">The value.</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.SetCellValue")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void SetCellValue(int row, int column, string value)
		{
			// Only row and column are bounded; value is forwarded unchanged, including null.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");


			this.SiebelListElement.SetCellValue(row, column, value);
		}

		/// <summary>
		/// Sets the value of the cell to the values provided.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="value">The value.</param>
		/// <param name="editValue">The edit value.</param>
		/// <param name="isLink">if set to <c>true</c> [is link].</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.SetCellValue")]
		[MemberVisibility(MemberVisibilityLevel.FrameworkOnly)]
		[Obsolete]
		public void SetCellValue(int row, int column, string value, string editValue, bool isLink)
		{
		    // editValue and isLink are ignored. All validation, including VerifyElement, happens
		    // in the three-argument overload.
		    this.SetCellValue(row, column, value);
		}

		/// <summary>
		/// Clicks the cell.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.CellPerformClick")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void CellPerformClick(int row, int column)
		{
			// Does not raise ClickingCell or CellClick itself; those come only from the element's
			// ClickingCell event through OnClickingCell.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			this.SiebelListElement.CellPerformClick(row, column);
		}

		/// <summary>
		/// Clicks the cell link.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>

		[RaltaRix.Design.MemberAlias("Siebel.CellLinkPerformClick")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void CellLinkPerformClick(int row, int column)
		{
			// The link-click events come only from the element's ClickingCellLink event, not from
			// this call.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			this.SiebelListElement.CellLinkPerformClick(row, column);
		}

		/// <summary>
		/// Click an icon on a row that toggles the expanded state of the row.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.CellExpandCollapseRow")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		[Description("Clicks the icon within a cell that causes the row to toggle expanding/collapsing.")]
		
		public void CellExpandCollapseRow(int row, int column)
		{
			// Same bounds checks as the other cell methods; the column identifies which cell holds
			// the toggle icon.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			this.SiebelListElement.CellExpandCollapseRow(row, column);

		}

        /// <summary>
        /// Displays a popup control for the cell.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
        [RaltaRix.Design.MemberAlias("Siebel.CellShowPopup")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void CellShowPopup(int row, int column)
		{
			// Any CellControlPopupDisplayed event comes from the element's
			// CellControlDisplayingPopup event, not from this call.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");
			
			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			this.SiebelListElement.CellShowPopup(row, column);
		}


		/// <summary>
		/// Sets the active cell.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Row cannot be greater than the number of visible rows.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be less than or equal to zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Column cannot be greater than the number of available columns.</exception>
		[RaltaRix.Design.MemberAlias("Siebel.SetActiveCell")]
		[TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public void SetActiveCell(int row, int column)
		{
			// Same bounds checks as the other cell methods; the row must be visible, as it must
			// for ActiveRow.
			VerifyElement();
			if (row < 1)
				throw new System.ArgumentOutOfRangeException("row", "Row cannot be less than or equal to zero.");

			if (row > this.SiebelListElement.Rows)
				throw new System.ArgumentOutOfRangeException("row", "Only visible rows are accessible. Use the LineDown, LineUp, PageDown or PageUp methods to scroll the grid.");

			if (column < 1)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be less than or equal to zero.");

			if (column > this.SiebelListElement.Columns)
				throw new System.ArgumentOutOfRangeException("column", "Column cannot be greater than the number of available columns.");

			this.SiebelListElement.SetActiveCell(row, column);
		}


		#endregion

		#region Attach/Detach
		/// <summary>
		/// Limits targets to ISiebelListElement, the same type the SiebelListElement property casts
		/// to.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(ISiebelListElement);
		}

		/// <summary>
		/// Subscriptions are made after base.AttachTarget and go through SiebelListElement, which
		/// casts Element. Every handler added here must also be removed in DetachTarget, or the
		/// element keeps a reference to this control.
		/// </summary>
		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);

			this.SiebelListElement.ActiveRowChanging += new SiebelListRowCancelEventHandler(OnActiveRowChanging);
            this.SiebelListElement.BeforeLineDown += new System.ComponentModel.CancelEventHandler(OnBeforeLineDown);
			this.SiebelListElement.BeforeLineUp += new System.ComponentModel.CancelEventHandler(OnBeforeLineUp);
			this.SiebelListElement.BeforePageDown += new System.ComponentModel.CancelEventHandler(OnBeforePageDown);
			this.SiebelListElement.BeforePageUp += new System.ComponentModel.CancelEventHandler(OnBeforePageUp);
			this.SiebelListElement.CellControlFocusing += new SiebelListCellCancelEventHandler(OnCellControlFocusing);
			this.SiebelListElement.CellControlLosingFocus += new SiebelListCellCancelEventHandler(OnCellControlLosingFocus);
			this.SiebelListElement.CellControlDisplayingPopup += new SiebelListCellCancelEventHandler(OnCellControlDisplayingPopup);
			this.SiebelListElement.ClickingCell += new SiebelListCellCancelEventHandler(OnClickingCell);
			this.SiebelListElement.ClickingCellLink += new SiebelListCellCancelEventHandler(OnClickingCellLink);
			this.SiebelListElement.SortingColumn += new SiebelListColumnSortCancelEventHandler(OnClickingColumnSort);

            this.SiebelListElement.BeforeFirstLine += new System.ComponentModel.CancelEventHandler(OnBeforeFirstLine);
            this.SiebelListElement.BeforeLastLine += new System.ComponentModel.CancelEventHandler(OnBeforeLastLine);

            // The object-window event is optional and is only wired when the element also
            // implements this interface.
            if (Element is ISiebelListObjectWindowElement)
            {
                ISiebelListObjectWindowElement windowElement = Element as ISiebelListObjectWindowElement;
                windowElement.ObjectWindowFoundList += new EventHandler(OnObjectWindowFoundList);
            }
		}

		/// <summary>
		/// Removing a newly created delegate works because delegates compare equal by target and
		/// method. The removals mirror AttachTarget one for one, including the optional
		/// object-window subscription.
		/// </summary>
		protected override void DetachTarget()
		{
			this.SiebelListElement.ActiveRowChanging -= new SiebelListRowCancelEventHandler(OnActiveRowChanging);
            this.SiebelListElement.BeforeLineDown -= new System.ComponentModel.CancelEventHandler(OnBeforeLineDown);
			this.SiebelListElement.BeforeLineUp -= new System.ComponentModel.CancelEventHandler(OnBeforeLineUp);
			this.SiebelListElement.BeforePageDown -= new System.ComponentModel.CancelEventHandler(OnBeforePageDown);
			this.SiebelListElement.BeforePageUp -= new System.ComponentModel.CancelEventHandler(OnBeforePageUp);
			this.SiebelListElement.CellControlFocusing -= new SiebelListCellCancelEventHandler(OnCellControlFocusing);
			this.SiebelListElement.CellControlLosingFocus -= new SiebelListCellCancelEventHandler(OnCellControlLosingFocus);
			this.SiebelListElement.CellControlDisplayingPopup -= new SiebelListCellCancelEventHandler(OnCellControlDisplayingPopup);
			this.SiebelListElement.ClickingCell -= new SiebelListCellCancelEventHandler(OnClickingCell);
			this.SiebelListElement.ClickingCellLink -= new SiebelListCellCancelEventHandler(OnClickingCellLink);
			this.SiebelListElement.SortingColumn -= new SiebelListColumnSortCancelEventHandler(OnClickingColumnSort);
            this.SiebelListElement.BeforeFirstLine -= new System.ComponentModel.CancelEventHandler(OnBeforeFirstLine);
            this.SiebelListElement.BeforeLastLine -= new System.ComponentModel.CancelEventHandler(OnBeforeLastLine);

            if (Element is ISiebelListObjectWindowElement)
            {
                ISiebelListObjectWindowElement windowElement = Element as ISiebelListObjectWindowElement;
                windowElement.ObjectWindowFoundList -= new EventHandler(OnObjectWindowFoundList);
            }

			// base.DetachTarget runs last, so SiebelListElement can still be reached while the
			// handlers are removed above.
			base.DetachTarget();
		}
		#endregion
	}
}
