using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Java.Controls
{
    /// <summary>
    /// The control a Java label holding links (LinkLabelTarget) is matched to.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.LinkLabel)), DesignerCategory("Code"), ToolboxItem(false)]
    public class LinkLabel : RaltaRix.Adapters.Controls.Control
    {
        /// <summary>
        /// Declares ILinkLabelTarget as the target type this wrapper may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(ILinkLabelTarget);
        }
    }
}
