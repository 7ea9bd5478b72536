using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// Summary description for ListItem Adapter.
/// </summary>
public class ListItem : WebControl
{
    /// <summary>
    /// The allowed type is the interface, but ListItemElement casts to the concrete
    /// VirtualHtmlListItemElementTarget.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(IHtmlListItemElementTarget);
    }

    /// <summary>
    /// Gets the list item element target.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AdaptersAndWatcher)]
    protected VirtualHtmlListItemElementTarget? ListItemElement => Element as VirtualHtmlListItemElementTarget;

    /// <summary>
    /// Provides access to the underlying text element.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override string Text
    {
        // Text maps to the list item target's Value, while InnerText maps to its inner text.
        get
        {
            VerifyElement();
            // If Element implements only the interface, ListItemElement is null and this
            // dereference throws NullReferenceException. VerifyElement runs before it either way.
            return ListItemElement!.Value;
        }
        set
        {
            VerifyElement();
            ListItemElement!.Value = value;
        }
    }

    /// <summary>
    /// Gets or sets inner text.
    /// </summary>
    /// <value>Read-write.  The display text.</value>
    /// <seealso cref="ElementTarget.InnerText">ElementTarget.InnerText Property</seealso>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override string InnerText
    {
        get
        {
            VerifyElement();
            return ListItemElement!.InnerText;
        }
        set
        {
            VerifyElement();
            ListItemElement!.InnerText = value;
        }
    }
}
