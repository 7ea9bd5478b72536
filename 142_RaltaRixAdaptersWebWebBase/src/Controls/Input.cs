using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// Summary description for Input.
/// </summary>
public class Input : WebControl
{
    /// <summary>
    /// ValueChanged is raised through FireEventAsynchronously in OnValueChanged, while
    /// ValueChanging is raised through FireEvent in OnValueChanging.
    /// </summary>
    [EventName("ValueChanged")] protected static readonly object ValueChangedEvent = new();

    [EventName("ValueChanging")] protected static readonly object ValueChangingEvent = new();

    /// <summary>
    /// Unlike the two keys above, this key carries no EventName attribute. Its subscribers are
    /// stored apart from those of TextChanged.
    /// </summary>
    protected static readonly object TextChanged2Event = new();

    /// <summary>
    /// Passed as the attach callback to AddEventHandler by the TextChanged accessor, so the target
    /// is only hooked through that path.
    /// </summary>
    private void AddTextChangedEvent()
    {
        ControlTarget.TextChanged += OnTextChanged;
    }

    private void RemoveTextChangedEvent()
    {
        ControlTarget.TextChanged -= OnTextChanged;
    }

    /// <summary>
    /// Occurs when the input control is changed (no event arguments).
    /// </summary>
    [Description("Occurs when the text in the control is changed.")]
    [Category("Property Changed")]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    public override event EventHandler? TextChanged
    {
        // Subscribers are stored under the base Control.TextChangedEvent key, not
        // TextChanged2Event. The callback hooks ControlTarget rather than InputElement.
        add => AddEventHandler(RaltaRix.Adapters.Controls.Control.TextChangedEvent, value, AddTextChangedEvent);
        remove => RemoveEventHandler(RaltaRix.Adapters.Controls.Control.TextChangedEvent, value, RemoveTextChangedEvent);
    }

    /// <summary>
    /// Occurs when the input control is changed (no event arguments).
    /// </summary>
    [Description("Occurs when the text in the control is changed.")]
    [Category("Property Changed")]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    [MemberAlias("TextChanged")]
    public virtual event EventHandler TextChanged2
    {
        // Hooks InputElement.TextChanged2, which is a different source from the
        // ControlTarget.TextChanged used by TextChanged above.
        add => AddEventHandler(TextChanged2Event, value, () => { InputElement.TextChanged2 += OnTextChanged2; });
        remove => RemoveEventHandler(TextChanged2Event, value, () => { InputElement.TextChanged2 -= OnTextChanged2; });
    }

    /// <summary>
    /// Only input element targets are accepted; the InputElement cast and the null-forgiving reads
    /// below rely on this.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IHtmlInputElementTarget);
    }

    /// <summary>
    /// Gets the underlying input field target.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    protected IHtmlInputElementTarget? InputElement => Element as IHtmlInputElementTarget;

    /// <summary>
    /// Gets or sets the HTML name for the control (&lt;input name="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlElementTarget.Name">IHtmlElementTarget.Name Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string HtmlName
    {
        get
        {
            // VerifyElement must run before the null-forgiving dereference; every property here
            // follows the same order.
            VerifyElement();
            return InputElement!.Name;
        }
        set
        {
            VerifyElement();
            InputElement!.Name = value;
        }
    }

    /// <summary>
    /// Gets or sets the alternate description text for the control (&lt;img alt="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget.AlternateText">IHtmlInputElementTarget.AlternateText Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string AlternateText
    {
        get
        {
            VerifyElement();
            return InputElement!.AlternateText;
        }
        set
        {
            VerifyElement();
            InputElement!.AlternateText = value;
        }
    }

    /// <summary>
    /// Gets or sets the alignment for the image (&lt;img align="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget.Alignment">IHtmlInputElementTarget.Alignment Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public ImageAlignment Alignment
    {
        get
        {
            VerifyElement();
            return InputElement!.Alignment;
        }
        set
        {
            VerifyElement();
            InputElement!.Alignment = value;
        }
    }

    /// <summary>
    /// Gets or sets the space beside the image (&lt;img hspace="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget.HorizontalSpace">IHtmlInputElementTarget.HorizontalSpace Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public int HorizontalSpace
    {
        get
        {
            VerifyElement();
            return InputElement!.HorizontalSpace;
        }
        set
        {
            VerifyElement();
            InputElement!.HorizontalSpace = value;
        }
    }

    /// <summary>
    /// Gets or sets the space above and below the image (&lt;img vspace="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget.VerticalSpace">IHtmlInputElementTarget.VerticalSpace Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public int VerticalSpace
    {
        get
        {
            VerifyElement();
            return InputElement!.VerticalSpace;
        }
        set
        {
            VerifyElement();
            InputElement!.VerticalSpace = value;
        }
    }


    /// <summary>
    /// Gets or sets the location of the image (&lt;img src="X" /&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget.Source">IHtmlInputElementTarget.Source Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public Uri Source
    {
        get
        {
            VerifyElement();
            return InputElement!.Source;
        }
        set
        {
            VerifyElement();
            InputElement!.Source = value;
        }
    }

    /// <summary>
    /// Gets the control match for the underlying HTML form or null if no corresponding HTML form exists.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IHtmlFormElementTarget? FormElement
    {
        get
        {
            IHtmlFormElementTarget? formElementTarget = null;

            // Unlike the other properties, this one skips VerifyElement and returns null when no
            // input element is attached. The cast throws InvalidCastException if the target does
            // not implement IHtmlFormElementItem.
            if (InputElement != null) formElementTarget = ((IHtmlFormElementItem)InputElement).FormElement;

            return formElementTarget;
        }
    }

    /// <summary>
    /// Raised through FireEvent, unlike ValueChanged and TextChanged2, which go through
    /// FireEventAsynchronously.
    /// </summary>
    protected virtual void OnValueChanging(object sender, EventArgs args)
    {
        FireEvent(ValueChangingEvent, args);
    }

    protected virtual void OnValueChanged(object sender, EventArgs args)
    {
        FireEventAsynchronously(ValueChangedEvent, args);
    }

    protected virtual void OnTextChanged2(object sender, EventArgs args)
    {
        FireEventAsynchronously(TextChanged2Event, args);
    }

    /// <summary>
    /// Attaches this control to its corresponding HTML control.
    /// </summary>
    protected override void RegisterEvents()
    {
        // Base events are registered first, and UnregisterEvents releases them last, so the two
        // calls run in mirror order.
        base.RegisterEvents();
        var events = Events;

        // A target event is only hooked when a handler for it is already stored in Events, so
        // events nobody listens to stay unhooked.
        if (events[ValueChangingEvent] != null) InputElement!.ValueChanging += OnValueChanging;

        if (events[ValueChangedEvent] != null) InputElement!.ValueChanged += OnValueChanged;

        if (events[TextChanged2Event] != null) InputElement!.TextChanged2 += OnTextChanged2;
    }

    /// <summary>
    /// Releases the corresponding HTML element.
    /// </summary>
    protected override void UnregisterEvents()
    {
        var events = Events;

        // Uses the same Events checks as RegisterEvents, so it detaches exactly the handlers that
        // the matching checks attached.
        if (events[ValueChangingEvent] != null) InputElement!.ValueChanging -= OnValueChanging;

        if (events[ValueChangedEvent] != null) InputElement!.ValueChanged -= OnValueChanged;

        if (events[TextChanged2Event] != null) InputElement!.TextChanged2 -= OnTextChanged2;

        // Base cleanup runs after this class's handlers are detached, which reverses the order
        // used in RegisterEvents.
        base.UnregisterEvents();
    }
}
