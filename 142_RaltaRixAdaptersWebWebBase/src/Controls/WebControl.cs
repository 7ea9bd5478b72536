using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// A control of an element of a web page; the controls of the specific elements (Label, TextBox, Table, ...)
/// derive from it.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebControl : RaltaRix.Adapters.Controls.Control, IMatchInProcess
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

    private string mTagName;

    /// <summary>
    /// Gets or sets the tag name of the elements this control matches. Taken from the first element
    /// the control attaches to when not set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string TagName
    {
        get { return mTagName; }
        set { mTagName = value; }
    }

    /// <summary>
    /// Gets or sets the ID of the element this control matches when <see cref="UseElementId"/> is set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string ElementId { get; set; }

    /// <summary>
    /// Gets or sets whether the control looks its element up by <see cref="ElementId"/> instead of
    /// going through all the elements of its <see cref="TagName"/>.
    /// </summary>
    [DefaultValue(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public bool UseElementId { get; set; }

    /// <summary>
    /// Attaches to the element; a control without a tag name takes the element's.
    /// </summary>
    protected override void AttachTarget(ITarget target)
    {
        lock (this.TargetSynchronizationObject)
        {
            base.AttachTarget(target);
            VirtualHtmlElementTarget element = Target as VirtualHtmlElementTarget;
            if (mTagName == null && element != null)
            {
                mTagName = element.TagName;
            }
        }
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

    /// <summary>
    /// Makes the control of an element's kind (table, row, head cell, cell, or a plain web control) and
    /// attaches it to the element as it is, without matching.
    /// </summary>
    public static WebControl CreateControl(VirtualHtmlElementTarget target)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));

        WebControl control;
        if (target is VirtualHtmlTableHeadCellElementTarget)
            control = new TableHeadCell();
        else if (target is IHtmlTableCellElementTarget)
            control = new TableCell();
        else if (target is IHtmlTableRowElementTarget)
            control = new TableRow();
        else if (target is IHtmlTableElementTarget)
            control = new Table();
        else
            control = new WebControl();

        control.Initialize(target);
        return control;
    }

    /// <summary>
    /// Gets the query of the control's element: its initial XPath selector with what the control's match rules add
    /// to it. A plain web control adds nothing; the cells, columns and extractions derived from it add their parts.
    /// </summary>
    protected virtual string GetAuxiliaryQueryInfoFromMatchRules(string initialSelector)
    {
        return initialSelector ?? string.Empty;
    }

    /// <summary>
    /// Matches the control among the page's elements the provider gives and attaches it to what it finds.
    /// Returns whether matching must go on out of process (nothing could be matched in process).
    /// </summary>
    public virtual bool MatchInProcess(ITargetProvider provider)
    {
        if (!CanMatch)
            return false;

        List<MatchElementResult> results = new List<MatchElementResult>();
        if (!MatchInProcess(provider, results, UseKeys, false))
            return true;

        // as the matching service does: one target, unless the control takes more (clones, queries)
        foreach (MatchElementResult result in results)
        {
            if (!CanMatch)
                break;
            AttachInternal(result.HtmlElement);
        }
        return false;
    }

    /// <summary>Gets the first element of the page the control matches, attached or not.</summary>
    public virtual ITarget FindMatchingTargetInProcess(ITargetProvider provider)
    {
        List<MatchElementResult> results = new List<MatchElementResult>();
        if (!MatchInProcess(provider, results, UseKeys, true) || results.Count == 0)
            return null;
        return results[0].HtmlElement;
    }

    /// <summary>
    /// Adds to the results the element targets of the provider that this control's match rules match; those
    /// already attached only when includeAttachedResults. Returns false when the provider has no elements to give.
    /// </summary>
    protected virtual bool MatchInProcess(ITargetProvider provider, List<MatchElementResult> results, bool useKeys, bool includeAttachedResults)
    {
        ICollection targets = provider.GetTargets(this);
        if (targets == null)
            return false;

        foreach (object item in targets)
        {
            VirtualHtmlElementTarget element = item as VirtualHtmlElementTarget;
            if (element == null || element.IsDisposed || (element.IsAttached && !includeAttachedResults))
                continue;
            if (IsMatch(element))
                results.Add(new MatchElementResult(element.Document, element));
        }
        return true;
    }

    /// <summary>Gets whether the designer may change whether the control acts as a container.</summary>
    [Browsable(false)]
    public virtual bool CanModifyIsContainer
    {
        get { return true; }
    }
}
