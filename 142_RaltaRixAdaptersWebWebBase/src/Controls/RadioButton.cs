using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// Summary description for RadioButton.
/// </summary>
[ToolboxBitmap(typeof(RadioButton), "RadioButton.bmp")]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class RadioButton : HtmlEventInputControl
{
    private const string CLASS_NAME = "RadioButton";

    /// <summary>
    /// Shares the input element target type with Input; InputElement and the null-forgiving reads
    /// below rely on it.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IHtmlInputElementTarget);
    }

    /// <summary>
    /// Gets a value indicating whether or not this option is selected by default</summary>
    /// <remarks> This property should not be used to determine if an HTML form should submit
    /// this value.  This property returns the value of the defaultChecked attribute.</remarks>
    /// <value>A bool value.  True indicates the option is selected by default</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool DefaultChecked
    {
        get
        {
            VerifyElement();
            // Reflects the defaultChecked attribute, not the current checked state.
            return InputElement!.DefaultChecked;
        }
        set
        {
            VerifyElement();
            InputElement!.DefaultChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets the option value.
    /// </summary>
    /// <value>A string value.  The value visible in the value attribute.</value>
    [Sensitive]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string Value
    {
        get
        {
            VerifyElement();
            return InputElement!.Value!;
        }
        set
        {
            VerifyElement();
            InputElement!.Value = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether or not this option is selected.
    /// </summary>
    /// <value>A bool value.  True indicates the option is selected</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public bool Checked
    {
        get
        {
            VerifyElement();
            return InputElement!.Checked;
        }
        set
        {
            VerifyElement();
            InputElement!.Checked = value;
        }
    }

    /// <summary>
    /// Checks the radio button
    /// </summary>
    [Description("Checks the input, if it's currently unchecked")]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    [SupportsHTMLEvents]
    public void Check()
    {
        VerifyElement();
        // Adapter must implement IWindowsAdapter, or this line throws NullReferenceException. With
        // HTML events on, Element must be a VirtualHtmlElementTarget, or the cast below throws
        // InvalidCastException.
        if ((Adapter as IWindowsAdapter)!.HTMLEventsEnabled)
        {
            // The call name is passed in when looking up the before and after events for this
            // action.
            this.GetHtmlEvents(out string? beforeEvents, out string? afterEvents, $"{nameof(RadioButton)}.{nameof(Check)}()");
            ((VirtualHtmlElementTarget)Element!).SetBooleanPropertyWithEvents("checked", true, beforeEvents, afterEvents);
        }
        else
        {
            // Writes only when the state differs, so an already checked button is not set again.
            if (!InputElement!.Checked)
            {
                InputElement.Checked = true;
            }
        }
    }
        
    /// <summary>
    /// Unchecks the give radio button
    /// </summary>
    [Description("Unchecks the input, if it's currently checked")]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    [SupportsHTMLEvents]
    public void Uncheck()
    {
        VerifyElement();
        // Same adapter and element preconditions as Check, with the property set to false.
        if ((Adapter as IWindowsAdapter)!.HTMLEventsEnabled)
        {
            this.GetHtmlEvents(out string? beforeEvents, out string? afterEvents, $"{nameof(RadioButton)}.{nameof(Uncheck)}()");
            ((VirtualHtmlElementTarget)Element!).SetBooleanPropertyWithEvents("checked", false, beforeEvents, afterEvents);
        }
        else
        {
            // Writes only when currently checked, so an unchecked button is left untouched.
            if (InputElement!.Checked)
            {
                InputElement.Checked = false;
            }
        }
    }

    ///<summary>
    /// Allows the control to implement fixups after the control has been deserialized.
    ///</summary>
    ///<param name="sender">The source of the deserialization event. </param>
    public override void OnDeserializationComplete(object sender)
    {
        // Only defers to the base class, which keeps an override point for fixups after
        // deserialization.
        base.OnDeserializationComplete(sender);
    }
}
