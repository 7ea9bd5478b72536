/*
 * Exposes a grid control, reached through an IVirtualGrid, as a target. Initialize takes the grid
 * from the supplied virtual controls, and every property or action afterwards forwards to that
 * grid along with the inherited mObjectId passed by reference. The three cell events are
 * multiplexed: handlers are stored by key in the base class, and the grid event is hooked once
 * when the first handler arrives and unhooked when the last one leaves. Grid callbacks are wrapped
 * in GridEventArgs and fired to the stored handlers. Initialize must run before any other member,
 * since each of them dereferences mVirtualGrid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.QuickBooks.Targets;

/// <summary>
/// Names the design-time designer by type-name string, together with the designer interface it is
/// registered under.
/// </summary>
[Designer("RaltaRix.Adapters.QuickBooks.Design.MauiTableTagDesigner,RaltaRix.Adapters.QuickBooks.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class MauiTableTagTarget : VirtualGrid
{
    /// <summary>
    /// Holds the keys of the grid events this instance has currently hooked on mVirtualGrid, so
    /// that repeated adds never hook the grid twice.
    /// </summary>
    readonly List<object> mSubscribedEvents = [];

    IVirtualGrid mVirtualGrid;

    public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
    {
#pragma warning disable CS8601 // Possible null reference assignment.
        // Picks the grid interface out of the supplied controls before base initialization runs.
        // The cast throws if the returned object is not an IVirtualGrid.
        this.mVirtualGrid = (IVirtualGrid)VirtualControl.GetIVirtualControl(virtualControls);
#pragma warning restore CS8601 // Possible null reference assignment.
        base.Initialize(uri, virtualControls, container);
    }

    [Description("Gets the count of columns in the grid.")]
    public int ColumnCount
    {
        // Each query and action in this class passes mObjectId by reference, so the grid call is
        // able to replace the identifier held by the base class.
        get { return this.mVirtualGrid.GetColumnCount(ref this.mObjectId); }
    }

    [Description("Gets the count of rows in the grid.")]
    public int RowCount
    {
        get { return this.mVirtualGrid.GetRowCount(ref this.mObjectId); }
    }

    public void ClickCell(int row, int column)
    {
        this.mVirtualGrid.ClickCell(ref this.mObjectId, row, column);
    }

    public void DoubleClickCell(int row, int column)
    {
        this.mVirtualGrid.DoubleClickCell(ref this.mObjectId, row, column);
    }

    public void EnsureVisible(int row, int column)
    {
        this.mVirtualGrid.EnsureVisible(ref this.mObjectId, row, column);
    }

    public string GetCellValue(int row, int column)
    {
        return this.mVirtualGrid.GetCellValue(ref this.mObjectId, row, column);
    }

    public int GetColumnIndexByHeader(string header)
    {
        return this.mVirtualGrid.GetColumnIndexByHeader(ref this.mObjectId, header);
    }

    public string GetColumnHeader(int column)
    {
        return this.mVirtualGrid.GetColumnHeader(ref this.mObjectId, column);
    }

    public void SelectCell(int row, int column)
    {
        this.mVirtualGrid.SelectCell(ref this.mObjectId, row, column);
    }

    public void SelectRow(int row, bool value)
    {
        this.mVirtualGrid.SelectRow(ref this.mObjectId, row, value);
    }

    public void SelectColumn(int column, bool value)
    {
        this.mVirtualGrid.SelectColumn(ref this.mObjectId, column, value);
    }

    [Description("Gets the column index that the currently selected cell is in.")]
    public int SelectedColumn
    {
        get { return this.mVirtualGrid.GetSelectedColumn(ref this.mObjectId); }
    }

    [Description("Gets the row index that the currently selected cell is in.")]
    public int SelectedRow
    {
        get { return this.mVirtualGrid.GetSelectedRow(ref this.mObjectId); }
    }

    public void SetCellValue(int row, int column, string value)
    {
        this.mVirtualGrid.SetCellValue(ref this.mObjectId, row, column, value);
    }

    [Description("Occurs when a cell in the grid is clicked.")]
    public event GridTargetEventHandler GridCellClicked
    {
        add
        {
            // The handler is stored first, and the grid event is hooked only if no earlier add did
            // so. For example, two subscribers give two stored handlers but a single grid
            // subscription.
            this.AddEventHandler(GridCellClickedEvent, value);
            if (!this.SubscribedEvents.Contains(GridCellClickedEvent))
            {
                this.mVirtualGrid.GridCellClicked += this.GridCellClickedEventHandler;
                this.SubscribedEvents.Add(GridCellClickedEvent);
            }
        }

        remove
        {
            this.RemoveEventHandler(GridCellClickedEvent, value);
            // Unhooks the grid only when no stored handler remains and a subscription was
            // recorded. Removing one of two subscribers therefore leaves the grid hooked, and a
            // remove with no prior add unhooks nothing.
            if (!this.IsEventHandlerRegister(GridCellClickedEvent) && this.SubscribedEvents.Contains(GridCellClickedEvent))
            {
                this.mVirtualGrid.GridCellClicked -= this.GridCellClickedEventHandler;
                this.SubscribedEvents.Remove(GridCellClickedEvent);
            }
        }
    }

    [Description("Occurs when a cell in the grid is double-clicked.")]
    public event GridTargetEventHandler GridCellDoubleClicked
    {
        add
        {
            this.AddEventHandler(GridCellDoubleClickedEvent, value);
            // Follows the same once-only hooking as GridCellClicked, tracked under its own key.
            if (!this.SubscribedEvents.Contains(GridCellDoubleClickedEvent))
            {
                this.mVirtualGrid.GridCellDoubleClicked += this.GridCellDoubleClickedEventHandler;
                this.SubscribedEvents.Add(GridCellDoubleClickedEvent);
            }
        }

        remove
        {
            this.RemoveEventHandler(GridCellDoubleClickedEvent, value);
            // As with the clicked event, the grid stays hooked until the last stored handler is
            // gone.
            if (!this.IsEventHandlerRegister(GridCellDoubleClickedEvent) && this.SubscribedEvents.Contains(GridCellDoubleClickedEvent))
            {
                this.mVirtualGrid.GridCellDoubleClicked -= this.GridCellDoubleClickedEventHandler;
                this.SubscribedEvents.Remove(GridCellDoubleClickedEvent);
            }
        }
    }

    [Description("Occurs when a cell in the grid is selected.")]
    public event GridTargetEventHandler GridCellSelected
    {
        add
        {
            this.AddEventHandler(GridCellSelectedEvent, value);
            // Follows the same once-only hooking, keyed by GridCellSelectedEvent.
            if (!this.SubscribedEvents.Contains(GridCellSelectedEvent))
            {
                this.mVirtualGrid.GridCellSelected += this.GridCellSelectedEventHandler;
                this.SubscribedEvents.Add(GridCellSelectedEvent);
            }
        }

        remove
        {
            this.RemoveEventHandler(GridCellSelectedEvent, value);
            if (!this.IsEventHandlerRegister(GridCellSelectedEvent) && this.SubscribedEvents.Contains(GridCellSelectedEvent))
            {
                this.mVirtualGrid.GridCellSelected -= this.GridCellSelectedEventHandler;
                this.SubscribedEvents.Remove(GridCellSelectedEvent);
            }
        }
    }

    protected override bool GridCellClickedEventHandler(int row, int column)
    {
        // Wraps the grid's row and column in GridEventArgs and raises them to the handlers stored
        // under the clicked key. The two handlers below follow the same shape for their own keys.
        FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
        return false;
    }

    protected override bool GridCellDoubleClickedEventHandler(int row, int column)
    {
        FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
        return false;
    }

    protected override bool GridCellSelectedEventHandler(int row, int column)
    {
        FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
        return false;
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), calls to both LogEvent overloads are omitted from builds
    /// where DEBUG is not defined.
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
            // The control name is read only when a control is attached, and otherwise stays empty.
            controlName = this.Control.Site.Name;
        }
        string eventDetails = string.Empty;
        // Formats the details as a parenthesized, comma-separated list, with null items shown as
        // empty. For example, details a, null, 3 produce " ( a, , 3 )".
        if ((details != null) && (details.Length != 0))
        {
            eventDetails = " (";
            for (int index = 0; index < details.Length; index += 1)
            {
                if (index > 0)
                {
                    eventDetails += ",";
                }
                eventDetails += " " + (details[index] == null ? "" : details[index].ToString());
            }
            eventDetails += " )";
        }
    }

    protected List<object> SubscribedEvents => this.mSubscribedEvents;

    protected List<ITarget> mTargets = [];
    /// <summary>
    /// Each key is a distinct object, and List.Contains matches it by reference. The keys are
    /// static, so all instances share them, while each instance keeps its own SubscribedEvents
    /// list.
    /// </summary>
    protected static readonly object GridCellClickedEvent = new();
    protected static readonly object GridCellDoubleClickedEvent = new();
    protected static readonly object GridCellSelectedEvent = new();
}
