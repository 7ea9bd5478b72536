namespace RaltaRix.Adapters.Windows.Controls;

using System;
using System.ComponentModel;
using System.Drawing;
using Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

/// <summary>
/// A clickable rectangle inside a control. Its events are raised from the attached
/// Targets.ControlRegion, and its Perform calls are forwarded to that target.
/// </summary>
public class ControlRegion : ControlBase
{
    #region Control Events
    /// <summary>
    /// Clicking carries CancelEventArgs, so it goes through FireEvent instead of the asynchronous
    /// path that Click uses.
    /// </summary>
    protected virtual void OnClicking(object sender, System.ComponentModel.CancelEventArgs args)
    {
        FireEvent(ClickingEvent, args);
    }

    /// <summary>
    /// Click is raised asynchronously, in line with the Synchronicity.Asynchronous attribute on the
    /// event.
    /// </summary>
    protected virtual void OnClick(object sender, EventArgs args)
    {
        FireEventAsynchronously(ClickEvent, args);
    }

    /// <summary>
    /// Occurs when the control is clicked. 
    /// </summary>
    [Description("Occurs when the control is clicked. ")]
    [ExpeditorPropertyDefinition("Click", ValueSetTechnique.Method, "PerformClick")]
    [Synchronicity(Synchronicity.Asynchronous)]
    public event EventHandler Click
    {
        // Handlers are kept in the base event list under the static key, not in a field on this
        // class.
        add { AddEventHandler(ControlRegion.ClickEvent, value); }
        remove { RemoveEventHandler(ControlRegion.ClickEvent, value); }
    }

    /// <summary>
    /// Occurs before the control is clicked.
    /// </summary>
    [Description("Occurs before the control is clicked.")]
    public event CancelEventHandler Clicking
    {
        add { AddEventHandler(ControlRegion.ClickingEvent, value); }
        remove { RemoveEventHandler(ControlRegion.ClickingEvent, value); }
    }

    /// <summary>
    /// Same pattern as Clicking: the cancellable event is raised through FireEvent.
    /// </summary>
    protected virtual void OnDoubleClicking(object sender, System.ComponentModel.CancelEventArgs args)
    {
        FireEvent(ControlRegion.DoubleClickingEvent, args);
    }

    /// <summary>
    /// Raised asynchronously, like Click.
    /// </summary>
    protected virtual void OnDoubleClick(object sender, EventArgs args)
    {
        FireEventAsynchronously(ControlRegion.DoubleClickEvent, args);
    }

    /// <summary>
    /// Occurs when the control is double-clicked. 
    /// </summary>
    [Description("Occurs when the control is double-clicked. ")]
    [ExpeditorPropertyDefinition("DoubleClick", ValueSetTechnique.Method, "PerformDoubleClick")]
    public event EventHandler DoubleClick
    {
        add { AddEventHandler(ControlRegion.DoubleClickEvent, value); }
        remove { RemoveEventHandler(ControlRegion.DoubleClickEvent, value); }
    }

    /// <summary>
    /// Occurs before the control is double-clicked.
    /// </summary>
    [Description("Occurs before the control is double-clicked.")]
    public event CancelEventHandler DoubleClicking
    {
        add { AddEventHandler(ControlRegion.DoubleClickingEvent, value); }
        remove { RemoveEventHandler(ControlRegion.DoubleClickingEvent, value); }
    }

    /// <summary>
    /// The cancellable right-click event also goes through FireEvent.
    /// </summary>
    protected virtual void OnRightClicking(object sender, System.ComponentModel.CancelEventArgs args)
    {
        FireEvent(ControlRegion.RightClickingEvent, args);
    }

    /// <summary>
    /// Raised asynchronously, like Click and DoubleClick.
    /// </summary>
    protected virtual void OnRightClick(object sender, EventArgs args)
    {
        FireEventAsynchronously(ControlRegion.RightClickEvent, args);
    }

    /// <summary>
    /// Occurs when the control is right-clicked.
    /// </summary>
    [Description("Occurs when the control is right-clicked.")]
    [ExpeditorPropertyDefinition("RightClick")]
    public event EventHandler RightClick
    {
        add { AddEventHandler(ControlRegion.RightClickEvent, value); }
        remove { RemoveEventHandler(ControlRegion.RightClickEvent, value); }
    }

    /// <summary>
    /// Occurs before the control is right-clicked.
    /// </summary>
    [Description("Occurs before the control is right-clicked.")]
    public event CancelEventHandler RightClicking
    {
        add { AddEventHandler(ControlRegion.RightClickingEvent, value); }
        remove { RemoveEventHandler(ControlRegion.RightClickingEvent, value); }
    }

    /// <summary>
    /// Mouse down and up always fire asynchronously. Handlers receive the button in MouseEventArgs.
    /// </summary>
    protected virtual void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs args)
    {
        FireEventAsynchronously(ControlRegion.MouseDownEvent, args);
    }

    protected virtual void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs args)
    {
        FireEventAsynchronously(ControlRegion.MouseUpEvent, args);
    }
    #endregion
        
    #region Control Related Events and Methods

    /// <summary>
    /// Occurs when the mouse pointer is over the control and a mouse button 
    /// is released. 
    /// </summary>
    [Description("Occurs when the mouse pointer is over the control and a mouse button is released. ")]
    [ExpeditorPropertyDefinition("MouseUp", ValueSource.EventArgs, "Button", ValueSetTechnique.None, "")]
    public event System.Windows.Forms.MouseEventHandler MouseUp
    {
        add { AddEventHandler(ControlRegion.MouseUpEvent, value); }
        remove { RemoveEventHandler(ControlRegion.MouseUpEvent, value); }
    }

    /// <summary>
    /// Occurs when the mouse pointer is over the control and a mouse button 
    /// is pressed.
    /// </summary>
    [Description("Occurs when the mouse pointer is over the control and a mouse button is pressed.")]
    [ExpeditorPropertyDefinition("MouseDown", ValueSource.EventArgs, "Button", ValueSetTechnique.None, "")]
    public event System.Windows.Forms.MouseEventHandler MouseDown
    {
        add { AddEventHandler(ControlRegion.MouseDownEvent, value); }
        remove { RemoveEventHandler(ControlRegion.MouseDownEvent, value); }
    }

    [Description("Performs mouse left-click at the control region rectangle's center.")]
    [MemberVisibility(MemberVisibilityLevel.EditorBrowsable)]
    public virtual void PerformClick()
    {
        // Delegates to the attached target. This control does no hit-testing of its own.
        VerifyControlTarget().PerformClick();
    }

    [Description("Performs mouse left-click at the given location on the control region parent control.")]
    [MemberVisibility(MemberVisibilityLevel.ExpertBrowsable)]
    public virtual void PerformClick(int x, int y)
    {
        // The coordinates are passed through unchanged. They are not offset by Rectangle.
        VerifyControlTarget().PerformClick(x, y);
    }

    [Description("Performs mouse left-DoubleClick at the control region rectangle's center.")]
    [MemberVisibility(MemberVisibilityLevel.EditorBrowsable)]
    public virtual void PerformDoubleClick()
    {
        VerifyControlTarget().PerformDoubleClick();
    }

    [Description("Performs mouse left-DoubleClick at the given location on the control region parent control.")]
    [MemberVisibility(MemberVisibilityLevel.ExpertBrowsable)]
    public virtual void PerformDoubleClick(int x, int y)
    {
        VerifyControlTarget().PerformDoubleClick(x, y);
    }

    #endregion
        
    #region Control Members
    // Members.
    private Rectangle mRectangle;
    /// <summary>
    /// Written by ControlRegionList.SelectedRectangle. More than one region can be selected when
    /// their rectangles are equal.
    /// </summary>
    private bool mSelected;
    /// <summary>
    /// Copied to the target only in AttachTarget, so a change made after attaching does not reach
    /// the current target.
    /// </summary>
    private bool mUseDirectText = true;

    /// <summary>
    /// Defines a key for storing the delegate for the Click event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the Click event in the Events list.")]
    [EventName("Click")]
    protected static readonly object ClickEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the DoubleClick event in the Events list.
    /// </summary>
    [Description ("Defines a key for storing the delegate for the DoubleClick event in the Events list.")]    
    [EventName("DoubleClick")]
    protected static readonly object DoubleClickEvent = new object();
        
    /// <summary>
    /// Defines a key for storing the delegate for the Clicking event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the Clicking event in the Events list.")]
    [EventName("Clicking")]    
    protected static readonly object ClickingEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the DoubleClicking event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the DoubleClicking event in the Events list.")]
    [EventName("DoubleClicking")]    
    protected static readonly object DoubleClickingEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the RightClick event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the RightClick event in the Events list.")]
    [EventName("RightClick")]
    protected static readonly object RightClickEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the RightClicking event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the RightClicking event in the Events list.")]
    [EventName("RightClicking")]
    protected static readonly object RightClickingEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the MouseUp event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the MouseUp event in the Events list.")]
    [EventName("MouseUp")]
    protected static readonly object MouseUpEvent = new object();

    /// <summary>
    /// Defines a key for storing the delegate for the MouseDown event in the Events list.
    /// </summary>
    [Description("Defines a key for storing the delegate for the MouseDown event in the Events list.")]
    [EventName("MouseDown")]
    protected static readonly object MouseDownEvent = new object();

    #endregion
        
    #region Properties

    /// <summary>
    /// Set to true to use the direct method of GDI capture. Set to false
    /// to use the cached text method. 
    /// </summary>
    [Description("Set to true to use the direct method of GDI capture. Set to false"
                 + " to use the cached text method.")]
    [DefaultValue(true)]
    public bool UseDirectText
    {
        // Return the member value.
        get { return mUseDirectText; }

        // Set the member value.
        set { mUseDirectText = value; }
    }

    /// <summary>
    /// Gets or sets the size and location of the specified controls rectangle.
    /// </summary>
    [Description ("Gets or sets the size and location of the specified controls rectangle.")]
    public Rectangle Rectangle
    {
        // Return the member value.
        get { return mRectangle; }
        // Set the member value.

        set { mRectangle = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control is selected.
    /// </summary>
    [Description ("Gets or sets a value indicating whether the control is selected.")]
    [Browsable(false)]
    public bool Selected
    {
        get { return mSelected; }
        set { mSelected = value; }
    }

    /// <summary>
    /// Gets or sets the text associated with this control. 
    /// </summary>    
    [Description("Gets or sets the text associated with this control. ")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    Category("Appearance"),]
    [MemberVisibility(MemberVisibilityLevel.EditorBrowsable)]
    public virtual string Text
    {
        // There is no setter. The text is read from the attached target on every get and is not
        // cached.
        get
        {
            Targets.ControlRegion target = VerifyControlTarget();
            return target.Text;         
        }                
    }

    /// <summary>
    /// Get the target attached to an instance of this control.
    /// </summary>    
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    protected virtual Targets.ControlRegion ControlRegionTarget
    {
        // Null when no target is attached or when the target is of another type.
        get { return Target as Targets.ControlRegion; }
    }
    #endregion
        
    #region Methods
    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    [Description("Creates a new object that is a copy of the current instance.")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public new ControlRegion Clone()
    {
        // This is a shallow copy. Rectangle is a struct and is copied by value, while reference
        // fields, including the target, are shared with the original.
        return MemberwiseClone() as ControlRegion;
    }

    /// <summary>
    /// Resets UseDirectText to its default before the base runs, so a reused region does not keep
    /// an earlier value.
    /// </summary>
    public override void Initialize(ITarget target)
    {
        UseDirectText = true;
        base.Initialize (target);		
    }

    private Targets.ControlRegion VerifyControlTarget()
    {
        // Null if the verified target is not a Targets.ControlRegion. Attach admits only that
        // type.
        return VerifyTarget() as Targets.ControlRegion;
    }
    #endregion
        
    #region ControlBase Members

    /// <summary>
    /// Determines if the given target, presumably an ancestor target of the one
    /// specified on the SetTarget method, is an acceptable target for this control.
    /// </summary>
    /// <param name="target">The target to verify.</param>    
    /// <returns>True if the target is of the desired type or match pattern.</returns>
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override bool Attach(ITarget target)
    {
        // Verify and attach the target to the control
        return (target is Targets.ControlRegion) && base.Attach(target);
    }

    /// <summary>
    /// The base runs first. The wiring below reads ControlRegionTarget, which depends on Target.
    /// </summary>
    protected override void AttachTarget(ITarget target)
    {
        // Call the base to wire up all properties and events.
        base.AttachTarget (target);

        // Wire up all internal events
        ControlRegionTarget.Click += OnClick;
        // Every handler added here must be removed in DetachTarget, or the target keeps this
        // control reachable.
        ControlRegionTarget.Clicking += OnClicking;
        ControlRegionTarget.DoubleClick += OnDoubleClick;
        ControlRegionTarget.DoubleClicking += OnDoubleClicking;
        ControlRegionTarget.RightClick += OnRightClick;
        ControlRegionTarget.RightClicking += OnRightClicking;
        ControlRegionTarget.MouseDown += OnMouseDown;
        ControlRegionTarget.MouseUp += OnMouseUp;
        // This is a one-time copy made at attach time.
        ControlRegionTarget.UseDirectText = UseDirectText;
    }

    /// <summary>
    /// Detach the control from the target.
    /// </summary>
    protected override void DetachTarget()
    {
        // Detach all the internal events
        ControlRegionTarget.Click -= OnClick;
        ControlRegionTarget.Clicking -= OnClicking;
        ControlRegionTarget.DoubleClick -= OnDoubleClick;
        ControlRegionTarget.DoubleClicking -= OnDoubleClicking;
        ControlRegionTarget.RightClick -= OnRightClick;
        ControlRegionTarget.RightClicking -= OnRightClicking;
        ControlRegionTarget.MouseDown -= OnMouseDown;
        ControlRegionTarget.MouseUp -= OnMouseUp;
        // Handlers are removed before the base detaches, while ControlRegionTarget still returns
        // the target.
        base.DetachTarget();
    }
    #endregion
}
