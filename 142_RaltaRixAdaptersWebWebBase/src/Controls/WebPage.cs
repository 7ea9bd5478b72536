using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// The control of a document of the browser (a page or the content of a frame).
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebPage : RaltaRix.Adapters.Controls.Control
{
    /// <summary>
    /// Gets or sets whether the page matches any document of the browser, frame contents included, rather
    /// than the top-level documents only.
    /// </summary>
    [DefaultValue(false)]
    [Category("Behavior")]
    [Description("Whether the page matches any document of the browser, frame contents included, rather than the top-level documents only.")]
    public bool IsGlobal { get; set; }

    /// <summary>
    /// Pages attach to document targets.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(VirtualHtmlDocumentTarget);
    }
}
