using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls;

/// <summary>
/// RaltaRix enhanced GroupBox that extends the GroupBox control.
/// </summary>
[ToolboxBitmap(typeof(System.Windows.Forms.GroupBox)), DesignerCategory("Code"), ToolboxItem(false)]
public class GroupBox : Control
{
    /// <summary>
    /// Declares IGroupBoxTarget as the target type this wrapper may bind to; it adds no members of
    /// its own.
    /// </summary>
    protected override Type GetAllowedTargetType() => typeof(IGroupBoxTarget);
}
