using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls;

/// <summary>
/// RaltaRix enhanced Grid that extends the DataGridView control.
/// </summary>
[ToolboxItem(false)]
[ToolboxBitmap(typeof(DataGridView))]
public class GridEx : Grid
{
    /// <summary>
    /// Represents the GridCellComboBoxTarget of adapter target.
    /// </summary>
    private IGridCellComboBoxTarget? GridCellComboBoxTarget => ControlTarget as IGridCellComboBoxTarget;

    /// <summary>
    /// Verifies the internal Target and returns it as a IGridCellCheckBoxTarget.
    /// </summary>
    /// <returns><see cref="IGridCellCheckBoxTarget"/></returns> object.
    protected virtual IGridCellCheckBoxTarget? VerifyGridCellCheckBoxTarget() => VerifyTarget() as IGridCellCheckBoxTarget;

    /// <summary>
    /// Verifies the internal Target and returns it as a IGridCellComboBoxTarget.
    /// </summary>
    /// <returns><see cref="IGridCellComboBoxTarget"/></returns> object.
    protected virtual IGridCellComboBoxTarget? VerifyGridCellComboBoxTarget() => VerifyTarget() as IGridCellComboBoxTarget;

    /// <summary>
    /// Verifies the internal Target and returns it as a HeaderControlTarget.
    /// </summary>
    /// <returns><see cref="IHeaderControlTarget"/></returns> object.
    protected virtual IHeaderControlTarget? VerifyHeaderControlTarget() => VerifyTarget() as IHeaderControlTarget;

    /// <summary>
    /// Gets the state of the Checkbox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <returns>True if checked else false.</returns>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Returns the grid cell CheckBox state.")]
    public bool GetChecked(int row, int column)
    {
        // The as-cast in VerifyGridCellCheckBoxTarget yields null when the verified target does
        // not implement IGridCellCheckBoxTarget. That case is traced and thrown; it is never
        // passed on as a null call.
        var gridCellCheckBoxTarget = VerifyGridCellCheckBoxTarget();
        if (gridCellCheckBoxTarget == null)
        {
            // Tracing before the throw keeps the control handle in the diagnostic log even when a
            // caller catches the exception.
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellCheckBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellCheckBoxTarget");
        }

        // Row and column go to the target unchecked, so any range rules for them belong to the
        // target.
        return gridCellCheckBoxTarget.GetChecked(row, column);
    }

    /// <summary>
    /// Sets the state of the Checkbox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <param name="value">The State of the Checkbox.</param>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Sets the check state of the grid cell CheckBox.")]
    public void SetChecked(int row, int column, bool value)
    {
        var gridCellCheckBoxTarget = VerifyGridCellCheckBoxTarget();
        if (gridCellCheckBoxTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellCheckBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellCheckBoxTarget");
        }

        gridCellCheckBoxTarget.SetChecked(row, column, value);
    }


    /// <summary>
    /// Gets the number of items in cell's ComboBox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <returns>The number of items in ComboBox.</returns>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Returns the count of ComboBox items in a grid cell.")]
    public int GetCount(int row, int column)
    {
        // The combo box members share one guard. The target must implement
        // IGridCellComboBoxTarget; otherwise the call is traced and an ApplicationException is
        // thrown before the target is touched.
        var gridCellComboBoxTarget = VerifyGridCellComboBoxTarget();
        if (gridCellComboBoxTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
        }
        return gridCellComboBoxTarget.GetCount(row, column);
    }

    /// <summary>
    /// Gets the item in the cell's ComboBox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <returns>The item in the cell's ComboBox.</returns>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Returns the ComboBox items in a grid cell.")]
    public string[] GetItems(int row, int column)
    {
        var gridCellComboBoxTarget = VerifyGridCellComboBoxTarget();
        if (gridCellComboBoxTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
        }
        return gridCellComboBoxTarget.GetItems(row, column);
    }

    /// <summary>
    /// Gets the selected item of the cell's ComboBox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <returns>The selected item in grid cell's ComboBox.</returns>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Returns the index of selected ComboBox item in a grid cell.")]
    public int GetSelectedIndex(int row, int column)
    {
        var gridCellComboBoxTarget = VerifyGridCellComboBoxTarget();
        if (gridCellComboBoxTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
        }
        return gridCellComboBoxTarget.GetSelectedIndex(row, column);
    }

    /// <summary>
    /// Sets the index of the selected item in the grid cell's ComboBox.
    /// </summary>
    /// <param name="row">The grid row.</param>
    /// <param name="column">The grid column.</param>
    /// <param name="index">The index to select in grid cell's combobox.</param>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Sets the given index as the grid cell ComboBox selected item.")]
    public void SetSelectedIndex(int row, int column, int index)
    {
        var gridCellComboBoxTarget = VerifyGridCellComboBoxTarget();
        if (gridCellComboBoxTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IGridCellComboBoxTarget");
        }
        gridCellComboBoxTarget.SetSelectedIndex(row, column, index);
    }

    /// <summary>
    /// Clicks on the Header
    /// </summary>
    /// <param name="column">The column index.</param>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Clicks on the column header at given index.")]
    public void ClickHeader(int column)
    {
        // Header clicks need an IHeaderControlTarget, which is verified separately from the cell
        // targets. A grid target may implement some of these interfaces and not others.
        var headerControlTarget = VerifyHeaderControlTarget();
        if (headerControlTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IHeaderControlTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IHeaderControlTarget");
        }
        headerControlTarget.ClickHeader(column);
    }

    /// <summary>
    /// Clicks on the Header
    /// </summary>
    /// <param name="columnName">The column name.</param>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Description("Clicks on the column header with given column name.")]
    public void ClickHeader(string columnName)
    {
        var headerControlTarget = VerifyHeaderControlTarget();
        if (headerControlTarget == null)
        {
            Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this, $"Control [{GetHandle()}] is not a IHeaderControlTarget");
            throw new ApplicationException($"Control [{GetHandle()}] is not a IHeaderControlTarget");
        }
        // The name is turned into a column index on this side, so the header target only ever
        // receives an index, the same as with the int overload.
        headerControlTarget.ClickHeader(GetColumnIndexForName(columnName, true));
    }

    /// <summary>
    /// Fires when the combobox selected item changes.
    /// </summary>
    [EventName("SelectedIndexChanged")]
    protected static readonly object SelectedIndexChangedEvent = new object();


    /// <summary>
    /// Fires when the selected item changes.
    /// </summary>
    [ExpeditorPropertyDefinition(
        "SelectedItem",
        ValueSource.Property,
        "SelectedItem",
        ValueSetTechnique.Property,
        "SelectedItem"
    )]
    [Synchronicity(Synchronicity.Studio)]
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    [Category("Behavior")]
    public event EventHandler SelectedIndexChanged
    {
        add
        {
            // Subscribing to the target is handed to AddEventHandler as a callback instead of
            // being done inline. Doing it inline on every add would attach OnSelectedIndexChanged
            // to the target once per handler.
            AddEventHandler(SelectedIndexChangedEvent, value, delegate
            {
                // The event is hooked on the cell combo box target, not on the check box or header
                // targets.
                GridCellComboBoxTarget.SelectedIndexChanged += OnSelectedIndexChanged;
            });
        }
        remove
        {
            RemoveEventHandler(SelectedIndexChangedEvent, value, delegate
            {
                // Removal must name the same method on the same instance as the add, because -=
                // only detaches a delegate that compares equal to one already attached.
                GridCellComboBoxTarget.SelectedIndexChanged -= OnSelectedIndexChanged;
            });
        }
    }

    /// <summary>
    /// Occurs when the Updated property has changed.
    /// </summary>
    [EventName("Updated")]
    protected static readonly object UpdatedEvent = new object();


    /// <summary>
    /// Allows 3rd Party apps to get informed when the control is updated.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Studio)]
    public event EventHandler Updated
    {
        add
        {
            AddEventHandler(UpdatedEvent, value, delegate
            {
                // Updated is also taken from the combo box target, so a grid whose target lacks
                // IGridCellComboBoxTarget has no source for it.
                GridCellComboBoxTarget.Updated += OnUpdated;
            });
        }
        remove
        {
            RemoveEventHandler(UpdatedEvent, value, delegate
            {
                GridCellComboBoxTarget.Updated -= OnUpdated;
            });
        }
    }

    /// <summary>
    /// Occurs when the SelectedIndex property has changed.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="args">Additional Event arguments.</param>
    [Description("Occurs when the SelectedIndex property has changed.")]
    protected virtual void OnSelectedIndexChanged(object? sender, EventArgs args)
    {
        // The static SelectedIndexChangedEvent object is the key for add, remove and fire alike. A
        // different object would reach no subscribers.
        FireEventAsynchronously(SelectedIndexChangedEvent, args);
    }

    /// <summary>
    /// Occurs when the Updated property has changed.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="args">Additional Event arguments.</param>
    [Description("Occurs when the Updated property has changed.")]
    protected virtual void OnUpdated(object? sender, EventArgs args)
    {
        // Raised through the same asynchronous path as SelectedIndexChanged, keyed by
        // UpdatedEvent.
        FireEventAsynchronously(UpdatedEvent, args);
    }
}
