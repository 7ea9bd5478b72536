using System;
using System.ComponentModel;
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
}
