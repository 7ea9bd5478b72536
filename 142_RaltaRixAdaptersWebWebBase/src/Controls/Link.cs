using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;
/// <summary>
/// Summary description for Link Control.
/// </summary>
[ToolboxBitmap(typeof(Link), "HyperLink.bmp")]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class Link : WebControl, ICredentialButton
{
    /// <summary>
    /// Only anchor targets are accepted, so AnchorElement is non-null once VerifyElement has
    /// passed.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IHtmlAnchorElementTarget);
    }


    /// <summary>
    /// Gets or sets the absolute or relative URL of the link (&lt;a href="X"&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlAnchorElementTarget.Href">IHtmlAnchorElementTarget.Href Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string Url
    {
        // The Href string is passed through unchanged, whether it is absolute or relative. No Uri
        // parsing takes place here.
        get
        {
            VerifyElement();
            return AnchorElement!.Href;
        }
        set
        {
            VerifyElement();
            AnchorElement!.Href = value;
        }
    }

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
            return AnchorElement!.Name;
        }
        set
        {
            VerifyElement();
            AnchorElement!.Name = value;
        }
    }

    /// <summary>
    /// Gets or sets the target frame for displaying the link text (&lt;a target="X"&gt;)
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlAnchorElementTarget.Target">IHtmlAnchorElementTarget.Target Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string HtmlTarget
    {
        // This is the anchor's target attribute, such as a frame name. It is not the adapter
        // target object held in Element.
        get
        {
            VerifyElement();
            return AnchorElement!.Target;
        }
        set
        {
            VerifyElement();
            AnchorElement!.Target = value;
        }
    }

    /// <summary>
    /// Gets the underlying anchor target.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    protected IHtmlAnchorElementTarget? AnchorElement => Element as IHtmlAnchorElementTarget;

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
