using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// A control of an element of a web page; the controls of the specific elements (Label, TextBox, Table, ...)
/// derive from it.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebControl : RaltaRix.Adapters.Controls.Control
{
    /// <summary>
    /// Web controls attach to element targets.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(VirtualHtmlElementTarget);
    }

    /// <summary>Taken while the control attaches or detaches its target.</summary>
    protected readonly object TargetSynchronizationObject = new object();

    /// <summary>The target as an element target, or null.</summary>
    [Browsable(false)]
    protected IHtmlElementTarget Element
    {
        get { return Target as IHtmlElementTarget; }
    }

    /// <summary>The target as an element target; throws when the control is not created.</summary>
    protected virtual IHtmlElementTarget VerifyElement()
    {
        return (IHtmlElementTarget)VerifyTarget();
    }

    /// <summary>Gets or sets the width of the element.</summary>
    [Browsable(false)]
    public virtual int Width
    {
        get { return ((VirtualHtmlElementTarget)VerifyElement()).Width; }
        set { ((VirtualHtmlElementTarget)VerifyElement()).Width = value; }
    }

    /// <summary>Gets or sets the height of the element.</summary>
    [Browsable(false)]
    public virtual int Height
    {
        get { return ((VirtualHtmlElementTarget)VerifyElement()).Height; }
        set { ((VirtualHtmlElementTarget)VerifyElement()).Height = value; }
    }

    /// <summary>Gets or sets the text of the element without its markup.</summary>
    [Browsable(false)]
    public virtual string InnerText
    {
        get { return VerifyElement().InnerText; }
        set { VerifyElement().InnerText = value; }
    }

    /// <summary>Gets whether the designer may change whether the control acts as a container.</summary>
    [Browsable(false)]
    public virtual bool CanModifyIsContainer
    {
        get { return true; }
    }
}
