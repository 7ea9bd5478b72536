/*
 * Exposes an SAP radio button as a control whose properties and events are passed on to a target
 * of type IRadioButtonTarget. Each property getter or setter resolves the target through
 * VerifyRadioButtonTarget on every call, so nothing is cached here. Subscribers are stored under
 * static keys in the Events list, and adding one also hooks the target's matching event through
 * its ICheckControlTarget view. RegisterEvents and UnregisterEvents hook or release those target
 * events only for keys that currently hold handlers. Notifications from the target reach
 * subscribers through FireEventAsynchronously.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.SAP.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

#endregion

namespace RaltaRix.Adapters.SAP.Controls;

[ToolboxBitmap(typeof(System.Windows.Forms.RadioButton))]
[DesignerCategory("Code")]
[System.ComponentModel.ToolboxItem(false)]
public class SapRadioButton : SapControl
{
    #region Public Properties

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Category("Appearance")]
    [Description("Gets a value indicating whether the Checked or CheckState values and the check box's appearance are automatically changed when the check box is clicked.")]
    public virtual bool AutoCheck => VerifyRadioButtonTarget().AutoCheck;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Category("Appearance")]
    [Description("Gets or set a value indicating whether the check box is in the checked state.")]
    public virtual bool Checked
    {
        // Both accessors go through VerifyRadioButtonTarget, so a target that is not an
        // IRadioButtonTarget yields null and the member access throws NullReferenceException.
        get => VerifyRadioButtonTarget().Checked;
        set => VerifyRadioButtonTarget().Checked = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Category("Appearance")]
    [Description("Gets or sets the state of the check box.")]
    public virtual CheckState CheckState
    {
        get => VerifyRadioButtonTarget().CheckState;
        set => VerifyRadioButtonTarget().CheckState = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Category("Appearance")]
    [Description("Gets or sets a value indicating whether the check box will allow three check states rather than two.")]
    public virtual bool ThreeState => VerifyRadioButtonTarget().ThreeState;

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the control Checked is changed.
    /// </summary>
    [EventName("CheckedChanged")] protected static readonly object CheckedChangedEvent = new();

    /// <summary>
    /// Occurs when the control CheckState is changed.
    /// </summary>
    [EventName("CheckStateChanged")] protected static readonly object CheckStateChangedEvent = new();

    /// <summary>
    /// Occurs when the control Checked is changed.
    /// </summary>
    [ExpeditorPropertyDefinition("Checked", ValueSource.Property, "Checked", ValueSetTechnique.Property, "Checked")]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Action")]
    [Description("Occurs when the control Checked is changed.")]
    public event EventHandler CheckedChanged
    {
        // AddEventHandler receives the caller's handler under CheckedChangedEvent plus a callback
        // that subscribes OnCheckedChanged to the target's CheckedChanged, reached through the
        // ICheckControlTarget view of RadioButtonTarget.
        add => AddEventHandler(CheckedChangedEvent, value, delegate
        {
            ((ICheckControlTarget)RadioButtonTarget).CheckedChanged += OnCheckedChanged;
        });
        // Mirrors the add path, passing a callback that detaches OnCheckedChanged from the same
        // target event.
        remove => RemoveEventHandler(CheckedChangedEvent, value,
            delegate
            {
                ((ICheckControlTarget)RadioButtonTarget).CheckedChanged -= OnCheckedChanged;
            });
    }

    /// <summary>
    /// Occurs when the control check status changes.
    /// </summary>
    [ExpeditorPropertyDefinition("CheckedState", ValueSource.Property, "CheckState", ValueSetTechnique.Property,
        "CheckState")]
    [MemberVisibility(MemberVisibilityLevel.PublicMethods)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Action")]
    [Description("Occurs when the control check status changes.")]
    public event EventHandler CheckStateChanged
    {
        // Same pattern as CheckedChanged, keyed by CheckStateChangedEvent and hooking the target's
        // CheckStateChanged.
        add => AddEventHandler(CheckStateChangedEvent, value, delegate
        {
            ((ICheckControlTarget)RadioButtonTarget).CheckStateChanged += OnCheckStateChanged;
        });
        remove => RemoveEventHandler(CheckStateChangedEvent, value,
            delegate
            {
                ((ICheckControlTarget)RadioButtonTarget).CheckStateChanged -= OnCheckStateChanged;
            });
    }

    /// <summary>
    /// Called by the target; the sender is dropped and the target's EventArgs go to the handlers
    /// stored under CheckedChangedEvent.
    /// </summary>
    protected virtual void OnCheckedChanged(object sender, EventArgs args)
    {
        FireEventAsynchronously(CheckedChangedEvent, args);
    }

    protected virtual void OnCheckStateChanged(object sender, EventArgs args)
    {
        FireEventAsynchronously(CheckStateChangedEvent, args);
    }

    #endregion

    #region Implementation of IWindowsControl

    /// <summary>
    /// Reports IRadioButtonTarget as the target type this control accepts.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IRadioButtonTarget);
    }

    #endregion

    #region Target Management

    /// <summary>
    /// Casts ControlTarget directly rather than going through VerifyRadioButtonTarget, and is null
    /// when ControlTarget is not an IRadioButtonTarget; the event hooks depend on it.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
    protected virtual IRadioButtonTarget RadioButtonTarget => ControlTarget as IRadioButtonTarget;

    /// <summary>
    /// Override. Calls the base and registers any additional events.
    /// </summary>
    protected override void RegisterEvents()
    {
        // The base registrations run first. A key that holds a handler in Events means an outside
        // subscriber exists, so the target event is hooked again; keys without handlers leave the
        // target untouched.
        base.RegisterEvents();

        var events = Events;

        if (events[CheckedChangedEvent] != null)
            ((ICheckControlTarget)RadioButtonTarget).CheckedChanged += OnCheckedChanged;

        if (events[CheckStateChangedEvent] != null)
            ((ICheckControlTarget)RadioButtonTarget).CheckStateChanged += OnCheckStateChanged;
    }

    /// <summary>
    /// Override. Calls the base, unregistering any additional events.
    /// </summary>
    protected override void UnregisterEvents()
    {
        // Releases only the target events whose keys still hold handlers, so a register followed
        // by an unregister with the same subscribers undoes each hook.
        base.UnregisterEvents();

        var events = Events;

        if (events[CheckedChangedEvent] != null)
            ((ICheckControlTarget)RadioButtonTarget).CheckedChanged -= OnCheckedChanged;

        if (events[CheckStateChangedEvent] != null)
            ((ICheckControlTarget)RadioButtonTarget).CheckStateChanged -= OnCheckStateChanged;
    }

    /// <summary>
    /// Returns the <see cref="IRadioButtonTarget"/> as a strongly-typed object if able.
    /// </summary>
    /// <returns>The SAP <see cref="IRadioButtonTarget"/> interface.</returns>
    [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
    protected virtual IRadioButtonTarget VerifyRadioButtonTarget()
    {
        // Yields null instead of throwing when the verified target is of another type.
        return VerifyTarget() as IRadioButtonTarget;
    }

    #endregion
}
