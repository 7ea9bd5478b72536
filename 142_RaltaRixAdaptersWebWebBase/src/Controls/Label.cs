using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// Summary description for Label.
/// </summary>
[ToolboxBitmap(typeof(Label), "System.Web.UI.WebControls.Label.bmp")]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class Label : WebControl
{
    /// <summary>
    /// Only label targets are accepted; LabelElement and the null-forgiving reads below rely on
    /// this.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IHtmlLabelElementTarget);
    }

    /// <summary>
    /// Gets the underlying label target.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    protected IHtmlLabelElementTarget? LabelElement => Element as IHtmlLabelElementTarget;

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
            VerifyElement();
            return LabelElement!.Name;
        }
        set
        {
            VerifyElement();
            LabelElement!.Name = value;
        }
    }

    /// <summary>
    /// Text reads and writes the label target's Value, not the base control's text.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public override string Text
    {
        get
        {
            VerifyElement();
            return LabelElement!.Value;
        }
        set
        {
            VerifyElement();
            LabelElement!.Value = value;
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
            // Unlike Input.FormElement, this calls VerifyElement first instead of returning null
            // when no element is attached.
            VerifyElement();
            return LabelElement!.FormElement;
        }
    }
}
