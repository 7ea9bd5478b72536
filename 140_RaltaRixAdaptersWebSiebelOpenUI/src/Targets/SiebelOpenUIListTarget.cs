/*
 * Exposes a Siebel Open UI list applet as a target. Every property and method forwards to the
 * IVirtualSiebelList chosen at initialization and passes the shared mObjectUri by reference.
 * Nothing is cached, so each read goes back to the interface. Cancelable list events are hooked
 * lazily: the first public subscription attaches the matching interface event once and records its
 * key in SubscribedEvents, and the last removal detaches it. When the interface raises one of
 * these events, a private handler builds cancel arguments, runs the subscribers through FireEvent
 * and returns args.Cancel as its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using RaltaRix.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Web.SiebelOpenUI.Controls;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Targets
{
    /// <summary>
    /// The designer is named by an assembly-qualified type string, with ITargetDesigner as the
    /// designer base type, so this attribute holds no compile-time type reference to it.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.SiebelOpenUI.Design.SiebelOpenUIListDesigner,RaltaRix.Adapters.Web.SiebelOpenUI.Design", typeof(ITargetDesigner))]
    public class SiebelOpenUIListTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelList>
    {
        #region Methods

        /// <summary>
        /// Releases focus from the list box target.
        /// </summary>
        public override void RemoveFocus()
        {
            // The virtual list releases focus first, and only then does the base target run its
            // own release.
            mVirtualInterface.RemoveFocus(ref mObjectUri);
            base.RemoveFocus();
        }

        /// <summary>
        /// Both the getter and the setter go straight to the interface with no range check here, so
        /// the interface alone decides how an out-of-range row is treated.
        /// </summary>
        public int ActiveRow
        {
            // mObjectUri is passed by ref, so the interface may replace it, and any new value
            // stays in the field for every later call.
            get { return mVirtualInterface.GetActiveRow(ref mObjectUri); }
            set { mVirtualInterface.SetActiveRow(ref mObjectUri, value); }
        }
        /// <summary>
        /// Gets the count of number of rows displayed. 
        /// </summary>
        public int DisplayRows
        {
            // The number of rows currently shown, as opposed to Rows, which the interface reports
            // as the total.
            get { return mVirtualInterface.GetDisplayRows(ref mObjectUri); }
        }

        /// <summary>
        /// Gets the applet name to which the target corresponds.
        /// </summary>
        public string AppletName
        {
            get { return mVirtualInterface.GetAppletName(ref mObjectUri); }
        }

        /// <summary>
        /// Gets the total number of rows the list has.
        /// </summary>
        public int Rows
        {
            // Rows and Columns are read live on every access; a loop that tests them in its
            // condition makes one interface call per iteration, as GetHeadings does.
            get { return mVirtualInterface.GetRows(ref mObjectUri); }
        }

        /// <summary>
        /// Gets the total number of columns the list has.
        /// </summary>
        public int Columns
        {
            get { return mVirtualInterface.GetColumns(ref mObjectUri); }
        }


        /// <summary>
        /// Gets the cell value at the specified row and column index.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns>string</returns>
        public string GetCellValue(int row, int column)
        {
            // Row and column are passed exactly as given; any bounds handling and the index base
            // are up to the interface.
            return mVirtualInterface.GetCellValue(ref mObjectUri, row, column);

        }

        ///<summary>
        ///Get the edit value displayed in a (row, column) cell in an OpenUI list.
        ///</summary>
        public string GetCellEditValue(int row, int column)
        {
            // Same addressing as GetCellValue; which text comes back in each case is decided by
            // the interface.
            return mVirtualInterface.GetCellEditValue(ref mObjectUri, row, column);

        }

        /// <summary>
        /// Get the heading of the column.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetHeading(int column)
        {
            // GetHeadings calls this with indices 1 through Columns.
            return mVirtualInterface.GetHeading(ref mObjectUri, column);
        }

        /// <summary>
        /// Get the column index from heading.
        /// </summary>
        /// <param name="heading"></param>
        /// <returns></returns>
        public int GetColumnFromHeading(string heading)
        {
            // The reverse of GetHeading; the interface's result is returned unchanged, including
            // whatever it reports for a heading it does not find.
            return mVirtualInterface.GetColumnFromHeading(ref mObjectUri, heading);
        }

        /// <summary>
        /// Gets the selected rows, read from a comma separated list of row numbers.
        /// </summary>
        /// <returns></returns>
        public List<int> GetSelectedRows()
        {
            // Builds the result in the order the interface lists rows, and duplicates are kept;
            // for example "3,7,,12" gives [3, 7, 12] and an empty string gives an empty list.
            List<int> rows = new List<int>();
            string sRows = mVirtualInterface.GetSelectedRows(ref mObjectUri);
            // RemoveEmptyEntries drops the gaps left by doubled, leading or trailing commas, so
            // they never reach int.Parse.
            string[] listRows = sRows.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string strRow in listRows)
            {
                try
                {
                   // int.Parse with its default style accepts surrounding whitespace and a leading
                   // sign, so "1, 2" parses to 1 and 2; letters, decimals or values outside the
                   // int range throw.
                   rows.Add(int.Parse(strRow));
                }
                catch (Exception ex)
                {
                    // The first bad entry ends the whole call: no partial list is returned, and
                    // the message names the offending text.
                    string err = "SiebelOpenUIListTarget.GetSelectedRows : Error while getting selected rows: " + strRow + " is not a valid row number.";
                    Diagnostic.TraceError(TraceCategory.WEB, err);
                    Diagnostic.PublishException(ex);
                    // The original exception is published above, and the exception thrown here
                    // carries only the message.
                    throw new Exception(err);
                }
            }
            return rows;
        }

        /// <summary>
        /// Set the rows to be selected.
        /// </summary>
        /// <param name="rows"></param>
        public void SetSelectedRows(string rows)
        {
            // The string is forwarded as given; unlike GetSelectedRows, nothing here parses or
            // validates it.
            mVirtualInterface.SetSelectedRows(ref mObjectUri, rows);
        }

        /// <summary>
        /// Scrolls the list one row up.
        /// </summary>
        public void LineUp()
        {
            // The four scrolling calls forward directly and return nothing; how far the list moves
            // and whether it can move at all is decided by the interface.
            mVirtualInterface.LineUp(ref mObjectUri);
        }

        /// <summary>
        /// Scrolls the list one row down.
        /// </summary>
        public void LineDown()
        {
            mVirtualInterface.LineDown(ref mObjectUri);
        }

        /// <summary>
        /// Scrolls the list one page up.
        /// </summary>
        public void PageUp()
        {
            mVirtualInterface.PageUp(ref mObjectUri);
        }

        /// <summary>
        /// Scrolls the list one page down.
        /// </summary>
        public void PageDown()
        {
            mVirtualInterface.PageDown(ref mObjectUri);
        }

        /// <summary>
        /// Sets the Active cell within the list.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void SetActiveCell(int row, int column)
        {
            // CellShowPopup also calls this, so changes here affect popups as well.
            mVirtualInterface.SetActiveCell(ref mObjectUri, row, column);
        }

        /// <summary>
        /// Clicks the cell.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void CellPerformClick(int row, int column)
        {
            // A plain cell click; CellLinkPerformClick below targets the link inside a cell
            // instead.
            mVirtualInterface.CellPerformClick(ref mObjectUri, row, column);
        }

        /// <summary>
        /// Clicks the cell link
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void CellLinkPerformClick(int row, int column)
        {
            mVirtualInterface.CellLinkPerformClick(ref mObjectUri, row, column);
        }

        /// <summary>
        /// Expand or collapse 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void CellExpandCollapseRow(int row, int column)
        {
            // A column is passed along with the row, so the interface receives the full cell
            // address even though the action names a row.
            mVirtualInterface.CellExpandCollapseRow(ref mObjectUri, row, column);
        }

        /// <summary>
        /// Show popup for the cell control
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void CellShowPopup(int row, int column)
        {
            // The cell is made active first, and the popup request follows; the interface always
            // receives the two calls in this order.
            SetActiveCell(row, column);
            mVirtualInterface.CellShowPopup(ref mObjectUri, row, column);
        }

        /// <summary>
        /// Sets the cell value.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        public void SetCellValue(int row, int column, string value)
        {
            // The value goes to the interface as given; no read-back happens here, so GetCellValue
            // is the way to confirm the result.
            mVirtualInterface.SetCellValue(ref mObjectUri, row, column, value);
        }

        /// <summary>
        /// Gets all the header strings.
        /// </summary>
        /// <returns></returns>
        public List<string> GetHeadings()
        {
            // Collects headings for columns 1 through Columns: with Columns = 3 this calls
            // GetHeading(1), GetHeading(2) and GetHeading(3) and returns them in that order.
            List<string> headings = new List<string>();

            // Columns is re-read on each loop test, so one call costs Columns + 1 reads of the
            // count plus one GetHeading per column.
            for (int i = 1; i < Columns + 1; i++)
            {
                headings.Add(GetHeading(i));
            }

            return headings;
        }

        public override System.Collections.ICollection GetTargets(IControl control)
        {
            // A fresh empty array, so the list reports no child targets for any control.
            return new ITarget[] { } ;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Each private handler here is attached to the interface by the add accessor of the
        /// matching public event. It wraps the callback's arguments, runs the subscribers through
        /// FireEvent and returns args.Cancel. For example, sorting column 2 ascending builds args
        /// (2, true); if no subscriber sets Cancel, false goes back to the interface.
        /// </summary>
        bool SortingColumnEventHandler(int col, bool ascending)
        {
            SiebelListColumnSortCancelEventArgs args = new SiebelListColumnSortCancelEventArgs(col, ascending);
         
            FireEvent(SortingColumnEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// The row passed by the interface is forwarded unchanged inside
        /// SiebelListRowCancelEventArgs.
        /// </summary>
        bool ActiveRowChangingEventHandler(int row)
        {
            SiebelListRowCancelEventArgs args = new SiebelListRowCancelEventArgs(row);
         
            FireEvent(ActiveRowChangingEvent, args);
            return args.Cancel;
        }


        /// <summary>
        /// The cell events share SiebelListCellCancelEventArgs, so subscribers get the row and
        /// column exactly as the interface reported them.
        /// </summary>
        bool ClickingCellEventHandler(int row, int col)
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs(row, col);
            FireEvent(ClickingCellEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Raised through CellControlFocusing; the returned Cancel is the only result the interface
        /// receives.
        /// </summary>
        bool CellControlFocusingEventHandler(int row, int col)
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs(row, col);  
            FireEvent(CellControlFocusingEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Raised through CellControlDisplayingPopup, the same way as the other cell events.
        /// </summary>
        bool CellControlDisplayingPopupEventHandler(int row, int col)
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs(row, col);        
            FireEvent(CellControlDisplayingPopupEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Raised through CellControlLosingFocus; a subscriber that sets Cancel makes this return
        /// true.
        /// </summary>
        bool CellControlLosingFocusEventHandler(int row, int col)
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs(row, col);
          
            FireEvent(CellControlLosingFocusEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// The before-scroll callbacks carry no data, so a plain CancelEventArgs is enough; its
        /// Cancel starts false.
        /// </summary>
        bool BeforePageDownEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
          
            FireEvent(BeforePageDownEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Same pattern as BeforePageDownEventHandler, keyed by BeforePageUpEvent.
        /// </summary>
        bool BeforePageUpEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
         
            FireEvent(BeforePageUpEvent, args);
            return args.Cancel;
        }

        bool BeforeLineUpEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
          
            FireEvent(BeforeLineUpEvent, args);
            return args.Cancel;
        }

        bool BeforeLineDownEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
        
            FireEvent(BeforeLineDownEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Mirrors ClickingCellEventHandler but fires under ClickingCellLinkEvent, so cell and link
        /// subscribers stay separate.
        /// </summary>
        bool ClickingCellLinkEventHandler(int row, int col)
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs(row, col);
         
            FireEvent(ClickingCellLinkEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// BeforeFirstLine and BeforeLastLine follow the same no-data cancel pattern as the
        /// scrolling handlers.
        /// </summary>
        bool BeforeFirstLineEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();

            FireEvent(BeforeFirstLineEvent, args);
            return args.Cancel;
        }

        bool BeforeLastLineEventHandler()
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
            FireEvent(BeforeLastLineEvent, args);
            return args.Cancel;
        }
        #endregion


        #region Events
        /// <summary>
        /// Each key is a distinct object whose identity names one event across AddEventHandler,
        /// FireEvent and SubscribedEvents; being static, every list target shares the same keys.
        /// </summary>
        protected static readonly object SortingColumnEvent = new object();
        protected static readonly object ActiveRowChangingEvent = new object();
        protected static readonly object ClickingCellEvent = new object();
        protected static readonly object ClickingCellLinkEvent = new object();
        protected static readonly object CellControlFocusingEvent = new object();
        protected static readonly object CellControlLosingFocusEvent = new object();
        protected static readonly object CellControlDisplayingPopupEvent = new object();
        protected static readonly object BeforeLineUpEvent = new object();
        protected static readonly object BeforeLineDownEvent = new object();
        protected static readonly object BeforePageUpEvent = new object();
        protected static readonly object BeforePageDownEvent = new object();
        protected static readonly object BeforeFirstLineEvent = new object();
        protected static readonly object BeforeLastLineEvent = new object();


        /// <summary>
        /// The add and remove accessors store public subscribers under the event key and keep
        /// exactly one interface hook for as long as at least one subscriber remains.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListColumnSortCancelEventHandler SortingColumn
        {
            add
            {
                // The subscriber is always stored, even when the interface hook already exists, so
                // later subscribers are fired too.
                AddEventHandler(SortingColumnEvent, value);
                // SubscribedEvents guards against attaching the interface callback twice, which
                // would fire every subscriber twice per interface event.
                if (!SubscribedEvents.Contains(SortingColumnEvent))
                {
                    mVirtualInterface.SortingColumn += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(SortingColumnEventHandler);
                    SubscribedEvents.Add(SortingColumnEvent);
                }
            }
            remove
            {
                // The interface hook is removed only when no subscribers remain and the hook was
                // actually made.
                RemoveEventHandler(SortingColumnEvent, value);
                if (!IsEventHandlerRegister(SortingColumnEvent) && SubscribedEvents.Contains(SortingColumnEvent))
                {
                    // While the browser is being destroyed, detaching from the interface is
                    // skipped, but the key is still cleared, so a later subscription would attach
                    // again.
                    if (!Browser.IsDestroying)
                    {
                        // A new delegate instance still removes the earlier one, because delegate
                        // equality compares the target object and the method.
                        mVirtualInterface.SortingColumn -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(SortingColumnEventHandler);
                    }
                    SubscribedEvents.Remove(SortingColumnEvent);
                }
            }

        }

        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListRowCancelEventHandler ActiveRowChanging
        {
            add
            {
                AddEventHandler(ActiveRowChangingEvent, value);
                if (!SubscribedEvents.Contains(ActiveRowChangingEvent))
                {
                    mVirtualInterface.ActiveRowChanging += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(ActiveRowChangingEventHandler);
                    SubscribedEvents.Add(ActiveRowChangingEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ActiveRowChangingEvent, value);
                if (!IsEventHandlerRegister(ActiveRowChangingEvent) && SubscribedEvents.Contains(ActiveRowChangingEvent))
                {
                    // `== false` is the same test as `!Browser.IsDestroying` in the other
                    // accessors.
                    if (Browser.IsDestroying == false)
                    {
                        mVirtualInterface.ActiveRowChanging -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(ActiveRowChangingEventHandler);
                    }
                    SubscribedEvents.Remove(ActiveRowChangingEvent);
                }
            }

        }

        /// <summary>
        /// ClickingCell and the cell events below differ only in their key, interface event and
        /// private handler.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListCellCancelEventHandler ClickingCell
        {
            add
            {
                AddEventHandler(ClickingCellEvent, value);
                if (!SubscribedEvents.Contains(ClickingCellEvent))
                {
                    mVirtualInterface.ClickingCell += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(ClickingCellEventHandler);
                    SubscribedEvents.Add(ClickingCellEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ClickingCellEvent, value);
                if (!IsEventHandlerRegister(ClickingCellEvent) && SubscribedEvents.Contains(ClickingCellEvent))
                {
                    if (!Browser.IsDestroying)
                    {
                        mVirtualInterface.ClickingCell -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(ClickingCellEventHandler);
                    }
                    SubscribedEvents.Remove(ClickingCellEvent);
                }
            }

        }

        /// <summary>
        /// Tracked under its own key, so clicking links and clicking cells can be subscribed to
        /// independently.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListCellCancelEventHandler ClickingCellLink
        {
            add
            {
                AddEventHandler(ClickingCellLinkEvent, value);
                if (!SubscribedEvents.Contains(ClickingCellLinkEvent))
                {
                    mVirtualInterface.ClickingCellLink += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(ClickingCellLinkEventHandler);
                    SubscribedEvents.Add(ClickingCellLinkEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ClickingCellLinkEvent, value);
                if (!IsEventHandlerRegister(ClickingCellLinkEvent) && SubscribedEvents.Contains(ClickingCellLinkEvent))
                {
                    if (!Browser.IsDestroying)
                    {
                        mVirtualInterface.ClickingCellLink -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(ClickingCellLinkEventHandler);
                    }
                    SubscribedEvents.Remove(ClickingCellLinkEvent);
                }
            }

        }

        /// <summary>
        /// Same add and remove pattern, bridging the interface's CellControlFocusing callback.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListCellCancelEventHandler CellControlFocusing
        {
            add
            {
                AddEventHandler(CellControlFocusingEvent, value);
                if (!SubscribedEvents.Contains(CellControlFocusingEvent))
                {
                    mVirtualInterface.CellControlFocusing += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlFocusingEventHandler);
                    SubscribedEvents.Add(CellControlFocusingEvent);
                }
            }
            remove
            {
                RemoveEventHandler(CellControlFocusingEvent, value);
                if (!IsEventHandlerRegister(CellControlFocusingEvent) && SubscribedEvents.Contains(CellControlFocusingEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.CellControlFocusing -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlFocusingEventHandler);
                    }
                    SubscribedEvents.Remove(CellControlFocusingEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, bridging CellControlLosingFocus.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListCellCancelEventHandler CellControlLosingFocus
        {
            add
            {
                AddEventHandler(CellControlLosingFocusEvent, value);
                if (!SubscribedEvents.Contains(CellControlLosingFocusEvent))
                {
                    mVirtualInterface.CellControlLosingFocus += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlLosingFocusEventHandler);
                    SubscribedEvents.Add(CellControlLosingFocusEvent);
                }
            }
            remove
            {
                RemoveEventHandler(CellControlLosingFocusEvent, value);
                if (!IsEventHandlerRegister(CellControlLosingFocusEvent) && SubscribedEvents.Contains(CellControlLosingFocusEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.CellControlLosingFocus -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlLosingFocusEventHandler);
                    }
                    SubscribedEvents.Remove(CellControlLosingFocusEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, bridging CellControlDisplayingPopup.
        /// </summary>
        public event RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelListCellCancelEventHandler CellControlDisplayingPopup
        {
            add
            {
                AddEventHandler(CellControlDisplayingPopupEvent, value);
                if (!SubscribedEvents.Contains(CellControlDisplayingPopupEvent))
                {
                    mVirtualInterface.CellControlDisplayingPopup += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlDisplayingPopupEventHandler);
                    SubscribedEvents.Add(CellControlDisplayingPopupEvent);
                }
            }
            remove
            {
                RemoveEventHandler(CellControlDisplayingPopupEvent, value);
                if (!IsEventHandlerRegister(CellControlDisplayingPopupEvent) && SubscribedEvents.Contains(CellControlDisplayingPopupEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.CellControlDisplayingPopup -= new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(CellControlDisplayingPopupEventHandler);
                    }
                    SubscribedEvents.Remove(CellControlDisplayingPopupEvent);
                }
            }

        }

        /// <summary>
        /// Public subscribers use the standard CancelEventHandler, while the interface side uses a
        /// VirtualEventDelegate with no arguments whose bool result is the Cancel flag.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLineUp
        {
            add
            {
                AddEventHandler(BeforeLineUpEvent, value);
                if (!SubscribedEvents.Contains(BeforeLineUpEvent))
                {
                    mVirtualInterface.BeforeLineUp += new VirtualEventDelegate(BeforeLineUpEventHandler);
                    SubscribedEvents.Add(BeforeLineUpEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforeLineUpEvent, value);
                if (!IsEventHandlerRegister(BeforeLineUpEvent) && SubscribedEvents.Contains(BeforeLineUpEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.BeforeLineUp -= new VirtualEventDelegate(BeforeLineUpEventHandler);
                    }
                    SubscribedEvents.Remove(BeforeLineUpEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, keyed by BeforeLineDownEvent.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLineDown
        {
            add
            {
                AddEventHandler(BeforeLineDownEvent, value);
                if (!SubscribedEvents.Contains(BeforeLineDownEvent))
                {
                    mVirtualInterface.BeforeLineDown += new VirtualEventDelegate(BeforeLineDownEventHandler);
                    SubscribedEvents.Add(BeforeLineDownEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforeLineDownEvent, value);
                if (!IsEventHandlerRegister(BeforeLineDownEvent) && SubscribedEvents.Contains(BeforeLineDownEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.BeforeLineDown -= new VirtualEventDelegate(BeforeLineDownEventHandler);
                    }
                    SubscribedEvents.Remove(BeforeLineDownEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, keyed by BeforePageUpEvent.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforePageUp
        {
            add
            {
                AddEventHandler(BeforePageUpEvent, value);
                if (!SubscribedEvents.Contains(BeforePageUpEvent))
                {
                    mVirtualInterface.BeforePageUp += new VirtualEventDelegate(BeforePageUpEventHandler);
                    SubscribedEvents.Add(BeforePageUpEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforePageUpEvent, value);
                if (!IsEventHandlerRegister(BeforePageUpEvent) && SubscribedEvents.Contains(BeforePageUpEvent))
                {
                    if (!Browser.IsDestroying)
                    {
                        mVirtualInterface.BeforePageUp -= new VirtualEventDelegate(BeforePageUpEventHandler);
                    }
                    SubscribedEvents.Remove(BeforePageUpEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, keyed by BeforePageDownEvent.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforePageDown
        {
            add
            {
                AddEventHandler(BeforePageDownEvent, value);
                if (!SubscribedEvents.Contains(BeforePageDownEvent))
                {
                    mVirtualInterface.BeforePageDown += new VirtualEventDelegate(BeforePageDownEventHandler);
                    SubscribedEvents.Add(BeforePageDownEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforePageDownEvent, value);
                if (!IsEventHandlerRegister(BeforePageDownEvent) && SubscribedEvents.Contains(BeforePageDownEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.BeforePageDown -= new VirtualEventDelegate(BeforePageDownEventHandler);
                    }
                    SubscribedEvents.Remove(BeforePageDownEvent);
                }
            }

        }

        /// <summary>
        /// Same pattern, keyed by BeforeFirstLineEvent.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeFirstLine
        {
            add
            {
                AddEventHandler(BeforeFirstLineEvent, value);
                if (!SubscribedEvents.Contains(BeforeFirstLineEvent))
                {
                    mVirtualInterface.BeforeFirstLine += new VirtualEventDelegate(BeforeFirstLineEventHandler);
                    SubscribedEvents.Add(BeforeFirstLineEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforeFirstLineEvent, value);
                if (!IsEventHandlerRegister(BeforeFirstLineEvent) && SubscribedEvents.Contains(BeforeFirstLineEvent))
                {
                    if (!Browser.IsDestroying)
                    {
                        mVirtualInterface.BeforeFirstLine -= new VirtualEventDelegate(BeforeFirstLineEventHandler);
                    }
                    SubscribedEvents.Remove(BeforeFirstLineEvent);
                }

            }

        }

        /// <summary>
        /// The last cancelable event, following the same one-hook-per-key rule as all the others.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLastLine
        {
            add
            {
                AddEventHandler(BeforeLastLineEvent, value);
                if (!SubscribedEvents.Contains(BeforeLastLineEvent))
                {
                    mVirtualInterface.BeforeLastLine += new VirtualEventDelegate(BeforeLastLineEventHandler);
                    SubscribedEvents.Add(BeforeLastLineEvent);
                }
            }
            remove
            {
                RemoveEventHandler(BeforeLastLineEvent, value);
                if (!IsEventHandlerRegister(BeforeLastLineEvent) && SubscribedEvents.Contains(BeforeLastLineEvent))
                {
                    if (!Browser.IsDestroying)
                    {

                        mVirtualInterface.BeforeLastLine -= new VirtualEventDelegate(BeforeLastLineEventHandler);
                    }
                    SubscribedEvents.Remove(BeforeLastLineEvent);
                }
            }

        }

        #endregion
    }
}
