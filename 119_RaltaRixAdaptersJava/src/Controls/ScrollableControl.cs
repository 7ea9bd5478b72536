using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Java.Controls
{
    /// <summary>
    /// The control a scrollable Java control (ScrollableControlTarget) is matched to.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.ScrollableControl)), DesignerCategory("Code"), ToolboxItem(false)]
    public class ScrollableControl : RaltaRix.Adapters.Controls.Control
    {
        /// <summary>
        /// Declares IScrollableControlTarget as the target type this wrapper may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IScrollableControlTarget);
        }
    }
}
