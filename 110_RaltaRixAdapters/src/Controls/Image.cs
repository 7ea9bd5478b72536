using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls;

/// <summary>
/// RaltaRix enhanced Image that extends the Image control.
/// </summary>
[ToolboxBitmap(typeof(PictureBox)), DesignerCategory("Code"), ToolboxItem(false)]
public class Image : Control
{
    /// <summary>
    /// Declares IImageTarget as the target type this wrapper may bind to; it adds no members.
    /// </summary>
    protected override Type GetAllowedTargetType() => typeof(IImageTarget);
}
