/*
 * Grid target over a remote list box that supports cell access, selection, click events and
 * per-cell check boxes. InitializeVirtual must run first: it sets the object id and creates two
 * proxies on the same URI, one IVirtualGrid and one IVirtualGridCellCheckBox. The cell, row,
 * column and selection members forward to the grid proxy. GetChecked and SetChecked use the
 * check-box proxy. Each grid event is hooked on the proxy once, on its first handler, and tracked
 * in SubscribedEvents. It is unhooked after its last handler is removed. Proxy callbacks are
 * re-raised locally as GridEventArgs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Facets.Targets
{
    [Designer("RaltaRix.Adapters.Facets.Design.UserdefListboxDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class UserdefListboxTarget : VirtualControlContainer, IGridTarget, IGridCellCheckBoxTarget
    {
        protected ObjectUri mObjectId;
        protected List<ITarget> mTargets = new List<ITarget>();
        private readonly List<object> mSubscribedEvents = new List<object>();
        private IVirtualGrid mVirtualGrid;
        private IVirtualGridCellCheckBox mGridCellCheckBoxTarget;

        [MemberVisibility(MemberVisibilityLevel.FacetsSystem)]
        public void InitializeVirtual()
        {
            // Must run before any grid member, because all of them pass this id by ref.
            mObjectId = new ObjectUri(mUri.ObjectId);
            // The last argument is true only when child controls support no generic events.
            mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);
            if (mVirtualGrid == null)
            {
                // A null proxy aborts initialization, so the grid members never see a null proxy
                // after a successful call.
                throw new Exception("Virtual grid interface not implemented by broker");
            }

            // The second proxy is created on the same URI and options, and exposes the check-box
            // operations of the same grid object.
            mGridCellCheckBoxTarget = RaltaRixIPCProxy.CreateProxy<IVirtualGridCellCheckBox>(mUri, mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);
            if (mGridCellCheckBoxTarget == null)
            {
                // Because of this throw, GetChecked and SetChecked take their null branch only if
                // InitializeVirtual has not run.
                throw new Exception("IVirtualGridCellCheckBox interface not implemented by broker");
            }
        }

        [Description("Gets the count of columns in the grid.")]
        public int ColumnCount
        {
            // Each read is a proxy round trip, so the count is not cached.
            get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
        }

        [Description("Gets the count of rows in the grid.")]
        public int RowCount
        {
            get { return mVirtualGrid.GetRowCount(ref mObjectId); }
        }

        /// <summary>
        /// Row and column are passed to the proxy unchanged, with no range checks here.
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

        /// <summary>
        /// The lookup by header text is done entirely by the proxy.
        /// </summary>
        public int GetColumnIndexByHeader(string header)
        {
            return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
        }

        public string GetColumnHeader(int column)
        {
            return mVirtualGrid.GetColumnHeader(ref mObjectId,column);
        }

        public void SelectCell(int row, int column)
        {
            mVirtualGrid.SelectCell(ref mObjectId, row, column);
        }

        public void SelectRow(int row, bool value)
        {
            // The bool is forwarded as given together with the row.
            mVirtualGrid.SelectRow(ref mObjectId, row, value);
        }

        public void SelectColumn(int column, bool value)
        {
            mVirtualGrid.SelectColumn(ref mObjectId, column, value);
        }

        [Description("Gets the column index that the currently selected cell is in.")]
        public int SelectedColumn
        {
            get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); }
        }

        [Description("Gets the row index that the currently selected cell is in.")]
        public int SelectedRow
        {
            get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
        }

        /// <summary>
        /// The value is sent as a string.
        /// </summary>
        public void SetCellValue(int row, int column, string value)
        {
            mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
        }

        protected static readonly object GridCellClickedEvent = new object();

        [Description("Occurs when a cell in the grid is clicked.")]
        public event GridTargetEventHandler GridCellClicked
        {
            add
            {
                AddEventHandler(GridCellClickedEvent, value);
                // The proxy event is hooked only for the first local handler, and SubscribedEvents
                // prevents duplicate proxy subscriptions.
                if (!(SubscribedEvents.Contains(GridCellClickedEvent)))
                {
                    mVirtualGrid.GridCellClicked += GridCellClickedEventHandler;
                    SubscribedEvents.Add(GridCellClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(GridCellClickedEvent, value);
                // The proxy is unhooked only when no local handler remains and a subscription is
                // recorded, so the add and remove calls stay balanced.
                if (!IsEventHandlerRegister(GridCellClickedEvent) && SubscribedEvents.Contains(GridCellClickedEvent))
                {
                    mVirtualGrid.GridCellClicked -= GridCellClickedEventHandler;
                    SubscribedEvents.Remove(GridCellClickedEvent);
                }
            }
        }

        protected static readonly object GridCellDoubleClickedEvent = new object();

        [Description("Occurs when a cell in the grid is double-clicked.")]
        public event GridTargetEventHandler GridCellDoubleClicked
        {
            add
            {
                AddEventHandler(GridCellDoubleClickedEvent, value);
                // Same single-subscription rule as GridCellClicked.
                if (!(SubscribedEvents.Contains(GridCellDoubleClickedEvent)))
                {
                    mVirtualGrid.GridCellDoubleClicked += GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Add(GridCellDoubleClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(GridCellDoubleClickedEvent, value);
                // Unhooks the proxy after the last double-click handler is removed.
                if (!IsEventHandlerRegister(GridCellDoubleClickedEvent) && SubscribedEvents.Contains(GridCellDoubleClickedEvent))
                {
                    mVirtualGrid.GridCellDoubleClicked -= GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Remove(GridCellDoubleClickedEvent);
                }
            }
        }

        protected static readonly object GridCellSelectedEvent = new object();

        [Description("Occurs when a cell in the grid is selected.")]
        public event GridTargetEventHandler GridCellSelected
        {
            add
            {
                AddEventHandler(GridCellSelectedEvent, value);
                // Same single-subscription rule as GridCellClicked.
                if (!(SubscribedEvents.Contains(GridCellSelectedEvent)))
                {
                    mVirtualGrid.GridCellSelected += GridCellSelectedEventHandler;
                    SubscribedEvents.Add(GridCellSelectedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(GridCellSelectedEvent, value);
                // Unhooks the proxy after the last selection handler is removed.
                if (!IsEventHandlerRegister(GridCellSelectedEvent) && SubscribedEvents.Contains(GridCellSelectedEvent))
                {
                    mVirtualGrid.GridCellSelected -= GridCellSelectedEventHandler;
                    SubscribedEvents.Remove(GridCellSelectedEvent);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change the re-raising. It wraps the proxy's row and column in
        /// GridEventArgs and returns false.
        /// </summary>
        protected virtual bool GridCellClickedEventHandler(int row, int column)
        {
            FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
            return false;
        }

        /// <summary>
        /// Same pattern as the click handler, for double-clicks.
        /// </summary>
        protected virtual bool GridCellDoubleClickedEventHandler(int row, int column)
        {
            FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
            return false;
        }

        /// <summary>
        /// Same pattern as the click handler, for selection.
        /// </summary>
        protected virtual bool GridCellSelectedEventHandler(int row, int column)
        {
            FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
            return false;
        }

        /// <summary>
        /// Without a check-box proxy it logs a warning and reports unchecked instead of throwing.
        /// </summary>
        public bool GetChecked(int row, int column)
        {
            if (mGridCellCheckBoxTarget != null)
            {
                return mGridCellCheckBoxTarget.GetChecked(ref mObjectId,  row,  column);
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, "VirtualGridEx.GetChecked: mGridCellCheckBoxTarget is null");
                return  false;
            }
        }

        /// <summary>
        /// Without a check-box proxy the write is skipped and only a warning is logged.
        /// </summary>
        public void SetChecked(int row, int column, bool value)
        {
            if (mGridCellCheckBoxTarget != null)
            {
                mGridCellCheckBoxTarget.SetChecked(ref mObjectId, row, column, value);
            }
            else
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, "VirtualGridEx.SetChecked: mGridCellCheckBoxTarget is null");
        }

        /// <summary>
        /// The single-argument overload is empty and, like the other, compiled only in DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName)
        {
        }

        /// <summary>
        /// Builds a detail string such as " ( 1, 2 )" from the arguments; with null or empty
        /// details the text stays empty.
        /// </summary>
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName, params object[] details)
        {
            var componentName = string.Empty;
            if (Control != null)
            {
                componentName = Control.Site.Name;
            }

            var text = string.Empty;
            if ((details != null) && (details.Length > 0))
            {
                text = " (";
                for (var i = 0; i < details.Length; i++)
                {
                    if (i > 0)
                    {
                        text += ",";
                    }

                    text = text + " " + details[i];
                }

                text += " )";
            }
        }

        protected List<object> SubscribedEvents
        {
            get
            {
                return mSubscribedEvents;
            }
        }
    }
}
