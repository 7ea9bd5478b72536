using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls;

/// <summary>
/// RaltaRix enhanced StatusBar: the control a status bar target (IStatusBarTarget) is matched to.
/// </summary>
[ToolboxBitmap(typeof(System.Windows.Forms.StatusBar)), DesignerCategory("Code"), ToolboxItem(false)]
public class StatusBar : Control
{
    /// <summary>
    /// Declares IStatusBarTarget as the target type this wrapper may bind to.
    /// </summary>
    protected override Type GetAllowedTargetType() => typeof(IStatusBarTarget);
}
